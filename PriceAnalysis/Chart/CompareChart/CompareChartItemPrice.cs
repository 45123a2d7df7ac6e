/*
 * Charts one field of one price item: GetValues reads the item's rows in the range and maps each
 * row to the chosen field through GetFieldValue.
 */
using System;
using System.Collections.Generic;
using PriceAnalysis.Price;

namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// 一つの銘柄の価格フィールドを表示するアイテム
    /// </summary>
    public class CompareChartItemPrice : CompareChartItemBase
    {
        /// <summary>銘柄名</summary>
        public string PriceItemName
        {
            get { return _priceItemName; }
            set { _priceItemName = value; }
        }

        /// <summary>フィールド</summary>
        public CompareChartFieldEnum Field
        {
            get { return _field; }
            set { _field = value; }
        }

        private string _priceItemName = string.Empty;
        private CompareChartFieldEnum _field = CompareChartFieldEnum.Cl;

        public override SortedList<DateTime, double> GetValues(PriceItemCollection priceItems, DateTime fromDate, DateTime toDate)
        {
            var result = new SortedList<DateTime, double>();
            // Passing false does not limit the read to final rows; if a date repeats, the later
            // row's value replaces the earlier one.
            foreach (PriceData data in priceItems[_priceItemName].GetPriceDatas(fromDate, toDate, false))
            {
                result[data.Tm] = GetFieldValue(data, _field);
            }
            return result;
        }

        private static double GetFieldValue(PriceData data, CompareChartFieldEnum field)
        {
            // Cl and any enum value not listed fall to the default branch and return Cl; Average
            // is (Op + Cl) / 2, e.g. Op 100 and Cl 104 give 102.
            switch (field)
            {
                case CompareChartFieldEnum.Lo: return data.Lo;
                case CompareChartFieldEnum.Hi: return data.Hi;
                case CompareChartFieldEnum.Op: return data.Op;
                case CompareChartFieldEnum.Vol: return data.Vol;
                case CompareChartFieldEnum.Adj: return data.Adj;
                case CompareChartFieldEnum.Average: return (data.Op + data.Cl) / 2;
                default: return data.Cl;
            }
        }
    }
}
