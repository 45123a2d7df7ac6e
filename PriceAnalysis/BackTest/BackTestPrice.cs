/*
 * Price source for back tests: it answers like ForwardTestPrice, but its overriding Now returns
 * the settable CurDate, so setting CurDate moves the date the base class treats as today.
 */
using System;
using PriceAnalysis.ForwardTest;

namespace PriceAnalysis.BackTest
{
    /// <summary>
    /// バックテスト用の価格。ForwardTestPriceと同じ答えを、現在時刻の代わりに試験日(CurDate)で返す
    /// </summary>
    public class BackTestPrice : ForwardTestPrice
    {
        /// <summary>試験日（これより後の価格は読まない）</summary>
        public DateTime CurDate
        {
            get { return _curDate; }
            set { _curDate = value; }
        }

        private DateTime _curDate = DateTime.Now;

        public BackTestPrice()
            : base(null)
        {
        }

        protected override DateTime Now
        {
            get { return _curDate; }
        }
    }
}
