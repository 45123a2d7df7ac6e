/*
 * Links one named table in Prices.mdb beside the program to an ordered list of web services.
 * GetPriceDatas reads a date range from the table, and Update fetches new rows from the first
 * active service and adds them inside one transaction. Each call opens its own PriceDatabase
 * connection and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PriceAnalysis.WebService;

namespace PriceAnalysis.Price
{
    /// <summary>
    /// 銘柄：価格データベースのテーブルと、その価格を提供するWebサービス
    /// </summary>
    public class PriceItem
    {
        /// <summary>価格データベース（Settings.PricesConnectionStringのPrices.mdb）</summary>
        public static readonly string DatabasePath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Prices.mdb");

        #region プロパティ
        /// <summary>銘柄名（テーブル名、モデルが指定するシンボル）</summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>価格の種類</summary>
        public PriceType PriceType
        {
            get { return _priceType; }
            set { _priceType = value; }
        }

        /// <summary>価格を提供するWebサービス（先頭から優先）</summary>
        [XmlArrayItem(typeof(Infoseek))]
        [XmlArrayItem(typeof(InfoseekExchange))]
        [XmlArrayItem(typeof(YahooCoJp))]
        [XmlArrayItem(typeof(UsdRateSwapY10))]
        public List<WebServiceBase> WebServices
        {
            get { return _webServices; }
            set { _webServices = value; }
        }
        #endregion

        private string _name = string.Empty;
        private PriceType _priceType = PriceType.JpnShare;
        /// <summary>
        /// List order is priority: Update uses only the first service whose IsActive is true.
        /// </summary>
        private List<WebServiceBase> _webServices = new List<WebServiceBase>();

        #region パブリックメソッド
        /// <summary>
        /// データベースから期間の価格を返す
        /// </summary>
        public List<PriceData> GetPriceDatas(DateTime fromDate, DateTime toDate, bool isFinalOnly)
        {
            var db = new PriceDatabase(DatabasePath);
            db.Connect();
            try
            {
                return db.GetPriceDatas(_name, fromDate, toDate, isFinalOnly);
            }
            finally
            {
                // Disposed in finally so the connection closes even when the query throws.
                db.Dispose();
            }
        }

        /// <summary>
        /// 最後の確定日（なければ一年前）から今日までの価格を、有効な最初のWebサービスから取得して保存する
        /// </summary>
        public void Update()
        {
            var db = new PriceDatabase(DatabasePath);
            db.Connect();
            try
            {
                if (!db.IsContainTable(_name))
                {
                    // The table is created before the service check, so it exists even when Update
                    // then returns without fetching.
                    db.CreateTable(_name);
                }
                var service = _webServices.FirstOrDefault(x => x.IsActive);
                if (service == null)
                {
                    return;
                }
                var toDate = DateTime.Today;
                var lastDate = db.GetLastDate(_name);
                // With no stored rows the fetch covers one year back from today; otherwise it
                // restarts at the last stored date, so that date is requested again.
                var fromDate = lastDate.HasValue ? lastDate.Value : toDate.AddYears(-1);
                // The fetch happens before the transaction begins, so a failed download leaves the
                // table untouched.
                var datas = service.GetPriceDatas(fromDate, toDate);

                db.BeginTransaction();
                try
                {
                    foreach (var data in datas)
                    {
                        db.AddData(_name, data);
                    }
                    db.CommitTransaction();
                }
                catch
                {
                    // Any failed insert rolls back every row of this update and rethrows to the
                    // caller.
                    db.RollbackTransaction();
                    throw;
                }
            }
            finally
            {
                db.Dispose();
            }
        }
        #endregion
    }
}
