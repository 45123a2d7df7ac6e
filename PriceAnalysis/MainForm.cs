/*
 * Main window tying the tools together: the constructor loads price and chart settings from XML
 * beside the program, builds the back-test and forward-test controllers and imports models through
 * MEF, then the tabs update prices, draw comparison charts, run back tests over a date range and
 * run one forward test at a time. Both controllers report through ChangedInfo, whose handlers
 * refresh the labels, result list and property grids. The model combo box is filled from the
 * back-test controller's names, and the forward test looks up the imported model with the same
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Serialization;
using PulginModelLib;
using PriceAnalysis.BackTest;
using PriceAnalysis.Chart;
using PriceAnalysis.Chart.CompareChart;
using PriceAnalysis.ForwardTest;
using PriceAnalysis.Price;

namespace PriceAnalysis
{
    /// <summary>
    /// メインウィンドウ
    /// </summary>
    public class MainForm : Form
    {
        #region フィールド
        private PriceItemCollection _priceItems;
        private CompareChartItemCollection _chartItems;
        /// <summary>
        /// Range for the comparison chart; the wide and narrow buttons change it by 30 and redraw.
        /// </summary>
        private ChartTimeScale _timeScale = new ChartTimeScale();
        private BackTestControler _backTestControler;
        private ForwardTestControler _forwardTestControler;
        /// <summary>
        /// Non-null while a forward test is running; the start handler refuses a second start, and
        /// the completion handler resets it.
        /// </summary>
        private ForwardTestHost _forwardTestHost = null;

        /// <summary>フォワードテスト用のモデル（バックテストとは別のインスタンス）</summary>
        [ImportMany]
        private IEnumerable<IModel> _models { get; set; }
        #endregion

        /// <summary>
        /// コンストラクタ：プログラムのフォルダの設定ファイルを読み込む
        /// </summary>
        public MainForm()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // File.OpenRead throws if either XML file is missing, so the form cannot be built
            // without both settings files.
            _priceItems = LoadXml<PriceItemCollection>(Path.Combine(folder, "PriceItems.xml"));
            _chartItems = LoadXml<CompareChartItemCollection>(Path.Combine(folder, "CompareChartItems.xml"));

            _backTestControler = new BackTestControler(_priceItems);
            _backTestControler.ChangedInfo += new EventHandler(backTestControler_ChangedInfo);
            _forwardTestControler = new ForwardTestControler(_priceItems);
            _forwardTestControler.ChangedInfo += new EventHandler(forwardTestControler_ChangedInfo);
            // Fills _models from the assemblies the catalog finds; "." is the current working
            // directory, which need not be the program folder used for the XML files.
            new CompositionContainer(new DirectoryCatalog(".")).ComposeParts(this);

            // At most the first chart item's name is passed to the main chart settings control.
            var names = _chartItems.Collection.Select(x => x.Name).Take(1).ToList();
            // Created here before InitializeComponent because the designer code adds
            // ucMainChartSetting to the chart tab without constructing it.
            this.ucMainChartSetting = new UcMainChartSetting(_chartItems, names);
            InitializeComponent();
            // The back-test range defaults to the last three months up to today.
            dateTimePickerFrom.Value = DateTime.Today.AddMonths(-3);
            dateTimePickerTo.Value = DateTime.Today;
            comboBoxModel.Items.AddRange(_backTestControler.ModelNames.ToArray());
            if (comboBoxModel.Items.Count > 0)
            {
                comboBoxModel.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// XMLファイルから読み込む
        /// </summary>
        private static T LoadXml<T>(string path)
        {
            // The stream is disposed whether deserialization finishes or throws.
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        #region 価格
        private void buttonUpdatePrice_Click(object sender, EventArgs e)
        {
            try
            {
                labelUpdateStatus.Text = "更新中...";
                // Refresh repaints the label now, since the Update below runs on the UI thread and
                // holds it until it returns.
                labelUpdateStatus.Refresh();
                _priceItems.Update();
                labelUpdateStatus.Text = "更新完了 " + DateTime.Now.ToString();
            }
            catch (Exception ex)
            {
                // Failures are shown in the label instead of propagating out of the click handler.
                labelUpdateStatus.Text = "更新失敗: " + ex.Message;
            }
        }
        #endregion

        #region 比較チャート
        private void buttonDraw_Click(object sender, EventArgs e)
        {
            // Every redraw rebuilds all series from scratch for the selected items and the current
            // time scale.
            chart1.Series.Clear();
            foreach (var item in _chartItems.GetChartItems(ucMainChartSetting.SelectedChartItemNames))
            {
                var series = new Series(item.Name);
                series.ChartType = SeriesChartType.Line;
                series.XValueType = ChartValueType.Date;
                foreach (var value in item.GetValues(_priceItems, _timeScale.FromDate, _timeScale.ToDate))
                {
                    series.Points.AddXY(value.Key, value.Value);
                }
                chart1.Series.Add(series);
            }
        }

        private void buttonWide_Click(object sender, EventArgs e)
        {
            _timeScale.IncScele(30);
            // Redraws at once with the widened range; the narrow button does the same after
            // shrinking it.
            buttonDraw_Click(sender, e);
        }

        private void buttonNarrow_Click(object sender, EventArgs e)
        {
            _timeScale.DecScale(30);
            buttonDraw_Click(sender, e);
        }
        #endregion

        #region バックテスト
        private void buttonBackTest_Click(object sender, EventArgs e)
        {
            // Ignored when no model is chosen or a back test is still running.
            if (comboBoxModel.SelectedItem == null || _backTestControler.ExecStatus == BackTestControler.ExecStatusEnum.Exec)
            {
                return;
            }
            listBoxResult.Items.Clear();
            _backTestControler.StartTest((string)comboBoxModel.SelectedItem, dateTimePickerFrom.Value, dateTimePickerTo.Value);
        }

        /// <summary>
        /// Runs on each progress change: the label shows completed over total patterns, e.g. 12 /
        /// 40, and only on completion are the error and every result added to the list.
        /// </summary>
        private void backTestControler_ChangedInfo(object sender, EventArgs e)
        {
            labelBackTestStatus.Text = _backTestControler.CompletedCount + " / " + _backTestControler.PatternCount;
            if (_backTestControler.ExecStatus == BackTestControler.ExecStatusEnum.Completed)
            {
                if (_backTestControler.Error != null)
                {
                    labelBackTestStatus.Text += " 失敗: " + _backTestControler.Error.Message;
                }
                foreach (var result in _backTestControler.ResultStock)
                {
                    listBoxResult.Items.Add(new ResultItem(result));
                }
            }
        }

        private void listBoxResult_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = listBoxResult.SelectedItem as ResultItem;
            // The grid shows the tickets of the chosen result, or empties when the selection is
            // cleared.
            propertyGridResult.SelectedObject = item != null ? item.Result.Tickets : null;
        }

        /// <summary>
        /// 結果一覧にパラメータ値で表示する
        /// </summary>
        private class ResultItem
        {
            public BackTestResult Result;

            public ResultItem(BackTestResult result)
            {
                Result = result;
            }

            /// <summary>
            /// The list box shows this text, e.g. parameters Period 14 and Rate 0.5 give
            /// "Period=14, Rate=0.5".
            /// </summary>
            public override string ToString()
            {
                return string.Join(", ", Result.Parameters.Select(x => x.Key + "=" + x.Value).ToArray());
            }
        }
        #endregion

        #region フォワードテスト
        private void buttonForwardStart_Click(object sender, EventArgs e)
        {
            // Matched by name against the imported models, so a combo box name with no imported
            // model of that name does nothing.
            var model = _models.FirstOrDefault(x => x.Name == (string)comboBoxModel.SelectedItem);
            if (model == null || _forwardTestHost != null)
            {
                return;
            }
            // The host shares the controller's Price; clearing the items first makes this host the
            // only one the controller runs.
            _forwardTestHost = new ForwardTestHost(model, _forwardTestControler.Price);
            _forwardTestControler.FowardTestItems.Clear();
            _forwardTestControler.FowardTestItems.Add(new ForwardTestItem(_forwardTestHost, model.Name));
            _forwardTestControler.StartTest();
            labelForwardStatus.Text = "実行中: " + model.Name;
        }

        private void buttonForwardStop_Click(object sender, EventArgs e)
        {
            _forwardTestControler.StopTest();
        }

        private void forwardTestControler_ChangedInfo(object sender, EventArgs e)
        {
            if (_forwardTestHost != null)
            {
                propertyGridForward.SelectedObject = _forwardTestHost.Tickets;
                propertyGridForward.Refresh();
            }
            if (_forwardTestControler.ExecStatus == ForwardTestControler.ExecStatusEnum.Completed)
            {
                // Releasing the host on completion is what lets the start button work again.
                _forwardTestHost = null;
                labelForwardStatus.Text = _forwardTestControler.Error != null ? "停止: " + _forwardTestControler.Error.Message : "停止";
            }
        }
        #endregion

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stops any forward test before the form closes.
            _forwardTestControler.StopTest();
            base.OnFormClosing(e);
        }

        #region Windows フォーム デザイナで生成されたコード

        private System.Windows.Forms.Label labelModel;
        private System.Windows.Forms.ComboBox comboBoxModel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPagePrice;
        private System.Windows.Forms.Button buttonUpdatePrice;
        private System.Windows.Forms.Label labelUpdateStatus;
        private System.Windows.Forms.TabPage tabPageChart;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private UcMainChartSetting ucMainChartSetting;
        private UcSubChartSetting ucSubChartSetting;
        private System.Windows.Forms.Button buttonDraw;
        private System.Windows.Forms.Button buttonWide;
        private System.Windows.Forms.Button buttonNarrow;
        private System.Windows.Forms.TabPage tabPageBackTest;
        private System.Windows.Forms.DateTimePicker dateTimePickerFrom;
        private System.Windows.Forms.DateTimePicker dateTimePickerTo;
        private System.Windows.Forms.Button buttonBackTest;
        private System.Windows.Forms.Label labelBackTestStatus;
        private System.Windows.Forms.ListBox listBoxResult;
        private System.Windows.Forms.PropertyGrid propertyGridResult;
        private System.Windows.Forms.TabPage tabPageForward;
        private System.Windows.Forms.Button buttonForwardStart;
        private System.Windows.Forms.Button buttonForwardStop;
        private System.Windows.Forms.Label labelForwardStatus;
        private System.Windows.Forms.PropertyGrid propertyGridForward;

        private void InitializeComponent()
        {
            this.labelModel = new System.Windows.Forms.Label();
            this.comboBoxModel = new System.Windows.Forms.ComboBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPagePrice = new System.Windows.Forms.TabPage();
            this.buttonUpdatePrice = new System.Windows.Forms.Button();
            this.labelUpdateStatus = new System.Windows.Forms.Label();
            this.tabPageChart = new System.Windows.Forms.TabPage();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.ucSubChartSetting = new UcSubChartSetting();
            this.buttonDraw = new System.Windows.Forms.Button();
            this.buttonWide = new System.Windows.Forms.Button();
            this.buttonNarrow = new System.Windows.Forms.Button();
            this.tabPageBackTest = new System.Windows.Forms.TabPage();
            this.dateTimePickerFrom = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerTo = new System.Windows.Forms.DateTimePicker();
            this.buttonBackTest = new System.Windows.Forms.Button();
            this.labelBackTestStatus = new System.Windows.Forms.Label();
            this.listBoxResult = new System.Windows.Forms.ListBox();
            this.propertyGridResult = new System.Windows.Forms.PropertyGrid();
            this.tabPageForward = new System.Windows.Forms.TabPage();
            this.buttonForwardStart = new System.Windows.Forms.Button();
            this.buttonForwardStop = new System.Windows.Forms.Button();
            this.labelForwardStatus = new System.Windows.Forms.Label();
            this.propertyGridForward = new System.Windows.Forms.PropertyGrid();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelModel
            // 
            this.labelModel.AutoSize = true;
            this.labelModel.Location = new System.Drawing.Point(12, 9);
            this.labelModel.Name = "labelModel";
            this.labelModel.Text = "モデル";
            // 
            // comboBoxModel
            // 
            this.comboBoxModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxModel.Location = new System.Drawing.Point(60, 6);
            this.comboBoxModel.Name = "comboBoxModel";
            this.comboBoxModel.Size = new System.Drawing.Size(200, 20);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPagePrice);
            this.tabControl1.Controls.Add(this.tabPageChart);
            this.tabControl1.Controls.Add(this.tabPageBackTest);
            this.tabControl1.Controls.Add(this.tabPageForward);
            this.tabControl1.Location = new System.Drawing.Point(12, 32);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(760, 520);
            // 
            // tabPagePrice
            // 
            this.tabPagePrice.Controls.Add(this.buttonUpdatePrice);
            this.tabPagePrice.Controls.Add(this.labelUpdateStatus);
            this.tabPagePrice.Name = "tabPagePrice";
            this.tabPagePrice.Text = "価格";
            // 
            // buttonUpdatePrice
            // 
            this.buttonUpdatePrice.Location = new System.Drawing.Point(6, 6);
            this.buttonUpdatePrice.Name = "buttonUpdatePrice";
            this.buttonUpdatePrice.Size = new System.Drawing.Size(100, 23);
            this.buttonUpdatePrice.Text = "価格更新";
            this.buttonUpdatePrice.Click += new System.EventHandler(this.buttonUpdatePrice_Click);
            // 
            // labelUpdateStatus
            // 
            this.labelUpdateStatus.AutoSize = true;
            this.labelUpdateStatus.Location = new System.Drawing.Point(112, 11);
            this.labelUpdateStatus.Name = "labelUpdateStatus";
            // 
            // tabPageChart
            // 
            this.tabPageChart.Controls.Add(this.chart1);
            this.tabPageChart.Controls.Add(this.ucMainChartSetting);
            this.tabPageChart.Controls.Add(this.ucSubChartSetting);
            this.tabPageChart.Controls.Add(this.buttonDraw);
            this.tabPageChart.Controls.Add(this.buttonWide);
            this.tabPageChart.Controls.Add(this.buttonNarrow);
            this.tabPageChart.Name = "tabPageChart";
            this.tabPageChart.Text = "比較チャート";
            // 
            // chart1
            // 
            this.chart1.ChartAreas.Add(new System.Windows.Forms.DataVisualization.Charting.ChartArea("ChartArea1"));
            this.chart1.Location = new System.Drawing.Point(6, 35);
            this.chart1.Name = "chart1";
            this.chart1.Size = new System.Drawing.Size(390, 450);
            // 
            // ucMainChartSetting
            // 
            this.ucMainChartSetting.Location = new System.Drawing.Point(402, 35);
            this.ucMainChartSetting.Name = "ucMainChartSetting";
            // 
            // ucSubChartSetting
            // 
            this.ucSubChartSetting.Location = new System.Drawing.Point(402, 180);
            this.ucSubChartSetting.Name = "ucSubChartSetting";
            // 
            // buttonDraw
            // 
            this.buttonDraw.Location = new System.Drawing.Point(6, 6);
            this.buttonDraw.Name = "buttonDraw";
            this.buttonDraw.Size = new System.Drawing.Size(75, 23);
            this.buttonDraw.Text = "描画";
            this.buttonDraw.Click += new System.EventHandler(this.buttonDraw_Click);
            // 
            // buttonWide
            // 
            this.buttonWide.Location = new System.Drawing.Point(87, 6);
            this.buttonWide.Name = "buttonWide";
            this.buttonWide.Size = new System.Drawing.Size(75, 23);
            this.buttonWide.Text = "期間拡大";
            this.buttonWide.Click += new System.EventHandler(this.buttonWide_Click);
            // 
            // buttonNarrow
            // 
            this.buttonNarrow.Location = new System.Drawing.Point(168, 6);
            this.buttonNarrow.Name = "buttonNarrow";
            this.buttonNarrow.Size = new System.Drawing.Size(75, 23);
            this.buttonNarrow.Text = "期間縮小";
            this.buttonNarrow.Click += new System.EventHandler(this.buttonNarrow_Click);
            // 
            // tabPageBackTest
            // 
            this.tabPageBackTest.Controls.Add(this.dateTimePickerFrom);
            this.tabPageBackTest.Controls.Add(this.dateTimePickerTo);
            this.tabPageBackTest.Controls.Add(this.buttonBackTest);
            this.tabPageBackTest.Controls.Add(this.labelBackTestStatus);
            this.tabPageBackTest.Controls.Add(this.listBoxResult);
            this.tabPageBackTest.Controls.Add(this.propertyGridResult);
            this.tabPageBackTest.Name = "tabPageBackTest";
            this.tabPageBackTest.Text = "バックテスト";
            // 
            // dateTimePickerFrom
            // 
            this.dateTimePickerFrom.Location = new System.Drawing.Point(6, 6);
            this.dateTimePickerFrom.Name = "dateTimePickerFrom";
            this.dateTimePickerFrom.Size = new System.Drawing.Size(150, 19);
            // 
            // dateTimePickerTo
            // 
            this.dateTimePickerTo.Location = new System.Drawing.Point(162, 6);
            this.dateTimePickerTo.Name = "dateTimePickerTo";
            this.dateTimePickerTo.Size = new System.Drawing.Size(150, 19);
            // 
            // buttonBackTest
            // 
            this.buttonBackTest.Location = new System.Drawing.Point(318, 4);
            this.buttonBackTest.Name = "buttonBackTest";
            this.buttonBackTest.Size = new System.Drawing.Size(100, 23);
            this.buttonBackTest.Text = "テスト開始";
            this.buttonBackTest.Click += new System.EventHandler(this.buttonBackTest_Click);
            // 
            // labelBackTestStatus
            // 
            this.labelBackTestStatus.AutoSize = true;
            this.labelBackTestStatus.Location = new System.Drawing.Point(424, 9);
            this.labelBackTestStatus.Name = "labelBackTestStatus";
            // 
            // listBoxResult
            // 
            this.listBoxResult.Location = new System.Drawing.Point(6, 35);
            this.listBoxResult.Name = "listBoxResult";
            this.listBoxResult.Size = new System.Drawing.Size(250, 450);
            this.listBoxResult.SelectedIndexChanged += new System.EventHandler(this.listBoxResult_SelectedIndexChanged);
            // 
            // propertyGridResult
            // 
            this.propertyGridResult.Location = new System.Drawing.Point(262, 35);
            this.propertyGridResult.Name = "propertyGridResult";
            this.propertyGridResult.Size = new System.Drawing.Size(480, 450);
            // 
            // tabPageForward
            // 
            this.tabPageForward.Controls.Add(this.buttonForwardStart);
            this.tabPageForward.Controls.Add(this.buttonForwardStop);
            this.tabPageForward.Controls.Add(this.labelForwardStatus);
            this.tabPageForward.Controls.Add(this.propertyGridForward);
            this.tabPageForward.Name = "tabPageForward";
            this.tabPageForward.Text = "フォワードテスト";
            // 
            // buttonForwardStart
            // 
            this.buttonForwardStart.Location = new System.Drawing.Point(6, 6);
            this.buttonForwardStart.Name = "buttonForwardStart";
            this.buttonForwardStart.Size = new System.Drawing.Size(75, 23);
            this.buttonForwardStart.Text = "開始";
            this.buttonForwardStart.Click += new System.EventHandler(this.buttonForwardStart_Click);
            // 
            // buttonForwardStop
            // 
            this.buttonForwardStop.Location = new System.Drawing.Point(87, 6);
            this.buttonForwardStop.Name = "buttonForwardStop";
            this.buttonForwardStop.Size = new System.Drawing.Size(75, 23);
            this.buttonForwardStop.Text = "停止";
            this.buttonForwardStop.Click += new System.EventHandler(this.buttonForwardStop_Click);
            // 
            // labelForwardStatus
            // 
            this.labelForwardStatus.AutoSize = true;
            this.labelForwardStatus.Location = new System.Drawing.Point(168, 11);
            this.labelForwardStatus.Name = "labelForwardStatus";
            // 
            // propertyGridForward
            // 
            this.propertyGridForward.Location = new System.Drawing.Point(6, 35);
            this.propertyGridForward.Name = "propertyGridForward";
            this.propertyGridForward.Size = new System.Drawing.Size(480, 450);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.labelModel);
            this.Controls.Add(this.comboBoxModel);
            this.Controls.Add(this.tabControl1);
            this.Name = "MainForm";
            this.Text = "PriceAnalysis";
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
