/*
 * Defines the contract for a web price source: range queries, a current quote, an availability
 * flag and a site name, plus a stock code field for derived classes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriceAnalysis.WebService
{
    public abstract class WebServiceBase
    {
        protected string _code;

        #region プロパティ
        /// <summary>
        /// Keeps the computed availability flag out of XML serialization of derived objects.
        /// </summary>
        [XmlIgnore]
        public abstract bool IsActive { get; }
        #endregion

        #region パブリックメソッド

        public abstract List<PriceAnalysis.Price.PriceData> GetPriceDatas(
            DateTime fromDate, DateTime toDate);

        public abstract PriceAnalysis.Price.PriceData GetDataReal();

        public virtual string SiteName
        {
            get { return ""; }
        }
        #endregion
    }
}
