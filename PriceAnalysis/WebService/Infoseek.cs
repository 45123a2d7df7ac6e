/*
 * Fetches daily stock prices and a same-day quote by downloading HTML pages and reading them as
 * XML through SgmlReader. GetPriceDatas cuts the requested range into calendar-month pieces, calls
 * GetDatasSub once per piece for finished rows, and appends the live row from GetDataReal. Both
 * constructors call the virtual SetBaseInfo for the page addresses, and a subclass can override it
 * together with the two fetch methods. IsActive probes both fetches and caches only a successful
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.Text;
using System.IO;
using PriceAnalysis.Price;


namespace PriceAnalysis.WebService
{
    public class Infoseek : WebServiceBase
    {
        public override string SiteName
        {
            get { return "Infoseek"; }
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// このインスタンスが有効か
        /// </summary>
        public override bool IsActive
        {
            // A false result is not cached, so each read while inactive repeats both network
            // requests in TestActive.
            get 
            {
                if (_isActive == false)
                {
                    _isActive = TestActive();
                }
                return _isActive;
            }
        }

        protected string _baseHref = "";
        protected string _baseHrefReal = "";
        /// <summary>
        /// このインスタンスが有効か
        /// </summary>
        protected bool _isActive = false;
        public Infoseek(string code)
        {
            // SetBaseInfo is virtual, so a subclass override runs here, before the subclass
            // constructor body.
            SetBaseInfo();
            _code = code;
        }
        public Infoseek()
        {
            SetBaseInfo();
        }
        protected virtual void SetBaseInfo()
        {
            _baseHref = "http://money.www.infoseek.co.jp/MnStock/slast.html";
            _baseHrefReal = "http://money.www.infoseek.co.jp/MnStock/";
        }
        public override List<PriceData>  GetPriceDatas(DateTime fromDate, DateTime toDate)
        {
            List<PriceData> ret = new List<PriceData>();
            // A reversed range returns an empty list without fetching the live quote.
            if (toDate < fromDate) { return ret; }
            // Example: from Nov 20 of one year to Jan 10 of the next gives three requests, Nov 20
            // to Nov 30, Dec 1 to Dec 31 and Jan 1 to Jan 10; only the first and last months are
            // clipped to the given days.
            for (int year = fromDate.Year; year <= toDate.Year; year++)
            {
                int monthFrom = year == fromDate.Year ? fromDate.Month : 1;
                for (int month = monthFrom; month <= (year == toDate.Year ? toDate.Month : 12); month++)
                {
                    int ddFrom = 1;
                    if (year == fromDate.Year && month == fromDate.Month)
                    {
                        ddFrom = fromDate.Day;
                    }
                    int ddTo = DateTime.DaysInMonth(year, month);
                    if (year == toDate.Year && month == toDate.Month)
                    {
                        ddTo = toDate.Day;
                    }

                    List<PriceData> datas = GetDatasSub(new DateTime(year, month, ddFrom), new DateTime(year, month, ddTo));
                    if (datas != null)
                        ret.AddRange(datas);

                }
            }

            // The live row, present only when it is dated today, goes last with IsFinal false; an
            // exception from any request propagates and the rows already collected are lost.
            PriceData data = GetDataReal();
            if (data != null)
                ret.Add(data);
            return ret;
        }
        /// <summary>
        /// 株価情報をWebから取得し、配列を返します
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        protected virtual List<PriceData> GetDatasSub(DateTime fromDate, DateTime toDate)
        {
            List<PriceData> ret = new List<PriceData>();
            // The year is padded to four digits while month and day are not, so a start of Jan 5,
            // 2010 becomes sy=2010&sm=1&sd=5.
            string uri = _baseHref + "?qt=" + _code
                + "&sy=" + fromDate.Year.ToString("0000")
                + "&sm=" + fromDate.Month.ToString()
                + "&sd=" + fromDate.Day.ToString()
                + "&ey=" + toDate.Year.ToString("0000")
                + "&em=" + toDate.Month.ToString()
                + "&ed=" + toDate.Day.ToString()
                + "&k=d";

            XDocument doc;
            // SgmlReader fetches the page itself from Href and turns the HTML into XML that
            // XDocument can load.
            using (var reader = new Sgml.SgmlReader() { Href = uri })
            {
                doc = XDocument.Load(reader);
            }
            // Rows come only from tables whose summary attribute equals the given text, are
            // ordered by the text of their first th cell, and are kept only when some th has
            // scope="row", which leaves out header rows.
            var datas = from a in
                            doc.Descendants("table").Where(a => a.Attributes("summary").FirstOrDefault(atr => atr.Value == "終値時系列データ一覧") != null)
                        from b in a.Descendants("tr")
                        orderby b.Descendants("th").First().Value
                        where (
                        from atr in b.Descendants("th")
                        where atr.Attributes("scope").FirstOrDefault(atr2 => atr2.Value == "row") != null
                        select atr
                        ).FirstOrDefault() != null
                        select new
                        {
                            // Commas are removed and the year, month and day markers become '/',
                            // '/' and ' ', so 2010年1月5日 becomes "2010/1/5 " for DateTime.TryParse;
                            // every '-' becomes '0', so a dash placeholder parses as zero.
                            tm = b.Descendants("th").First().Value
                            .Replace(",", "")
                            .Replace("年", "/")
                            .Replace("月", "/")
                            .Replace("日", " ")
                            .Replace("-", "0"),
                            cl = b.Descendants("td").ElementAt(0).Value
                            .Replace(",", "")
                            .Replace("-", "0"),
                            op = b.Descendants("td").ElementAt(1).Value
                            .Replace(",", "")
                            .Replace("-", "0"),
                            hi = b.Descendants("td").ElementAt(2).Value
                            .Replace(",", "")
                            .Replace("-", "0"),
                            lo = b.Descendants("td").ElementAt(3).Value
                            .Replace(",", "")
                            .Replace("-", "0"),
                            vol = b.Descendants("td").ElementAt(4).Value
                            .Replace(",", "")
                            .Replace("-", "0"),
                            adj = b.Descendants("td").ElementAt(5).Value
                            .Replace(",", "")
                            .Replace("-", "0")

                        };

            foreach (var data in datas)
            {
                var ok = true;
                var pData = new PriceData();
                pData.IsFinal = true;
                // ok &= still evaluates every TryParse after a failure, and a row with any field
                // that fails is dropped rather than added with partial values.
                ok &= DateTime.TryParse(data.tm, out pData.Tm);
                ok &= double.TryParse(data.cl, out pData.Cl);
                ok &= double.TryParse(data.op, out pData.Op);
                ok &= double.TryParse(data.hi, out pData.Hi);
                ok &= double.TryParse(data.lo, out pData.Lo);
                ok &= double.TryParse(data.vol, out pData.Vol);
                ok &= double.TryParse(data.adj, out pData.Adj);
                if (ok) { ret.Add(pData); }
            }

            return ret;

        }
        /// <summary>
        /// リアルタイム株価情報をWebから取得し、配列を返します
        /// </summary>
        /// <returns></returns>
        public override PriceData GetDataReal()
        {
            string uri = _baseHrefReal + _code + "/schart/";

            XDocument doc;
            using (var wreq = new WebClient())
            using (Stream stream = wreq.OpenRead(uri))
            using (StreamReader readerB = new StreamReader(stream, Encoding.GetEncoding("euc-jp")))
            using (var reader = new Sgml.SgmlReader()
            {
                DocType = "HTML",
                CaseFolding = Sgml.CaseFolding.ToLower,
                InputStream = readerB
            })
            {
                doc = XDocument.Load(reader);
            }

            var datas = from a in
                doc.Descendants("table").Where(a => a.Attributes("summary").FirstOrDefault(atr => atr.Value == "株価") != null)
                            from b in a.Descendants("tbody")
                            select new
                            {
                                // Only the first tbody is used: td 0 holds the time label in a b
                                // element, td 3 the current price stored as close, td 4 open, td 5
                                // high and td 6 low.
                                tmBase = b.Descendants("td").ElementAt(0).Descendants("b").First().Value,
                                lo = b.Descendants("td").ElementAt(6).Value,
                                rate = b.Descendants("td").ElementAt(3).Value,
                                op = b.Descendants("td").ElementAt(4).Value,
                                hi = b.Descendants("td").ElementAt(5).Value
                            };
            var ok = true;
            var pData = new PriceData();
            pData.IsFinal = false;
            // First throws InvalidOperationException when no table matches, which TestActive
            // counts as inactive.
            var data = datas.First();
            DateTime dt = DateTime.Now;
            // The label is split at newlines and parentheses into at most three parts; the third,
            // with any leftover parentheses removed, is read as month and day and prefixed with
            // the current year, and the time of day is then dropped.
            var tm = data.tmBase.Split(new char[] { '\n', '(', ')' }, 3);
            tm[2] = tm[2].Replace("(", "").Replace(")", "");
            ok &= DateTime.TryParse(dt.Year+ "/"+ tm[2], out pData.Tm);
            pData.Tm = new DateTime(pData.Tm.Year, pData.Tm.Month, pData.Tm.Day);
            // A quote not dated today makes the method return null.
            if (dt.Month != pData.Tm.Month || dt.Day != pData.Tm.Day)
            {
                ok = false;
            }
            ok &= double.TryParse(data.rate, out pData.Cl);
            ok &= double.TryParse(data.op, out pData.Op);
            ok &= double.TryParse(data.hi, out pData.Hi);
            ok &= double.TryParse(data.lo, out pData.Lo);

            if (ok == false) return null;
            return pData;
        }
        /// <summary>
        /// Requests the last ten days of history and the live quote and discards both results; only
        /// an exception marks the instance inactive, so a null quote or an empty history still
        /// counts as active.
        /// </summary>
        protected virtual bool TestActive()
        {
            var ret = true;
            try
            {
                var dt = DateTime.Now;
                var fdt = dt.AddDays(-10);
                this.GetDatasSub(fdt, dt);
                this.GetDataReal();
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

    }
}
