/*
 * Runs one model against live prices: the model is bound to the host at construction, orders go
 * through BackTestHost's static rules on this host's own ticket collection, and Update steps the
 * model and then settles tickets.
 */
using System;
using System.Collections.Generic;
using PulginModelLib;
using PriceAnalysis.BackTest;

namespace PriceAnalysis.ForwardTest
{
    /// <summary>
    /// 一つのモデルを最新の価格で動かすホスト。注文はBackTestHostと同じ規則で約定する
    /// </summary>
    public class ForwardTestHost : IHost
    {
        public TicketCollection Tickets { get { return _tickets; } }

        private IModel _model;
        private ForwardTestPrice _price;
        private ParameterCollection _params = new ParameterCollection();
        private TicketCollection _tickets = new TicketCollection();

        public ForwardTestHost(IModel model, ForwardTestPrice price)
        {
            _model = model;
            _price = price;
            // Fields are set before Initialize so the model can already reach Price and the order
            // methods while it initializes.
            _model.Initialize(this);
        }

        public IPrice Price
        {
            get { return _price; }
        }

        public IParameterCollection PrameterCollection
        {
            get { return _params; }
        }

        public ITicket SendOrder(string symbole, OrderCmdEnum cmd, int vol, double price, double stopRelativePrice, double takeRelativePrice)
        {
            return BackTestHost.SendOrder(_tickets, symbole, cmd, vol, price, stopRelativePrice, takeRelativePrice);
        }

        public void CloseOrder(ITicket ticket)
        {
            BackTestHost.CloseOrder(_tickets, ticket);
        }

        public List<ITicket> GetTickets(ETicketSts status)
        {
            return BackTestHost.GetTickets(_tickets, status);
        }

        /// <summary>
        /// モデルを実行してから、最新の価格で注文を処理する
        /// </summary>
        public void Update()
        {
            // The model runs first so orders it sends in this step are settled in the same call,
            // at the wall-clock time rather than the price's own Now.
            _model.Update();
            BackTestHost.UpdateTicket(_tickets, _price, DateTime.Now);
        }
    }
}
