/*
 * Plain holder for one dated price row, keyed by Tm when charted; IsFinal marks whether the row is
 * settled.
 */
using System;

namespace PriceAnalysis.Price
{
    /// <summary>
    /// 一日分の価格
    /// </summary>
    public class PriceData
    {
        public int Id;
        public DateTime Tm;
        public double Lo;
        public double Hi;
        public double Op;
        public double Cl;
        public double Vol;
        public double Adj;
        /// <summary>確定値か（falseはザラ場の現在値）</summary>
        public bool IsFinal;
    }
}
