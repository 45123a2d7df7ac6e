/*
 * Record of one back-test run: the model name, the parameter values used and the tickets produced,
 * set only by the constructor and exposed through getters.
 */
using System.Collections.Generic;

namespace PriceAnalysis.BackTest
{
    /// <summary>
    /// パラメータの組み合わせ一つ分のバックテスト結果
    /// </summary>
    public class BackTestResult
    {
        public string ModelName
        {
            get { return _modelName; }
        }

        public Dictionary<string, double> Parameters
        {
            get { return _parameters; }
        }

        public TicketCollection Tickets
        {
            get { return _tickets; }
        }

        private string _modelName;
        private Dictionary<string, double> _parameters;
        private TicketCollection _tickets;

        /// <summary>
        /// The dictionary and ticket collection are stored as given, not copied, so later changes
        /// by the caller show through.
        /// </summary>
        public BackTestResult(string modelName, Dictionary<string, double> parameters, TicketCollection tickets)
        {
            _modelName = modelName;
            _parameters = parameters;
            _tickets = tickets;
        }
    }
}
