/*
 * Holds one trade's order data as plain properties over private fields and derives its profit or
 * loss from them. Every property except RetPrice just reads or writes its own backing field with
 * no checks, so any value is accepted, including a zero or negative volume. RetPrice combines
 * Status, OrderCommand, AgreementPrice, ClosePrice and Volum, so all of these must be set before
 * its result means anything. TicketCollection sums and averages that result across many tickets.
 */
using System;
using System.Xml.Serialization;
using PulginModelLib;

namespace PriceAnalysis
{
    public class Ticket : ITicket
    {
        #region ITicket member

        private OrderCmdEnum _orderCommand;

        private string _symbole;

        private DateTime _orderDate;
        
        private DateTime _closeDate;

        private int _volum;
        
        private double _orderPrice;

        private double _agreementPrice;

        private double _takePrice;

        private double _stopPrice;

        private double _closePrice;

        /// <summary>
        /// Starts at the enum's zero value, so RetPrice stays 0 until Status is explicitly set to
        /// Closed.
        /// </summary>
        private ETicketSts _status = default(ETicketSts);

        public Ticket()
            : base()
        {
        }

        public OrderCmdEnum OrderCommand
        {
            get { return _orderCommand; }
            set { _orderCommand = value; }
        }

        /// <summary>
        /// Тикер инструмента
        /// </summary>
        public string Symbole
        {
            get
            {
                return _symbole;
            }
            set
            {
                _symbole = value;
            }
        }

        /// <summary>
        /// Время ордера 
        /// </summary>
        public DateTime OrderDate
        {
            get
            {
                return _orderDate;
            }
            set
            {
                _orderDate = value;
            }
        }


        public DateTime CloseDate
        {
            get
            {
                return _closeDate;
            }
            set
            {
                _closeDate = value;
            }
        }

        /// <summary>
        /// Объем открытого тикета
        /// </summary>
        public int Volum
        {
            get
            {
                return _volum;
            }
            set
            {
                _volum = value;
            }
        }

        /// <summary>
        /// Цена по которой заявка была отправлена серверу
        /// </summary>
        public double OrderPrice
        {
            get
            {
                return _orderPrice;
            }
            set
            {
                _orderPrice = value;
            }
        }

        /// <summary>
        /// Цена по которой заявка была открыта, определяется сервером
        /// </summary>
        public double AgreementPrice
        {
            get
            {
                return _agreementPrice;
            }
            set
            {
                _agreementPrice = value;
            }
        }

        /// <summary>
        /// Neither this property nor StopRelativePrice is read by RetPrice. Both values are only
        /// stored here.
        /// </summary>
        public double TakeRelativePrice
        {
            get
            {
                return _takePrice;
            }
            set
            {
                _takePrice = value;
            }
        }

        public double StopRelativePrice
        {
            get
            {
                return _stopPrice;
            }
            set
            {
                _stopPrice = value;
            }
        }

        public double ClosePrice
        {
            get
            {
                return _closePrice;
            }
            set
            {
                _closePrice = value;
            }
        }

        /// <summary>
        /// Статус тикета
        /// </summary>
        public ETicketSts Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Прибыль/Убыток по тикету
        /// </summary>
        public double RetPrice
        {
            // Only closed tickets yield a result, and any other status returns 0. Because of this,
            // collection sums can include open tickets without changing their totals.
            get
            {
                if (_status != ETicketSts.Closed)
                    return 0;
                switch (_orderCommand)
                {
                    // Buy-side commands gain when the price rises. For example, agreement 100,
                    // close 105 and volume 10 give (105 - 100) * 10 = 50.
                    case OrderCmdEnum.Buy:
                    case OrderCmdEnum.BuyLimit:
                    case OrderCmdEnum.BuyStop:
                        return (_closePrice - _agreementPrice) * _volum;
                    // Sell-side commands gain when the price falls. The same numbers give (100 -
                    // 105) * 10 = -50.
                    case OrderCmdEnum.Sel:
                    case OrderCmdEnum.SellLimit:
                    case OrderCmdEnum.SellStop:
                        return (_agreementPrice - _closePrice) * _volum;
                    // Any other command value contributes 0, even when the ticket is closed.
                    default:
                        return 0;
                }
            }
        }

        #endregion
    }
}
