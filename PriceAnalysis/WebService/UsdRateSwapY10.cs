/*
 * Reads a daily rate series from a remote text file and turns it into price records that hold only
 * a closing value. Each call to GetPriceDatas downloads the whole file, keeps lines whose first
 * comma field parses as a date within the range, and takes the second field as Cl. IsActive runs a
 * trial download and caches the result once it succeeds. GetDataReal has no real-time source and
 * returns null.
 */
using System;
using System.Collections.Generic;

namespace PriceAnalysis.WebService
{
    public class UsdRateSwapY10 : WebServiceBase
    {
        #region プロパティ

        /// <summary>サイトの名前</summary>
        public override string SiteName
        {
            get { return "Federalreserve"; }
        }
        #endregion

        #region メンバ変数
        /// <summary>個別指定用URL用のベースURL</summary>
        private string _baseHref = @"http://www.federalreserve.gov/releases/h15/data/Business_day/H15_SWAPS_Y10.txt";
        #endregion
        public override System.Collections.Generic.List<Price.PriceData> GetPriceDatas(DateTime fromDate, DateTime toDate)
        {
            List<Price.PriceData> l = new List<Price.PriceData>();
            string data;
            // The whole file is fetched on every call; the date range only filters the parsed rows
            // afterwards.
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                data = wc.DownloadString(_baseHref);
            }
            string[] split = data.Split('\n');
            foreach (string str in split)
            {
                string[] lstr = str.Split(',');
                Price.PriceData pd = new Price.PriceData();
                //値がとれないので、最終値のみとり、それ以外は0にする。
                pd.IsFinal = true;
                pd.Op = 0;
                pd.Cl = 0;
                pd.Hi = 0;
                pd.Lo = 0;
                pd.Vol = 0;
                DateTime dt;
                // Header and blank lines fail to parse as dates and are skipped. Dates parse with
                // the current culture, and both range ends are inclusive.
                if (DateTime.TryParse(lstr[0], out dt))
                {
                    pd.Tm = dt;
                    if (pd.Tm < fromDate || pd.Tm > toDate) continue;
                }
                else continue;
                double d;
                // Rows whose second field is not a number are dropped rather than stored with a
                // zero close.
                if (double.TryParse(lstr[1], out d))
                {
                    pd.Cl = d;
                }
                else
                    continue;
                l.Add(pd);
            }
            return  l;
        }

        public override PriceAnalysis.Price.PriceData GetDataReal()
        {
            //リアルタイムにデータを取得することはできない
            return null;
        }



        /// <summary>
        /// Only a true result sticks; after a failure, each read of IsActive tries the download
        /// again.
        /// </summary>
        protected bool _isActive = false;
        /// <summary>
        /// WebServiceが、アクティブかどうかを調べる
        /// アクティブと確認できるまで、プロパティのread時にインターネット上に取りに行く。
        /// </summary>
        public override bool IsActive
        {
            get
            {
                if (!_isActive)
                {
                    _isActive = TestActive();
                }
                return _isActive;
            }
        }

        /// <summary>
        /// A trial fetch of the last ten days up to now; any exception from the download or the
        /// parsing marks the service inactive.
        /// </summary>
        protected virtual bool TestActive()
        {
            bool b = true;
            try
            {
                System.DateTime dt = System.DateTime.Now;
                System.DateTime dtFrom = dt.AddDays(-10);
                GetPriceDatas(dtFrom, dt);
            }
            catch
            {
                b = false;
            }
            return b;
        }



    }
}
