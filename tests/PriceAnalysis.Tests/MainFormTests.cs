/*
 * Opens the main form over 41 stored days for two items, switches to the chart tab, presses Draw
 * and checks the single close series drawn for the stock.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PriceAnalysis.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void ChartIsDrawnForTheCheckedItemsFromTheShippedFiles()
        {
            TestPrices.NewDatabase().Dispose();
            TestPrices.Store("Stock7203", DateTime.Today.AddDays(-40), Enumerable.Range(0, 41).Select(i => 100.0 + i).ToArray());
            TestPrices.Store("UsdJpy", DateTime.Today.AddDays(-40), Enumerable.Range(0, 41).Select(i => 150.0 - i).ToArray());
            using (var form = new MainForm())
            {
                form.Show();
                var tabs = (TabControl)form.Controls.Find("tabControl1", true).Single();
                tabs.SelectedTab = (TabPage)form.Controls.Find("tabPageChart", true).Single();
                // Lets the form handle the pending show and tab-change messages before the click.
                Application.DoEvents();

                ((Button)form.Controls.Find("buttonDraw", true).Single()).PerformClick();

                var chart = (System.Windows.Forms.DataVisualization.Charting.Chart)form.Controls.Find("chart1", true).Single();
                // The 41 rows start 40 days back, so the 31 points from row 10 to today carry
                // closes 110 to 140.
                Assert.Equal(new[] { "7203 終値" }, chart.Series.Select(x => x.Name));
                // the time scale starts at 30 days
                Assert.Equal(Enumerable.Range(10, 31).Select(i => 100.0 + i), chart.Series[0].Points.Select(x => x.YValues[0]));
            }
        }
    }
}
