/*
 * Runs each price source against a local stub site that serves rows from a generated CSV, by
 * pointing the process-wide default web proxy at the stub. The constructor writes six daily rows
 * for each code, adds a row for today when needed, and starts the server. Dispose stops it, and
 * xUnit builds a new instance for each test. The asserts check ranges, fields, final flags,
 * trailing current quotes, availability and what an update stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using PriceAnalysis.Price;
using PriceAnalysis.WebService;
using PriceSites;
using Xunit;

namespace PriceAnalysis.Tests
{
    /// <summary>
    /// The price sources against stubs/PriceSites, reached as a proxy.
    /// </summary>
    public class WebSourceTests : IDisposable
    {
        // six days across the last month end; the first and the last are outside the range asked for
        private static readonly DateTime First = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-3);
        /// <summary>
        /// First+1 to First+4 are the last two days of the previous month and the first two of this
        /// month.
        /// </summary>
        private static readonly DateTime From = First.AddDays(1);
        private static readonly DateTime To = First.AddDays(4);

        private PriceSiteServer _server;

        public WebSourceTests()
        {
            var csv = Path.GetTempFileName();
            var lines = new List<string>() { "code,date,open,high,low,close,volume,adjusted" };
            foreach (var code in new[] { "7203", "USDJPY", "H15_SWAPS_Y10" })
            {
                for (int i = 0; i < 6; i++)
                {
                    lines.Add(Line(code, First.AddDays(i), i));
                }
            }
            // The six rows reach the 3rd of this month. On any later day, today's 7203 row is
            // added with index 6; on earlier days, today already has a row.
            if (DateTime.Today > First.AddDays(5))
            {
                lines.Add(Line("7203", DateTime.Today, 6));
            }
            File.WriteAllLines(csv, lines);
            _server = new PriceSiteServer(csv);
            // Start returns the port. From here on, every web request in the process goes through
            // the stub.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _server.Start(0) + "/");
        }

        private static string Line(string code, DateTime date, int i)
        {
            // For index i: open 1000+i, high 1010+i, low 990+i, close 1005.5+i, volume 20000,
            // adjusted 1005.
            return code + "," + date.ToString("yyyy-MM-dd") + "," + (1000 + i) + "," + (1010 + i) + "," + (990 + i) + "," + (1005.5 + i) + ",20000,1005";
        }

        public void Dispose()
        {
            _server.Stop();
        }

        private static void AssertRange(List<PriceData> datas, bool hasOpen)
        {
            Assert.Equal(Enumerable.Range(1, 4).Select(i => First.AddDays(i)), datas.Select(x => x.Tm));
            Assert.Equal(Enumerable.Range(1, 4).Select(i => 1005.5 + i), datas.Select(x => x.Cl));
            // Sources without opens give 0 in that field.
            Assert.Equal(Enumerable.Range(1, 4).Select(i => hasOpen ? 1000.0 + i : 0), datas.Select(x => x.Op));
            Assert.All(datas, x => Assert.True(x.IsFinal));
        }

        [Fact]
        public void InfoseekGivesTheStockHistoryThenTodaysQuote()
        {
            var datas = new Infoseek("7203").GetPriceDatas(From, To);
            AssertRange(datas.Take(4).ToList(), true);
            // datas[3] is First+4, index 4.
            Assert.Equal(new[] { 990.0 + 4, 1010.0 + 4, 20000 }, new[] { datas[3].Lo, datas[3].Hi, datas[3].Vol });
            var quote = datas.Last();
            Assert.False(quote.IsFinal);
            Assert.Equal(DateTime.Today, quote.Tm);
            // today's row of the CSV
            var i = Math.Min((DateTime.Today - First).Days, 6);
            Assert.Equal(new[] { 990.0 + i, 1010.0 + i, 1000.0 + i, 1005.5 + i }, new[] { quote.Lo, quote.Hi, quote.Op, quote.Cl });
        }

        [Fact]
        public void YahooCoJpGivesTheStockHistoryAcrossAMonthEnd()
        {
            var datas = new YahooCoJp("7203", true, true).GetPriceDatas(From, To);
            AssertRange(datas, true);
            Assert.Equal(new[] { 990.0 + 4, 1010.0 + 4, 20000, 1005 }, new[] { datas[3].Lo, datas[3].Hi, datas[3].Vol, datas[3].Adj });
        }

        [Fact]
        public void InfoseekExchangeGivesTheHistoryThenTheCurrentRate()
        {
            var datas = new InfoseekExchange("USDJPY").GetPriceDatas(From, To);
            AssertRange(datas.Take(4).ToList(), true);
            var rate = datas.Last();
            Assert.False(rate.IsFinal);
            // the latest row up to today
            Assert.Equal(new[] { First.AddDays(5), DateTime.Today }.Min(), rate.Tm);
        }

        [Fact]
        public void UsdRateSwapY10GivesTheRatesInTheRange()
        {
            AssertRange(new UsdRateSwapY10().GetPriceDatas(From, To), false);
        }

        [Fact]
        public void SourceIsActiveOnlyWhileTheSiteAnswers()
        {
            Assert.True(new Infoseek("7203").IsActive);
            // An unknown code makes the source inactive. Once the stub stops, a known code is
            // inactive as well.
            Assert.False(new Infoseek("9999").IsActive);
            _server.Stop();
            Assert.False(new YahooCoJp("7203", true, true).IsActive);
        }

        [Fact]
        public void UpdateStoresTheRowsOfTheFirstActiveSource()
        {
            TestPrices.NewDatabase().Dispose();
            var item = new PriceItem() { Name = "S7203" };
            // The first source is inactive, so the stored rows come from the second.
            item.WebServices.Add(new Infoseek("9999"));
            item.WebServices.Add(new YahooCoJp("7203", true, true));
            var items = new PriceItemCollection();
            items.Collection.Add(item);

            items.Update();

            var stored = items["S7203"].GetPriceDatas(First, First.AddDays(5), true);
            // In the first days of a month the CSV holds rows dated after today, and only rows up
            // to today are expected in the store.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => 1005.5 + i).Where((x, i) => First.AddDays(i) <= DateTime.Today), stored.Select(x => x.Cl));
        }
    }
}
