// Stand-in for the Chart control of System.Windows.Forms.DataVisualization, which Mono ships only as
// unimplemented members: the members that PriceAnalysis calls, drawing each series as a line over
// common date and value axes.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Line
    }

    public enum ChartValueType
    {
        Auto,
        Date
    }

    public class ChartArea
    {
        public string Name { get; set; }

        public ChartArea(string name)
        {
            Name = name;
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }

        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public int AddXY(object xValue, double yValue)
        {
            var x = xValue is DateTime ? ((DateTime)xValue).ToOADate() : Convert.ToDouble(xValue);
            Add(new DataPoint() { XValue = x, YValues = new double[] { yValue } });
            return Count - 1;
        }
    }

    public class Series
    {
        public string Name { get; set; }

        public SeriesChartType ChartType { get; set; }

        public ChartValueType XValueType { get; set; }

        public DataPointCollection Points { get; private set; }

        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection();
        }
    }

    public class Chart : Control
    {
        private static readonly Color[] Palette = { Color.SteelBlue, Color.OrangeRed, Color.SeaGreen, Color.Purple, Color.Goldenrod };

        public Collection<ChartArea> ChartAreas { get; private set; }

        public ObservableCollection<Series> Series { get; private set; }

        public Chart()
        {
            ChartAreas = new Collection<ChartArea>();
            Series = new ObservableCollection<Series>();
            // Only adding or removing a series repaints here. In the real Chart, adding points to
            // a series also repaints, but here new points show only at the next paint.
            Series.CollectionChanged += (sender, e) => Invalidate();
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Every series is drawn as a line in one shared area with a date axis, whatever its
            // ChartType, its XValueType or the ChartAreas. The real Chart draws according to these
            // properties.
            var points = Series.SelectMany(x => x.Points).ToList();
            var area = new Rectangle(60, 10, Width - 70, Height - 60);
            e.Graphics.DrawRectangle(Pens.Gray, area);
            if (points.Count == 0 || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }
            double minX = points.Min(p => p.XValue), maxX = points.Max(p => p.XValue);
            double minY = points.Min(p => p.YValues[0]), maxY = points.Max(p => p.YValues[0]);
            Func<DataPoint, PointF> toScreen = p => new PointF(
                area.Left + (float)(maxX > minX ? (p.XValue - minX) / (maxX - minX) * area.Width : area.Width / 2),
                area.Bottom - (float)(maxY > minY ? (p.YValues[0] - minY) / (maxY - minY) * area.Height : area.Height / 2));

            e.Graphics.DrawString(maxY.ToString("G6"), Font, Brushes.Black, 2, area.Top);
            e.Graphics.DrawString(minY.ToString("G6"), Font, Brushes.Black, 2, area.Bottom - Font.Height);
            e.Graphics.DrawString(DateTime.FromOADate(minX).ToShortDateString(), Font, Brushes.Black, area.Left, area.Bottom + 2);
            var last = DateTime.FromOADate(maxX).ToShortDateString();
            e.Graphics.DrawString(last, Font, Brushes.Black, area.Right - e.Graphics.MeasureString(last, Font).Width, area.Bottom + 2);
            for (int i = 0; i < Series.Count; i++)
            {
                using (var pen = new Pen(Palette[i % Palette.Length], 2))
                {
                    var line = Series[i].Points.OrderBy(p => p.XValue).Select(toScreen).ToArray();
                    if (line.Length > 1)
                    {
                        e.Graphics.DrawLines(pen, line);
                    }
                    e.Graphics.DrawString(Series[i].Name, Font, pen.Brush, area.Left + 120 * i, area.Bottom + 4 + Font.Height);
                }
            }
        }
    }
}
