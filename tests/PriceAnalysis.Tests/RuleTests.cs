/*
 * Checks how parameters step and count, the win and loss figures of a ticket collection, and chart
 * pieces: XML round trips of compare-chart items, the dated values they read from stored prices,
 * and the clamped time scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PulginModelLib;
using PriceAnalysis.Chart;
using PriceAnalysis.Chart.CompareChart;
using PriceAnalysis.Price;
using Xunit;

namespace PriceAnalysis.Tests
{
    public class ParameterCollectionTests
    {
        /// <summary>
        /// The asserts show A stepping over 1 and 2 and B over 0 and 1, with current values 2 and 1
        /// before any stepping.
        /// </summary>
        private static ParameterCollection TwoByTwo()
        {
            var parameters = new ParameterCollection();
            parameters.Add("A", 1, 2, 1, 2);
            parameters.Add("B", 0, 1, 1, 1);
            return parameters;
        }

        [Fact]
        public void StepsLikeAnOdometerAndCountsEveryCombination()
        {
            var parameters = TwoByTwo();
            Assert.Equal(4, parameters.PatternCount);
            // the count leaves the current values as they were
            Assert.Equal(new[] { 2.0, 1.0 }, new[] { parameters["A"].Value, parameters["B"].Value });

            // InitializeTestParam moves to the first combination, 1,0. SetNextParam steps A
            // fastest, carries into B when A wraps, and returns false after 2,1.
            parameters.InitializeTestParam();
            var seen = new List<string>() { parameters["A"].Value + "," + parameters["B"].Value };
            while (parameters.SetNextParam())
            {
                seen.Add(parameters["A"].Value + "," + parameters["B"].Value);
            }
            Assert.Equal(new[] { "1,0", "2,0", "1,1", "2,1" }, seen);
        }

        [Fact]
        public void CheckParameterSkipsRejectedCombinations()
        {
            var parameters = TwoByTwo();
            parameters.CheckParameter = p => p["A"].Value > 1;
            // the first combination (1,0) is always counted; (1,1) is skipped
            Assert.Equal(3, parameters.PatternCount);
        }
    }

    public class TicketCollectionTests
    {
        /// <summary>
        /// Each ticket has volume 2, so each return is twice the price move in the ticket's
        /// direction.
        /// </summary>
        private static Ticket Closed(OrderCmdEnum cmd, double agreement, double close)
        {
            return new Ticket() { OrderCommand = cmd, Volum = 2, AgreementPrice = agreement, ClosePrice = close, Status = ETicketSts.Closed };
        }

        [Fact]
        public void FiguresCountClosedLongAndShortTickets()
        {
            var tickets = new TicketCollection();
            tickets.Collection.Add(Closed(OrderCmdEnum.Buy, 100, 105));       // +10
            tickets.Collection.Add(Closed(OrderCmdEnum.SellLimit, 100, 105)); // -10
            tickets.Collection.Add(Closed(OrderCmdEnum.BuyStop, 100, 120));   // +40
            tickets.Collection.Add(Closed(OrderCmdEnum.SellStop, 100, 70));   // +60
            tickets.Collection.Add(Closed(OrderCmdEnum.BuyLimit, 100, 80));   // -40
            // An open position counts nowhere: its return is 0 even though its close price
            // differs, and it stays out of the trade count.
            tickets.Collection.Add(new Ticket() { OrderCommand = OrderCmdEnum.Sel, Volum = 2, AgreementPrice = 100, ClosePrice = 50, Status = ETicketSts.Position });

            Assert.Equal(new[] { 10.0, -10, 40, 60, -40, 0 }, tickets.Collection.Select(x => x.RetPrice));
            // Five closed trades, three of them winners. Total 10-10+40+60-40=60, average 60/5=12,
            // losing average (-10-40)/2=-25, win rate 3/5.
            Assert.Equal(5, tickets.TradeCount);
            Assert.Equal(3, tickets.WinCount);
            Assert.Equal(60, tickets.ReturnAll);
            Assert.Equal(12, tickets.TradeAvarage);
            Assert.Equal(-25, tickets.LostAvarage);
            Assert.Equal(0.6, tickets.WinPercentage, 6);
            Assert.Equal(60, tickets.WinMax);
            Assert.Equal(-40, tickets.LostMax);
            // The running total is 10, 0, 40, 100, 60, so the largest fall from a peak is 100 to
            // 60, which is -40.
            Assert.Equal(-40, tickets.DrawDownMax);
        }

        [Fact]
        public void BestAndWorstTradesAreZeroWithoutAClosedTicket()
        {
            var tickets = new TicketCollection();
            tickets.Collection.Add(new Ticket() { OrderCommand = OrderCmdEnum.Buy, Volum = 2, AgreementPrice = 100, Status = ETicketSts.Position });
            // With no closed ticket, both extremes are 0.
            Assert.Equal(0, tickets.WinMax);
            Assert.Equal(0, tickets.LostMax);
        }
    }

    public class ChartTests
    {
        [Fact]
        public void CompareChartItemsSurviveXmlSerialization()
        {
            var items = new CompareChartItemCollection();
            items.Add(new CompareChartItemPrice() { Name = "終値", PriceItemName = "S1", Field = CompareChartFieldEnum.Average });
            items.Add(new CompareChartItemCorrel() { Name = "相関", PriceItemName1 = "S1", PriceItemName2 = "S2", Span = 5 });
            // The serializer is built for the collection type alone. Both derived items still come
            // back as their own types and are found by name.
            var serializer = new XmlSerializer(typeof(CompareChartItemCollection));
            var writer = new StringWriter();
            serializer.Serialize(writer, items);

            var read = (CompareChartItemCollection)serializer.Deserialize(new StringReader(writer.ToString()));

            var price = Assert.IsType<CompareChartItemPrice>(read.GetChartItem("終値"));
            Assert.Equal(CompareChartFieldEnum.Average, price.Field);
            var correl = Assert.IsType<CompareChartItemCorrel>(read.GetChartItem("相関"));
            Assert.Equal(new object[] { "S1", "S2", 5 }, new object[] { correl.PriceItemName1, correl.PriceItemName2, correl.Span });
        }

        [Fact]
        public void ChartItemsGiveDatedValuesFromStoredPrices()
        {
            var day0 = new DateTime(2024, 1, 1);
            TestPrices.NewDatabase().Dispose();
            // S1 closes 1, 2, 3, 4, 9 from day 0 to day 4, and S2 closes 2, 4, 6, 5 up to day 3.
            // Store sets each high one above the close.
            TestPrices.Store("S1", day0, 1, 2, 3, 4, 9);
            TestPrices.Store("S2", day0, 2, 4, 6, 5);
            var items = new PriceItemCollection();
            items.Collection.Add(new PriceItem() { Name = "S1" });
            items.Collection.Add(new PriceItem() { Name = "S2" });

            var price = new CompareChartItemPrice() { PriceItemName = "S1", Field = CompareChartFieldEnum.Hi };
            // Days 1 and 2 close at 2 and 3, so their highs are 3 and 4.
            Assert.Equal(new[] { 3.0, 4.0 }, price.GetValues(items, day0.AddDays(1), day0.AddDays(2)).Values);

            // windows of 3 rows on the days both items have; the first whole window ends on day 2
            var correl = new CompareChartItemCorrel() { PriceItemName1 = "S1", PriceItemName2 = "S2", Span = 3 };
            var values = correl.GetValues(items, day0, day0.AddDays(4));
            Assert.Equal(new[] { day0.AddDays(2), day0.AddDays(3) }, values.Keys);
            // Days 0-2 compare 1,2,3 with 2,4,6, which is fully proportional, so 100. Days 1-3
            // compare 2,3,4 with 4,6,5, with deviations -1,0,1 and -1,1,0, so r=1/(√2·√2)=0.5,
            // which is 50.
            Assert.Equal(100, values.Values[0], 6);
            Assert.Equal(50, values.Values[1], 6);
            // A range holding one common day still yields a value, so the window reaches back
            // before the start of the range.
            Assert.Single(correl.GetValues(items, day0.AddDays(3), day0.AddDays(4)));
        }

        [Fact]
        public void TimeScaleStaysBetweenZeroAnd3000Days()
        {
            var scale = new ChartTimeScale() { ToDate = new DateTime(2024, 6, 30) };
            // The default span is 30 days, from June 30 back to May 31.
            Assert.Equal(new DateTime(2024, 5, 31), scale.FromDate);
            scale.IncScele(5000);
            // Widening by 5000 stops at 3000 days, and narrowing by 5000 stops at 0.
            Assert.Equal(new DateTime(2024, 6, 30).AddDays(-3000), scale.FromDate);
            scale.DecScale(5000);
            Assert.Equal(scale.ToDate, scale.FromDate);
        }
    }
}
