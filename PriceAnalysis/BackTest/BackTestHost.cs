/*
 * Runs a trading model over past daily prices, once for each parameter combination, and keeps one
 * result per combination. The host hands itself to the model in the constructor. ExecTest then
 * loops over the combinations. For each one it sets the start date, replaces the ticket
 * collection, calls StartTest, and steps one day at a time, calling the model's Update and then
 * UpdateTicket. It then calls EndTest and stores the parameter values with the tickets. SendOrder,
 * CloseOrder and GetTickets read and change the current ticket collection. UpdateTicket fills and
 * closes those tickets against the day's open, low and high prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PulginModelLib;

namespace PriceAnalysis.BackTest
{
    public class BackTestHost : IHost
    {
        public string Name { get { return _model.Name; } }

        /// <summary>
        /// Init until the first ExecTest. Exec while it runs. Completed once the last parameter
        /// combination has run. Nothing sets it back to Init.
        /// </summary>
        public enum ExecStatusEnum { Init, Exec, Completed }
        public ExecStatusEnum ExecStatus { get { return _execStatus; } }
        /// <summary>
        /// Counts the parameter combinations finished in the current ExecTest run. It is reset to
        /// zero at the start and raised before each ChangedInfo notice, so a listener can show
        /// progress.
        /// </summary>
        public int CompletedItemCount { get { return _completedItemCount; } }

        public List<BackTestResult> ResultStock
        {
            // Returns a new list on each call, so callers can't add to or remove from the stored
            // results. The result objects themselves are the same instances.
            get { return new List<BackTestResult>(this._resultStock); }
        }

        private IModel _model;
        private ParameterCollection _params = new ParameterCollection();
        /// <summary>
        /// Replaced with a new collection at the start of each parameter pass, so tickets from one
        /// pass never carry into the next.
        /// </summary>
        private TicketCollection _tickets = new TicketCollection();

        private ExecStatusEnum _execStatus = ExecStatusEnum.Init;
        /// <summary>
        /// Starts at DateTime's default value until ExecTest sets it to fromDate. From then on it
        /// is kept in step with _price.CurDate.
        /// </summary>
        private DateTime _curDate = new DateTime();

        private BackTestPrice _price = null;
        private int _completedItemCount = 0;
        private List<BackTestResult> _resultStock = new List<BackTestResult>();

        /// <summary>
        /// The price source is stored before the model's Initialize is called, so the model can
        /// already read Price from inside Initialize.
        /// </summary>
        public BackTestHost(IModel model, BackTestPrice price)
        {
            _price = price;
            _model = model;
            _model.Initialize(this);
        }

        /// <summary>
        /// Raised with null EventArgs after each finished parameter pass and once more when the
        /// whole run completes, so handlers must not dereference e.
        /// </summary>
        public event EventHandler ChangedInfo;
        private void OnChangeInfo(EventArgs e)
        {
            if (ChangedInfo != null)
            {
                ChangedInfo(this, e);
            }
        }
        public IPrice Price
        {
            get { return _price; }
        }

        public IParameterCollection PrameterCollection
        {
            get { return _params; }
        }

        /// <summary>
        /// New tickets start in OrderRequest status and are only filled by UpdateTicket on the next
        /// simulated day step, never at the moment they are sent.
        /// </summary>
        public ITicket SendOrder(string symbole, OrderCmdEnum cmd, int vol, double price, double stopRelativePrice, double takeRelativePrice)
        {
            return SendOrder(_tickets, symbole, cmd, vol, price, stopRelativePrice, takeRelativePrice);
        }

        /// <summary>
        /// Shared with ForwardTestHost.
        /// </summary>
        internal static ITicket SendOrder(TicketCollection tickets, string symbole, OrderCmdEnum cmd, int vol, double price, double stopRelativePrice, double takeRelativePrice)
        {
            Ticket ticket = new Ticket();
            ticket.Status = ETicketSts.OrderRequest;
            ticket.Symbole = symbole;
            ticket.OrderCommand = cmd;
            ticket.Volum = vol;
            // UpdateTicket reads OrderPrice only for limit and stop commands. Buy and Sel fill at
            // the day's open whatever this holds.
            ticket.OrderPrice = price;
            // Both relative prices are offsets that UpdateTicket adds to the fill price. Zero
            // turns the stop or take check off.
            ticket.StopRelativePrice = stopRelativePrice;
            ticket.TakeRelativePrice = takeRelativePrice;

            // The ticket is added before it is returned, so the caller holds the same object that
            // UpdateTicket later changes.
            tickets.Collection.Add(ticket);

            return ticket;
        }

        public void CloseOrder(ITicket ticket)
        {
            CloseOrder(_tickets, ticket);
        }

        /// <summary>
        /// Shared with ForwardTestHost.
        /// </summary>
        internal static void CloseOrder(TicketCollection tickets, ITicket ticket)
        {
            // An unfilled order is simply removed; a filled one is only marked CloseRequest and is
            // closed at the next day's open by UpdateTicket.
            if (ticket.Status == ETicketSts.OrderRequest)
            {
                tickets.Collection.Remove(ticket as Ticket);
            }
            else if (ticket.Status == ETicketSts.Position)
            {
                // Finds the ticket by Equals and changes the stored object. A ticket this
                // collection doesn't hold is left alone. Tickets already in CloseRequest or Closed
                // match neither branch and stay unchanged.
                var list = tickets.Collection.Where(x => x.Equals(ticket));
                if (list.Any())
                {
                    Ticket res = tickets.Collection.Where(x => x.Equals(ticket)).First();
                    res.Status = ETicketSts.CloseRequest;
                }
            }
        }

        public List<ITicket> GetTickets(ETicketSts status)
        {
            return GetTickets(_tickets, status);
        }

        /// <summary>
        /// Shared with ForwardTestHost.
        /// </summary>
        internal static List<ITicket> GetTickets(TicketCollection tickets, ETicketSts status)
        {
            // Returns a new list in both branches, empty when nothing matches. Callers never get
            // null, and changing the list does not touch the collection.
            if (tickets.Collection.Where(x => x.Status == status).Any())
            {
                return tickets.Collection.Where(x => x.Status == status).ToList<ITicket>();
            }
            else
            {
                return new List<ITicket>();
            }
        }

        public void ExecTest(DateTime fromDate, DateTime toDate)
        {
            // Runs on the calling thread. ExecStatus reads Exec for the whole run, and ChangedInfo
            // fires from inside this call.
            _execStatus = ExecStatusEnum.Exec;
            // The outer do-while runs its body before SetNextParam is first called, so there is
            // always at least one pass. Further passes follow while SetNextParam returns true.
            _params.InitializeTestParam();
            _completedItemCount = 0;
            _resultStock.Clear();


            //パラメータの組み合わせを繰り返すループ
            do
            {
                // Each pass restarts at fromDate with an empty ticket collection, so passes don't
                // share positions.
                _curDate = fromDate;
                _price.CurDate = _curDate;
                _tickets = new TicketCollection();

                //バックテスト開始
                _model.StartTest();

                //毎日実行がループ
                do
                {
                    // Update runs before UpdateTicket for the same _curDate, so an order sent
                    // during Update is checked against that same day's prices.
                    _model.Update();

                    UpdateTicket(_tickets, _price, _curDate);

                    // Steps one calendar day at a time, with no skipping. The loop tests after
                    // stepping, so toDate itself is never processed: a run from day 1 to day 3
                    // covers days 1 and 2. When fromDate is not before toDate, only fromDate runs.
                    _curDate = _curDate.AddDays(1);
                    _price.CurDate = _curDate;

                } while (_curDate >= toDate == false);

                //バックテスト終了
                _model.EndTest();

                // Copies each parameter's current value by key, so this result keeps this pass's
                // numbers after SetNextParam changes them.
                Dictionary<string, double> parDic = new Dictionary<string, double>();
                foreach (string csrKey in _params.Collection.Keys)
                {
                    parDic.Add(csrKey, _params.Collection[csrKey].Value);
                }
                // The result gets this pass's ticket collection. A new one is built for the next
                // pass, so this collection is not reused.
                _resultStock.Add(new BackTestResult(_model.Name, parDic, _tickets));

                _completedItemCount++;
                OnChangeInfo(null);
            }
            while (_params.SetNextParam());

            // Set only after the last pass. If the model throws, the exception leaves ExecStatus
            // at Exec.
            _execStatus = ExecStatusEnum.Completed;
            OnChangeInfo(null);
        }

        /// <summary>
        /// Processes each ticket in a fixed order: fill, stop loss, take profit, then requested
        /// close. A ticket filled today can therefore also hit its stop or take on the same day.
        /// Shared with ForwardTestHost.
        /// </summary>
        internal static void UpdateTicket(TicketCollection tickets, IPrice price, DateTime curDate)
        {
            double openPrice = 0;
            double lowPrice = 0;
            double highPrice = 0;

            // Every ticket is visited each day, including Closed ones, which no branch below
            // changes.
            foreach (Ticket ticket in tickets.Collection)
            {
                // 場中に指値で約定した日は、寄値は約定より前の価格なので決済に使わない
                bool isFilledInDay = false;

                #region 約定処理

                // Only OrderRequest tickets try to fill. A limit or stop order that doesn't fill
                // stays in OrderRequest and is tried again the next day.
                if (ticket.Status == ETicketSts.OrderRequest)
                {
                    switch (ticket.OrderCommand)
                    {
                        case OrderCmdEnum.Buy:
                        case OrderCmdEnum.Sel:
                            {
                                //成行注文は寄値で約定
                                openPrice = price.GetData(ticket.Symbole, DataTypeEnum.Open, 0);
                                ticket.AgreementPrice = openPrice;
                                ticket.OrderDate = new DateTime(curDate.Ticks);
                                ticket.Status = ETicketSts.Position;
                                break;
                            }
                        case OrderCmdEnum.BuyLimit:
                        case OrderCmdEnum.SellStop:
                            {
                                //指値買・ストップロス売はオープンが指値と等しいか小さい時は寄値で約定する
                                openPrice = price.GetData(ticket.Symbole, DataTypeEnum.Open, 0);

                                lowPrice = price.GetData(ticket.Symbole, DataTypeEnum.Low, 0);
                                highPrice = price.GetData(ticket.Symbole, DataTypeEnum.High, 0);

                                // With OrderPrice 100: an open of 98 fills at 98. An open of 103
                                // with low 99 and high 105 fills at 100 and sets isFilledInDay. An
                                // open of 103 with low 101 leaves the order waiting.
                                if (openPrice <= ticket.OrderPrice)
                                {
                                    ticket.AgreementPrice = openPrice;
                                    ticket.OrderDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Position;
                                }
                                else if (lowPrice <= ticket.OrderPrice && ticket.OrderPrice <= highPrice)
                                {
                                    ticket.AgreementPrice = ticket.OrderPrice;
                                    ticket.OrderDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Position;
                                    isFilledInDay = true;
                                }
                                break;
                            }
                        case OrderCmdEnum.SellLimit:
                        case OrderCmdEnum.BuyStop:
                            {
                                //指値売・ストップロス買はオープンが指値と等しいか大きい時は寄値で約定する
                                openPrice = price.GetData(ticket.Symbole, DataTypeEnum.Open, 0);

                                lowPrice = price.GetData(ticket.Symbole, DataTypeEnum.Low, 0);
                                highPrice = price.GetData(ticket.Symbole, DataTypeEnum.High, 0);

                                // Mirrors the case above. With OrderPrice 100: an open of 102
                                // fills at 102. An open of 97 with low 95 and high 101 fills at
                                // 100. An open of 97 with high 99 waits.
                                if (openPrice >= ticket.OrderPrice)
                                {
                                    //価格の方が小さい時は現在値で
                                    ticket.AgreementPrice = openPrice;
                                    ticket.OrderDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Position;
                                }
                                else if (lowPrice <= ticket.OrderPrice && ticket.OrderPrice <= highPrice)
                                {
                                    //価格が範囲内の時は指値価値
                                    ticket.AgreementPrice = ticket.OrderPrice;
                                    ticket.OrderDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Position;
                                    isFilledInDay = true;
                                }
                                break;
                            }
                    }

                }

                #endregion

                #region ストップロス処理

                // A zero StopRelativePrice switches the stop off. All three prices are read again
                // here because a market fill above read only the open.
                if (ticket.StopRelativePrice != 0
                    && ticket.Status == ETicketSts.Position)
                {
                    openPrice = price.GetData(ticket.Symbole, DataTypeEnum.Open, 0);
                    lowPrice = price.GetData(ticket.Symbole, DataTypeEnum.Low, 0);
                    highPrice = price.GetData(ticket.Symbole, DataTypeEnum.High, 0);

                    // The stop level is the fill price plus the offset, and the caller chooses the
                    // sign. For example, a buy filled at 100 with StopRelativePrice -5 gets a stop
                    // at 95.
                    double stopValue = ticket.AgreementPrice + ticket.StopRelativePrice;
                    switch (ticket.OrderCommand)
                    {
                        case OrderCmdEnum.Buy:
                        case OrderCmdEnum.BuyLimit:
                        case OrderCmdEnum.BuyStop:
                            {
                                //ストップロス売りのため現在値の方が小さい場合は現在値、
                                //ストップ値が範囲内の時はストップ値
                                if (!isFilledInDay && openPrice <= stopValue)
                                {
                                    ticket.ClosePrice = openPrice;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                else if (lowPrice <= stopValue && stopValue <= highPrice)
                                {
                                    ticket.ClosePrice = stopValue;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                break;
                            }
                        case OrderCmdEnum.Sel:
                        case OrderCmdEnum.SellLimit:
                        case OrderCmdEnum.SellStop:
                            {
                                //ストップロス買いのため現在値の方が大きい場合は現在値、
                                //ストップ値が範囲内の時はストップ値
                                if (!isFilledInDay && openPrice >= stopValue)
                                {
                                    ticket.ClosePrice = openPrice;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                else if (lowPrice <= stopValue && stopValue <= highPrice)
                                {
                                    ticket.ClosePrice = stopValue;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                break;
                            }
                    }
                }
                #endregion

                #region Take処理

                // Stop loss is checked first, so when both levels fall inside the same day's range
                // the stop wins, because a closed ticket is no longer in Position.
                if (ticket.TakeRelativePrice != 0
                    && ticket.Status == ETicketSts.Position)
                {
                    openPrice = price.GetData(ticket.Symbole, DataTypeEnum.Open, 0);
                    lowPrice = price.GetData(ticket.Symbole, DataTypeEnum.Low, 0);
                    highPrice = price.GetData(ticket.Symbole, DataTypeEnum.High, 0);

                    // The take level is also an offset from the fill price. A buy at 100 with
                    // TakeRelativePrice 8 targets 108: an open of 110 closes at 110, and a day
                    // ranging from 104 to 109 closes at 108.
                    Double takeValue = ticket.AgreementPrice + ticket.TakeRelativePrice;
                    switch (ticket.OrderCommand)
                    {
                        case OrderCmdEnum.Buy:
                        case OrderCmdEnum.BuyLimit:
                        case OrderCmdEnum.BuyStop:
                            {
                                //Take売りのため現在値の方が大きい場合は現在値、
                                //Take値が範囲内の時はTake値
                                if (!isFilledInDay && openPrice >= takeValue)
                                {
                                    ticket.ClosePrice = openPrice;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                else if (lowPrice <= takeValue && takeValue <= highPrice)
                                {
                                    ticket.ClosePrice = takeValue;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                break;
                            }
                        case OrderCmdEnum.Sel:
                        case OrderCmdEnum.SellLimit:
                        case OrderCmdEnum.SellStop:
                            {
                                //Take買いのため現在値の方が小さい場合は現在値、
                                //Take値が範囲内の時はTake値
                                if (!isFilledInDay && openPrice <= takeValue)
                                {
                                    ticket.ClosePrice = openPrice;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                else if (lowPrice <= takeValue && takeValue <= highPrice)
                                {
                                    ticket.ClosePrice = takeValue;
                                    ticket.CloseDate = new DateTime(curDate.Ticks);
                                    ticket.Status = ETicketSts.Closed;
                                }
                                break;
                            }
                    }
                }
                #endregion

                #region クローズ約定

                // Stop and take skip CloseRequest tickets because their status is not Position. A
                // requested close therefore always settles at the open, even when the stop level
                // lay inside the day's range.
                if (ticket.Status == ETicketSts.CloseRequest)
                {
                    ticket.CloseDate = curDate;
                    ticket.ClosePrice = price.GetData(ticket.Symbole, DataTypeEnum.Open, 0);
                    ticket.Status = ETicketSts.Closed;

                }

                #endregion

            }
        }
    }
}
