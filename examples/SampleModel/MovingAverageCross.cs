/*
 * A sample trading model exported through MEF as an IModel. Initialize stores the host and
 * registers the Short and Long span parameters, so it must run before Update, which reads them
 * back. Each Update takes longSpan + 1 closes of one symbol and compares the short and long
 * averages on the last row and on the row before. It buys when the short average rises above the
 * long one, and closes every open position when it falls below.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PulginModelLib;

namespace SampleModel
{
    /// <summary>
    /// 移動平均の交差で売買する例：短期線が長期線を上抜けたら買い、下抜けたら手仕舞う
    /// </summary>
    [Export(typeof(IModel))]
    public class MovingAverageCross : IModel
    {
        /// <summary>売買する銘柄（PriceItems.xmlの銘柄名）</summary>
        private const string Symbol = "Stock7203";

        private IHost _host;

        public string Name
        {
            get { return "MovingAverageCross"; }
        }

        public void Initialize(IHost host)
        {
            _host = host;
            // 最小、最大、増分、デフォルト
            host.PrameterCollection.Add("Short", new Parameter(3, 9, 3, 5));
            host.PrameterCollection.Add("Long", new Parameter(6, 15, 3, 12));
            // Pairs where Short is not below Long, such as 9 and 6 or 6 and 6, fail this check.
            host.PrameterCollection.CheckParameter = p => p["Short"].Value < p["Long"].Value;
        }

        public void StartTest()
        {
        }

        public void EndTest()
        {
        }

        public void Update()
        {
            var shortSpan = (int)_host.PrameterCollection.GetValue("Short").Value;
            var longSpan = (int)_host.PrameterCollection.GetValue("Long").Value;
            // 前日と今日の平均を比べるので一行多く読む
            var closes = _host.Price.GetDatas(Symbol, DataTypeEnum.Close, 0, longSpan + 1);
            if (closes.Count < longSpan + 1)
            {
                return;
            }
            var diffToday = Average(closes, shortSpan, 0) - Average(closes, longSpan, 0);
            var diffYesterday = Average(closes, shortSpan, 1) - Average(closes, longSpan, 1);
            var positions = _host.GetTickets(ETicketSts.Position);

            // A cross up needs yesterday at or below zero and today strictly above it. The two
            // ticket checks block a second buy while a position or a pending order exists.
            if (diffYesterday <= 0 && diffToday > 0 && !positions.Any() && !_host.GetTickets(ETicketSts.OrderRequest).Any())
            {
                var close = closes.Last();
                // With a last close of 2000, the last two arguments are -100 and 200.
                _host.SendOrder(Symbol, OrderCmdEnum.Buy, 100, close, -close * 0.05, close * 0.1);
            }
            else if (diffYesterday >= 0 && diffToday < 0)
            {
                foreach (var ticket in positions)
                {
                    _host.CloseOrder(ticket);
                }
            }
        }

        /// <summary>
        /// 末尾からshift行前までのspan行の平均
        /// </summary>
        private static double Average(List<double> values, int span, int shift)
        {
            // With 13 closes and span 5, shift 0 skips 8 and averages the last five, while shift 1
            // skips 7 and averages the five before the last.
            return values.Skip(values.Count - span - shift).Take(span).Average();
        }
    }
}
