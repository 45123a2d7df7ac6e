/*
 * Shows a fixed caption label and exposes no settings, properties or events.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// サブチャート設定ユーザーコントロール
    /// </summary>
    public class UcSubChartSetting : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UcSubChartSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the component container only when one exists. InitializeComponent never creates
        /// one, so here only the base disposal runs.
        /// </summary>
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
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(36, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "サブウィンドウ設定";
            // 
            // UcSubChartSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Name = "UcSubWindowSetting";
            this.Size = new System.Drawing.Size(328, 150);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
