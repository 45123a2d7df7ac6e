/*
 * Holds a chart's visible time window as an end date plus a span in whole days. FromDate is
 * computed from those two values, not stored.
 */
using System;

namespace PriceAnalysis.Chart
{
    /// <summary>
    /// チャートに時間軸を提供するクラスです。
    /// </summary>
    public class ChartTimeScale
    {
        private const int _scaleMin = 0;
        private const int _scaleMax = 3000;

        /// <summary>
        /// 時間軸の開始点を返します。
        /// </summary>
        public DateTime FromDate
        {
            get{ return _toDate.AddDays(-_scale); }
            // Keeps only whole days. A FromDate 30.5 days before ToDate gives a span of 30.
            set { _scale = (_toDate - value).Days; }
        }

        /// <summary>
        /// 時間軸の終了点を返します。
        /// </summary>
        public DateTime ToDate
        {
            get { return _toDate; }
            // Moving ToDate keeps the span, so FromDate moves by the same amount.
            set { _toDate = value; }
        }

        private DateTime _toDate = DateTime.Now;

        private int _scale = 30;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChartTimeScale()
        {
        }

        /// <summary>
        /// チャートの縮尺をデクリメントする場合はこちらを使う
        /// </summary>
        public void DecScale(int decValue)
        {
            // The span is held between 0 and 3000 days. For example, a span of 10 reduced by 25
            // becomes 0.
            _scale -= decValue;
            if (_scale < _scaleMin)
            {
                _scale = _scaleMin;
            }
        }

        /// <summary>
        /// チャートの縮尺をインクリメントする場合はこちらを使う
        /// </summary>
        public void IncScele(int incValue)
        {
            _scale += incValue;
            if (_scale > _scaleMax)
            {
                _scale = _scaleMax;
            }
        }
    }
}
