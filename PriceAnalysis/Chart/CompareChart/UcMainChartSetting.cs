/*
 * Shows the given chart items' names as a checklist, with preset names ticked, and reports the
 * names left ticked. The list is filled only when the control's Load event fires, so before then
 * SelectedChartItemNames is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// メインチャートの設定ユーザーコントロールです。
    /// </summary>
    public class UcMainChartSetting : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckedListBox checkedListBox1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="chartItems">表示するアイテム</param>
        /// <param name="defaultSelectedNames">デフォルトで選択させるアイテム名</param>
        public UcMainChartSetting(CompareChartItemCollection chartItems, List<string>  defaultSelectedNames)
        {
            InitializeComponent();
            _sourceChartItems = chartItems;
            // The argument replaces the empty list from the field initializer. If it is null, the
            // Load handler throws at Contains.
            _defaultSelectedNames = defaultSelectedNames;
        }

        /// <summary>
        /// 選択されているティック名を返します
        /// </summary>
        public List<string > SelectedChartItemNames
        {
            get 
            {
                List<String> list = new List<String>();

                // Items were added as name strings, so each checked item casts to String.
                foreach (String item in checkedListBox1.CheckedItems)
                {
                    list.Add (item);
                }

                return list;
            }
        }

        private CompareChartItemCollection _sourceChartItems = null;
        private List<string > _defaultSelectedNames = new List<string >();

        private void UcCompareChartSetting_Load(object sender, EventArgs e)
        {
            bool isSelected;
            foreach (CompareChartItemBase chartItem in _sourceChartItems)
            {
                 isSelected = false;
                // List.Contains matches names exactly and is case-sensitive. Default names that
                // match no chart item are ignored.
                if (_defaultSelectedNames.Contains(chartItem.Name))
                {
                    isSelected = true;
                }
                checkedListBox1.Items.Add(chartItem.Name, isSelected);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        private void InitializeComponent()
        {
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new System.Drawing.Point(13, 3);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new System.Drawing.Size(120, 130);
            this.checkedListBox1.TabIndex = 0;
            // 
            // UcMainChartSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkedListBox1);
            this.Name = "UcMainChartSetting";
            this.Size = new System.Drawing.Size(344, 139);
            this.Load += new System.EventHandler(this.UcCompareChartSetting_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
