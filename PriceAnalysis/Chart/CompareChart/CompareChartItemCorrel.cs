/*
 * Computes a moving correlation between the Cl values of two price items with Calc.Correl, giving
 * one value per shared date in the requested range, keyed by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PulginModelLib;
using PriceAnalysis.Price;

namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// 二つの銘柄の終値の相関（％）を、直近Span行の移動窓で表示するアイテム
    /// </summary>
    public class CompareChartItemCorrel : CompareChartItemBase
    {
        /// <summary>銘柄名1</summary>
        public string PriceItemName1
        {
            get { return _priceItemName1; }
            set { _priceItemName1 = value; }
        }

        /// <summary>銘柄名2</summary>
        public string PriceItemName2
        {
            get { return _priceItemName2; }
            set { _priceItemName2 = value; }
        }

        /// <summary>相関を取る行数</summary>
        public int Span
        {
            get { return _span; }
            set { _span = value; }
        }

        private string _priceItemName1 = string.Empty;
        private string _priceItemName2 = string.Empty;
        private int _span = 20;

        public override SortedList<DateTime, double> GetValues(PriceItemCollection priceItems, DateTime fromDate, DateTime toDate)
        {
            var result = new SortedList<DateTime, double>();
            // 両方に価格がある日だけを使い、期間の前の行も窓に入れる
            var closes2 = priceItems[_priceItemName2].GetPriceDatas(DateTime.MinValue, toDate, false)
                .ToDictionary(x => x.Tm, x => x.Cl);
            // A date present in only one item is dropped; item 2 must have no repeated dates,
            // since ToDictionary throws on a duplicate key.
            var rows = priceItems[_priceItemName1].GetPriceDatas(DateTime.MinValue, toDate, false)
                .Where(x => closes2.ContainsKey(x.Tm)).ToList();

            // The loop starts at Span-1 so every window is full; with Span 20 and 25 shared rows,
            // at most the last six rows get a value, and Span must be at least 1.
            for (int i = _span - 1; i < rows.Count; i++)
            {
                if (rows[i].Tm < fromDate.Date)
                {
                    continue;
                }
                // The window is the Span rows ending at row i, e.g. i = 24 with Span 20 takes rows
                // 5 to 24.
                var window = rows.Skip(i - _span + 1).Take(_span).ToList();
                result[rows[i].Tm] = Calc.Correl(window.Select(x => x.Cl).ToList(), window.Select(x => closes2[x.Tm]).ToList());
            }
            return result;
        }
    }
}
