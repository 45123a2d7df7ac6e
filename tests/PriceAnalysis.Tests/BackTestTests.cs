/*
 * Drives the back-test and forward-test engines with a scripted model, then checks order fills,
 * stop and take exits, shifted price reads, the controller's runs over parameter combinations, its
 * error report, and a forward run that stops on request. Each test first rebuilds the shared price
 * file, because the hosts get only price items and read the stored rows on their own. ScriptModel
 * passes every Update on to a test's delegate with a zero-based update count, so a script can act
 * on chosen days only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PulginModelLib;
using PriceAnalysis.BackTest;
using PriceAnalysis.ForwardTest;
using PriceAnalysis.Price;
using Xunit;

namespace PriceAnalysis.Tests
{
    /// <summary>
    /// A model that runs what a test gives it, with the day's number.
    /// </summary>
    public class ScriptModel : IModel
    {
        /// <summary>
        /// Update calls this with the host and the update count, and throws if it is left null.
        /// </summary>
        public Action<IHost, int> Script;
        /// <summary>
        /// StartTest resets this to 0 and each Update raises it by one after the call, so the first
        /// update of a test passes day 0.
        /// </summary>
        public int UpdateCount;
        private IHost _host;

        public string Name
        {
            get { return "Script"; }
        }

        public void Initialize(IHost host)
        {
            // Kept so that Update can hand the host to the script.
            _host = host;
        }

        public void StartTest()
        {
            UpdateCount = 0;
        }

        public void EndTest()
        {
        }

        public void Update()
        {
            Script(_host, UpdateCount++);
        }
    }

    public class BackTestTests
    {
        private static readonly DateTime Day0 = new DateTime(2024, 1, 1);

        /// <summary>
        /// Builds price items with only their names set, matching the tables the tests create.
        /// </summary>
        private static PriceItemCollection Items(params string[] names)
        {
            var items = new PriceItemCollection();
            items.Collection.AddRange(names.Select(x => new PriceItem() { Name = x }));
            return items;
        }

        /// <summary>
        /// Runs the script from Day0 over the days given as open, high, low, close, and gives its tickets.
        /// </summary>
        private static List<Ticket> Run(Action<IHost, int> script, params double[][] days)
        {
            // NewDatabase deletes the price file, so each run starts empty. Every bar stored below
            // is final.
            var db = TestPrices.NewDatabase();
            db.CreateTable("T1");
            for (int i = 0; i < days.Length; i++)
            {
                db.AddData("T1", TestPrices.Row(Day0.AddDays(i), days[i][0], days[i][1], days[i][2], days[i][3], true));
            }
            // The test's connection is closed before the host runs, and the host reads the stored
            // rows itself.
            db.Dispose();
            var host = new BackTestHost(new ScriptModel() { Script = script }, new BackTestPrice() { PriceItems = Items("T1") });
            // The end is one day past the last bar, so two bars give Day0 to Day0+2, and the
            // script's day numbers 0 and 1 line up with the bars.
            host.ExecTest(Day0, Day0.AddDays(days.Length));
            // Single fails unless the run produced exactly one result.
            return host.ResultStock.Single().Tickets.Collection;
        }

        [Fact]
        public void OrdersAreFilledAtTheOpenOnAGapAndAtTheirPriceInsideTheDay()
        {
            var tickets = Run((host, day) =>
            {
                // All eight orders go in on the first update and are matched against the one bar:
                // open 100, high 105, low 95, close 102.
                if (day != 0) return;
                host.SendOrder("T1", OrderCmdEnum.Buy, 1, 0, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.BuyLimit, 1, 99, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.BuyLimit, 1, 101, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.SellStop, 1, 99, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.SellLimit, 1, 102, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.SellLimit, 1, 98, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.BuyStop, 1, 102, 0, 0);
                host.SendOrder("T1", OrderCmdEnum.BuyLimit, 1, 90, 0, 0);
            }, new double[] { 100, 105, 95, 102 });

            // The market buy fills at the open, 100. BuyLimit 99 and SellStop 99 are reached
            // inside the day at 99. BuyLimit 101 and SellLimit 98 are already passed at the open
            // and fill at 100. SellLimit 102 and BuyStop 102 fill at 102, under the high of 105.
            // BuyLimit 90 is below the low of 95 and stays unfilled, with price 0.
            Assert.Equal(new[] { 100.0, 99, 100, 99, 102, 100, 102, 0 }, tickets.Select(x => x.AgreementPrice));
            // Only the unfilled order keeps the request status.
            Assert.Equal(Enumerable.Repeat(ETicketSts.Position, 7).Concat(new[] { ETicketSts.OrderRequest }), tickets.Select(x => x.Status));
        }

        [Fact]
        public void StopIsTakenBeforeTakeAndCloseOrderClosesAtTheOpen()
        {
            // Captured so that the day-1 update can close the tickets sent on day 0.
            ITicket unfilled = null;
            ITicket closing = null;
            var tickets = Run((host, day) =>
            {
                if (day == 0)
                {
                    closing = host.SendOrder("T1", OrderCmdEnum.Sel, 1, 0, 0, 0);
                    unfilled = host.SendOrder("T1", OrderCmdEnum.BuyLimit, 1, 50, 0, 0);
                }
                if (day == 1)
                {
                    // The filled sell closes at day 1's open, 98, for a return of 100-98=2. The
                    // unfilled BuyLimit is dropped by its close, which leaves two tickets.
                    host.CloseOrder(closing);
                    host.CloseOrder(unfilled);
                    // A market buy at day 1's open, 98, with offsets -5 and +5 puts the levels at
                    // 93 and 103. The bar's low of 90 and high of 110 reach both, and the close of
                    // 93 shows the stop is taken first.
                    host.SendOrder("T1", OrderCmdEnum.Buy, 1, 0, -5, 5);
                }
            }, new double[] { 100, 105, 95, 102 }, new double[] { 98, 110, 90, 100 });

            Assert.Equal(2, tickets.Count);
            Assert.Equal(new[] { 100.0, 98 }, tickets.Select(x => x.AgreementPrice));
            Assert.Equal(new[] { 98.0, 93 }, tickets.Select(x => x.ClosePrice));
            Assert.Equal(new[] { 2.0, -5 }, tickets.Select(x => x.RetPrice));
            Assert.All(tickets, x => Assert.Equal(Day0.AddDays(1), x.CloseDate));
        }

        [Fact]
        public void AnOrderFilledInsideTheDayIsNotClosedAtThatDaysOpen()
        {
            // each order fills at 100 after an open beyond its stop or take level
            var tickets = Run((host, day) =>
            {
                if (day != 0) return;
                // A take offset of +3 on a buy gives a level of 103. The open of 105 is already
                // above it, yet the ticket fills only when the price comes down to 100, and then
                // it closes at 103.
                host.SendOrder("T1", OrderCmdEnum.BuyLimit, 1, 100, 0, 3);
                // A stop offset of +3 on a sell gives 103, which the open of 105 passes before the
                // fill.
                host.SendOrder("T1", OrderCmdEnum.SellStop, 1, 100, 3, 0);
            }, new double[] { 105, 106, 95, 100 });
            tickets.AddRange(Run((host, day) =>
            {
                if (day != 0) return;
                host.SendOrder("T1", OrderCmdEnum.SellLimit, 1, 100, 0, -3);
                // Offsets of -3 give a level of 97 for both orders, and the open of 95 is already
                // below it.
                host.SendOrder("T1", OrderCmdEnum.BuyStop, 1, 100, -3, 0);
            }, new double[] { 95, 105, 94, 100 }));

            Assert.All(tickets, x => Assert.Equal(100, x.AgreementPrice));
            Assert.Equal(new[] { 103.0, 103, 97, 97 }, tickets.Select(x => x.ClosePrice));
        }

        [Fact]
        public void PriceIsReadShiftDaysBeforeTheTestDay()
        {
            // Empties the file. Store then writes closes 100 to 103 for Day0 to Day0+3.
            TestPrices.NewDatabase().Dispose();
            TestPrices.Store("T1", Day0, 100, 101, 102, 103);
            var price = new BackTestPrice() { PriceItems = Items("T1"), CurDate = Day0.AddDays(3) };

            // With CurDate at Day0+3, shift 2 reads Day0+1, close 101. GetDatas with count 2 ends
            // on that same day and runs oldest first, giving 100 then 101.
            Assert.Equal(101, price.GetData("T1", DataTypeEnum.Close, 2));
            Assert.Equal(new[] { 100.0, 101 }, price.GetDatas("T1", DataTypeEnum.Close, 2, 2));
        }

        /// <summary>
        /// Starts the example model over the days and waits until the controler has completed.
        /// </summary>
        private static void RunExampleModel(BackTestControler controler, DateTime fromDate, DateTime toDate)
        {
            var completed = new ManualResetEvent(false);
            controler.ChangedInfo += (sender, e) =>
            {
                // ChangedInfo can fire for other changes, so the event is set only once the status
                // reads Completed.
                if (controler.ExecStatus == BackTestControler.ExecStatusEnum.Completed) completed.Set();
            };
            controler.StartTest("MovingAverageCross", fromDate, toDate);
            // Waits up to 60 seconds. A timeout fails the test instead of hanging it.
            Assert.True(completed.WaitOne(60000));
        }

        [Fact]
        public void ControlerRunsTheExampleModelOverEveryAllowedCombination()
        {
            TestPrices.NewDatabase().Dispose();
            // Sixty closes swing 10 around 100 with a period of about 31 days (2π×5), so the
            // series turns up and down inside the 40 tested days.
            var closes = Enumerable.Range(0, 60).Select(i => 100 + 10 * Math.Sin(i / 5.0)).ToArray();
            TestPrices.Store("Stock7203", Day0, closes);
            var controler = new BackTestControler(Items("Stock7203"));

            Assert.Equal(new[] { "MovingAverageCross" }, controler.ModelNames);
            // Nine patterns. Each result below keeps its Short and Long values.
            Assert.Equal(9, controler.PatternCount);
            RunExampleModel(controler, Day0.AddDays(20), Day0.AddDays(60));

            Assert.Null(controler.Error);
            Assert.Equal(9, controler.CompletedCount);
            Assert.Equal(9, controler.ResultStock.Count);
            Assert.All(controler.ResultStock, x => Assert.True(x.Parameters["Short"] < x.Parameters["Long"]));
            // At least one pattern made a trade.
            Assert.Contains(controler.ResultStock, x => x.Tickets.TradeCount > 0);
        }

        [Fact]
        public void ControlerTellsTheErrorOfAFailedTest()
        {
            // the example model reads Stock7203, which these items lack
            TestPrices.NewDatabase().Dispose();
            var controler = new BackTestControler(Items("T1"));
            RunExampleModel(controler, Day0, Day0.AddDays(5));

            // The run still reached Completed, since RunExampleModel waited for it, and Error
            // keeps the exception.
            Assert.IsType<NullReferenceException>(controler.Error);
        }

        [Fact]
        public void ForwardTestUpdatesItsHostsUntilStopped()
        {
            TestPrices.NewDatabase().Dispose();
            // Rows for the last three days up to today, with closes 100, 101 and 102. Store sets
            // each row's open equal to its close.
            TestPrices.Store("T1", DateTime.Today.AddDays(-2), 100, 101, 102);
            var controler = new ForwardTestControler(Items("T1"));
            // Sends a market buy on every update.
            var model = new ScriptModel() { Script = (host, day) => host.SendOrder("T1", OrderCmdEnum.Buy, 1, 0, 0, 0) };
            var host1 = new ForwardTestHost(model, controler.Price);
            controler.FowardTestItems.Add(new ForwardTestItem(host1, "test"));
            var changed = new ManualResetEvent(false);
            controler.ChangedInfo += (sender, e) => changed.Set();

            controler.StartTest();
            // Waits up to 10 seconds for the first change report before asking the controller to
            // stop.
            Assert.True(changed.WaitOne(10000));
            controler.StopTest();
            // Polls up to 50 times at 100 ms for the controller to finish.
            for (int i = 0; i < 50 && controler.ExecStatus != ForwardTestControler.ExecStatusEnum.Completed; i++)
            {
                Thread.Sleep(100);
            }

            Assert.Equal(ForwardTestControler.ExecStatusEnum.Completed, controler.ExecStatus);
            Assert.True(model.UpdateCount > 0);
            // Every buy fills at 102, the price of today's row.
            Assert.All(host1.Tickets.Collection, x => Assert.Equal(102, x.AgreementPrice));
        }
    }
}
