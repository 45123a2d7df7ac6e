/*
 * Reads exchange rates with the stock reader's range splitting and activity probe, replacing only
 * the page addresses and the two parsers. Both overrides download the page with WebClient, decode
 * it as EUC-JP, load it through SgmlReader with lower-cased tag names, then pick a table by its
 * attributes and read cells by position.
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
    public class InfoseekExchange : Infoseek
    {
        /// <summary>
        /// The base constructor calls SetBaseInfo, which dispatches to the override below, so the
        /// exchange addresses are set before the code is stored.
        /// </summary>
        public InfoseekExchange(string code)
            : base(code)
        {
        }
        /// <summary>
        /// Implicitly runs the base parameterless constructor, so SetBaseInfo still sets the
        /// exchange addresses.
        /// </summary>
        public InfoseekExchange()
        {
        }
        protected override void SetBaseInfo()
        {
            _baseHref = "http://money.www.infoseek.co.jp/MnForex/fxlast/";
            _baseHrefReal = "http://money.www.infoseek.co.jp/MnForex/fxchart/";
        }

        /// <summary>
        /// 株価情報をWebから取得し、配列を返します
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        protected override List<PriceData> GetDatasSub(DateTime fromDate, DateTime toDate)
        {
            List<PriceData> ret = new List<PriceData>();
            // The currency code goes in the fx parameter; the date parameters use the same format
            // as the stock query.
            string uri = _baseHref + "?fx=" + _code
                + "&sy=" + fromDate.Year.ToString("0000")
                + "&sm=" + fromDate.Month.ToString()
                + "&sd=" + fromDate.Day.ToString()
                + "&ey=" + toDate.Year.ToString("0000")
                + "&em=" + toDate.Month.ToString()
                + "&ed=" + toDate.Day.ToString()
                + "&k=d";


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

            // A table must have class "ruled" and a summary attribute whose value is empty, so a
            // table with no summary at all is skipped; rows are ordered by their first th text and
            // kept only when a th has scope="row".
            var datas = from a in
                            doc.Descendants("table").Where(a => 
                                    a.Attributes("class").FirstOrDefault(atr => atr.Value == "ruled") != null &&
                                    a.Attributes("summary").FirstOrDefault(atr => atr.Value == "") != null)
                        from b in a.Descendants("tr")
                        orderby b.Descendants("th").First().Value
                        where (
                        from atr in b.Descendants("th")
                        where atr.Attributes("scope").FirstOrDefault(atr2 => atr2.Value == "row") != null
                        select atr
                        ).FirstOrDefault() != null
                        select new
                        {
                            // The date label is parsed as it stands, without the character
                            // replacements of the stock reader, and cells come in the order low,
                            // high, open, close.
                            date = b.Descendants("th").First().Value,
                            lo = b.Descendants("td").ElementAt(0).Value,
                            hi = b.Descendants("td").ElementAt(1).Value,
                            op = b.Descendants("td").ElementAt(2).Value,
                            cl = b.Descendants("td").ElementAt(3).Value
                        };

            foreach (var data in datas)
            {
                var ok = true;
                var pData = new PriceData();
                pData.IsFinal = true;
                // A row is kept only if the date and all four prices parse; volume is set to zero
                // because no volume cell is read.
                ok &= DateTime.TryParse(data.date, out pData.Tm);
                ok &= double.TryParse(data.lo, out pData.Lo);
                ok &= double.TryParse(data.hi, out pData.Hi);
                ok &= double.TryParse(data.op, out pData.Op);
                ok &= double.TryParse(data.cl, out pData.Cl);
                pData.Vol = 0;//ador code dammy.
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
            string uri = _baseHrefReal + "?fx=" + _code;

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
                doc.Descendants("table").Where(a => a.Attributes("summary").FirstOrDefault(atr => atr.Value == "現在レート") != null)
                             from b in a.Descendants("tbody")
                             select new
                             {
                                 // The time comes from the first p element anywhere in the
                                 // matching table, while prices come from its tbody: td 0 is
                                 // stored as close, td 2 as open, td 3 as low and td 4 as high.
                                 tm = a.Descendants("p").First().Value,
                                 ask = b.Descendants("td").ElementAt(0).Value,
                                 bid = b.Descendants("td").ElementAt(1).Value,
                                 op = b.Descendants("td").ElementAt(2).Value,
                                 lo = b.Descendants("td").ElementAt(3).Value,
                                 hi = b.Descendants("td").ElementAt(4).Value,
                                 viblation = b.Descendants("td").ElementAt(5).Value,
                             };
            var ok = true;
            var pData = new PriceData();
            // First throws when no table has the expected summary, and that exception reaches the
            // caller.
            var data = datas.First();
            ok &= DateTime.TryParse(data.tm, out pData.Tm);
            // Only the date part is kept, and unlike the stock version there is no comparison with
            // today's date, so any date that parses is returned.
            pData.Tm = new DateTime(pData.Tm.Year, pData.Tm.Month, pData.Tm.Day);
            ok &= double.TryParse(data.ask, out pData.Cl);
            ok &= double.TryParse(data.op, out pData.Op);
            ok &= double.TryParse(data.lo, out pData.Lo);
            ok &= double.TryParse(data.hi, out pData.Hi);
            // Any failed parse returns null instead of a partial row.
            if (ok == false) return null;
            return pData;
        }
    }
}
