/*
 * Base for the series a comparison chart can draw: each item has a display name and turns the
 * price items plus a date range into a date-sorted list of values.
 */
using System;
using System.Collections.Generic;
using PriceAnalysis.Price;

namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// 比較チャートアイテムの基底クラス
    /// </summary>
    public abstract class CompareChartItemBase
    {
        /// <summary>アイテム名</summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _name = string.Empty;

        /// <summary>
        /// 期間内の日付ごとの値を返す
        /// </summary>
        public abstract SortedList<DateTime, double> GetValues(PriceItemCollection priceItems, DateTime fromDate, DateTime toDate);
    }
}
