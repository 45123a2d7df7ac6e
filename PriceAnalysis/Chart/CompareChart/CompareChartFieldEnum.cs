namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// 比較チャートのフィールド
    /// </summary>
    public enum CompareChartFieldEnum
    { 
        /// <summary>最安値</summary>
        Lo,
        /// <summary>最高値</summary>
        Hi,
        /// <summary>始値</summary>
        Op,
        /// <summary>終値</summary>
        Cl,
        /// <summary>出来高</summary>
        Vol,
        /// <summary>調整後終値</summary>
        Adj,
        /// <summary>(始値+終値)/2</summary>
        Average
    }
}
