/*
 * Computes trading statistics over a list of tickets. Each property re-queries the list with LINQ
 * on every read, so nothing is cached and results follow any change to the list or to a ticket.
 * Most statistics build on Ticket.RetPrice, which is 0 for tickets that are not Closed. Several of
 * them also call TradeCount and WinCount. The DisplayName attributes give each statistic a label
 * for property-grid style display.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using PulginModelLib;
using System.Collections.ObjectModel;
using UserControl = System.Windows.Forms.UserControl;
using System.Windows.Forms.DataVisualization.Charting;

namespace PriceAnalysis
{
        public class TicketCollection
        {

            /// <summary>
            /// This list can be replaced through Collection. Assigning null makes every statistic
            /// throw, since the LINQ calls and the foreach need a list.
            /// </summary>
            private List<Ticket> _collection = new List<Ticket>();
            
            public TicketCollection()
            {
                Clear();
            }

            ~TicketCollection()
            {
            }

            #region Properties
            [DisplayName("Все тикеты")]
            public List<Ticket> Collection
            {
                get { return _collection; }
                set { _collection = value; }
            }

            [DisplayName("Количество закрытых трейдов")]
            public int TradeCount
            {
                get { return _collection.Where(x => x.Status == ETicketSts.Closed).Count(); }
            }

            [DisplayName("Количество выигранных трейдов")]
            public int WinCount
            {
                // No status filter is needed here: open tickets have RetPrice 0, so only closed
                // winners are counted.
                get { return _collection.Where(x => x.RetPrice > 0).Count(); }
            }

            [DisplayName("Средний профит")]
            public double WinAvarage
            {
                get 
                {
                    var winCount = WinCount;
                    var winSum = _collection.Where(x => x.RetPrice > 0).Select(x => x.RetPrice).Sum();
                    return winCount != 0 ? winSum / winCount : 0;
                }
            }

            [DisplayName("Средний проигрыш")]
            public double LostAvarage
            {
                get
                {
                    // Losing trades are the closed ones that did not win, including those at
                    // exactly 0. The sum below also takes in open tickets, but they add 0, so the
                    // average is at most 0.
                    var count = TradeCount - WinCount;
                    var sum = _collection.Where(x => x.RetPrice <= 0).Select(x => x.RetPrice).Sum();
                    // With closed returns 20, 40, -10 and -30, this gives -40 / 2 = -20.
                    // WinAvarage gives 60 / 2 = 30 for the same trades.
                    return count != 0 ? sum / count : 0;
                }
            }

            [DisplayName("Средняя прибыль/убыток на трейд")]
            public double TradeAvarage
            {
                get
                {
                    var tCount = TradeCount;
                    var returnAll = ReturnAll;
                    // With those four trades, the result is (20 + 40 - 10 - 30) / 4 = 5.
                    return tCount > 0 ? returnAll / tCount : 0;
                }
            }

            [DisplayName("Процент дохода от ставки")]
            public double IncomePercentage
            {
                get
                {
                    var lAvarage = LostAvarage;
                    var wAvarage = WinAvarage;
                    // Because LostAvarage is never positive, the ratio is at most 0 whenever
                    // losses exist, for example 30 / -20 = -1.5. When there are no losses it
                    // returns 1.
                    return lAvarage != 0 ? wAvarage / lAvarage : 1;
                }
            }

            [DisplayName("Самый удачный трейд")]
            public double WinMax
            {
                get
                {
                    // 0 when no ticket is closed.
                    return _collection.Where(x=>x.Status == ETicketSts.Closed).Select(x => x.RetPrice).DefaultIfEmpty().Max();
                }
            }

            [DisplayName("Самый неудачный трейд")]
            public double LostMax
            {
                get
                {
                    // 0 when no ticket is closed.
                    return _collection.Where(x => x.Status == ETicketSts.Closed).Select(x => x.RetPrice).DefaultIfEmpty().Min();
                }
            }
            [DisplayName("Самая большая просадка")]
            public double DrawDownMax
            {
                get
                {
                    // Keeps a running cumulative result over the tickets in list order. max is the
                    // highest peak so far, starting at 0, and dd is the deepest fall below it, so
                    // the result is at most 0 and depends on ticket order. For example, returns
                    // 10, -30, 5 and -20 give sums 10, -20, -15 and -35, and a drawdown of -35 -
                    // 10 = -45.
                    double summ = 0;
                    double max = 0;
                    double dd = 0;
                    foreach (Ticket item in _collection)
                    {
                        summ += item.RetPrice;
                        if (summ > max)
                        {
                            max = summ;
                        }
                        if (summ - max < dd)
                        {
                            dd = summ - max;
                        }

                    }
                    return dd;
                }
            }

            [DisplayName("Результат торговли")]
            public double ReturnAll
            {
                get
                {
                    return _collection.Where(x => x.Status == ETicketSts.Closed).Select(x=>x.RetPrice).Sum();
                }
            }

            [DisplayName("Результат торговли")]
            public double WinPercentage
            {
                get
                {
                    int tradeCount = TradeCount;
                    int winCount = WinCount;
                    if (tradeCount == 0)
                        return 0;
                    else
                        return ((double) winCount / tradeCount) ;
                }
            }

            #endregion

            /// <summary>
            /// Called only by the constructor.
            /// </summary>
            private void Clear()
            {
                _collection.Clear();
            }




        }
}
