/*
 * Downloads daily prices for one stock code from a web site and parses them into PriceData rows.
 * GetPriceDatas splits a date range into month-sized requests to GetDatasSub. GetDatasSub fetches
 * a page, converts its HTML to XML with SgmlReader, and reads date, open, high, low, close, and
 * optionally volume and adjusted close, from table rows. GetDataReal returns nothing here, and
 * IsActive probes the site with a short recent fetch. The virtual SetBaseInfo, GetDatasSub,
 * GetDataReal and TestActive let derived classes change where and how data is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Linq;
using System.Xml;
using PriceAnalysis.Price;

namespace PriceAnalysis.WebService
{
	public class YahooCoJp : WebServiceBase
	{
		#region プロパティ
		public override string SiteName
		{
			get { return "YahooCoJp"; }
		}
		public string Code
		{
			get { return this._code; }
			set { this._code = value; }
		}
		public override bool IsActive
		{
			get
			{
				// Only a true result is cached; while the source is inactive, each read runs
				// TestActive again and so goes to the network.
				if (!_isActive)
				{
					_isActive = this.TestActive();
				}
				return _isActive;
			}
		}

		public bool IsVolumeField
		{
			get { return _isVolumeField; }
			set { _isVolumeField = value; }
		}
		public bool IsAdjustField
		{
			get { return _isAdjustField; }
			set { _isAdjustField = value; }
		}
		#endregion

		// yahoo site
		protected String _baseHref = "";
		protected String _baseHrefReal = "";
		protected Boolean _isActive = false;
		private Boolean _isVolumeField = false;
		private Boolean _isAdjustField = false;

		#region コンストラクタ

		public YahooCoJp(string code,
			Boolean isVolumeField, Boolean isAdjustField)
		{
			// SetBaseInfo runs first, so a derived override sets the base addresses before any
			// derived constructor body runs and before the code and flags are stored.
			SetBaseInfo();
			this._code = code;
			this._isVolumeField = isVolumeField;
			this._isAdjustField = isAdjustField;
		}

		public YahooCoJp()
		{
			SetBaseInfo();
		}

		protected virtual void SetBaseInfo()
		{
			_baseHref = "http://table.yahoo.co.jp/t";
			_baseHrefReal = "http://stocks.finance.yahoo.co.jp/stocks/detail/";
		}

		#endregion

		#region パブリックメソッド
		public override List<PriceData> GetPriceDatas(
			DateTime fromDate, DateTime toDate)
		{
			List<PriceData> result = new List<PriceData>();
			if (toDate < fromDate)
			{
				return result;
			}
			// Splits the range into one request per calendar month. A range from the 15th of month
			// 1 to the 10th of month 3 gives three calls: days 15 to the month's end, all of month
			// 2, and days 1 to 10 of month 3. DaysInMonth accounts for leap years, and rows are
			// appended month by month in ascending order.
			for (var year = fromDate.Year; year <= toDate.Year; year++)
			{
				var fromMonth = (year == fromDate.Year) ? fromDate.Month : 1;
				var toMonth = (year == toDate.Year) ? toDate.Month : 12;
				for (var month = fromMonth; month <= toMonth; month++)
				{
					var fromDay = 1;
					if (year == fromDate.Year && month == fromDate.Month)
					{
						fromDay = fromDate.Day;
					}

					var toDay = DateTime.DaysInMonth(year, month);
					if (year == toDate.Year && month == toDate.Month)
					{
						toDay = toDate.Day;
					}
					var tmpDatas = this.GetDatasSub(
						new DateTime(year, month, fromDay),
						new DateTime(year, month, toDay));
					if (tmpDatas != null)
					{
						result.AddRange(tmpDatas);
					}
				}
			}

			// A current quote is appended only when GetDataReal returns one, which this class
			// never does.
			var data = GetDataReal();
			if (data != null)
			{
				result.Add(data);
			}

			return result;
		}

		protected virtual List<PriceData> GetDatasSub(
			DateTime fromDate, DateTime toDate)
		{
			List<PriceData> result = new List<PriceData>();

			// The query carries the code and both dates, with years written as four digits and
			// months and days without padding.
			string href = _baseHref + "?"
				+ "&s=" + _code
				+ "&y=0"
				+ "&z=" + _code
				+ "&x=sb"
				+ "&c=" + fromDate.Year.ToString("0000")
				+ "&a=" + fromDate.Month.ToString()
				+ "&b=" + fromDate.Day.ToString()
				+ "&f=" + toDate.Year.ToString("0000")
				+ "&d=" + toDate.Month.ToString()
				+ "&e=" + toDate.Day.ToString()
				+ "&g=d";

			// ウエブサイトから取得
			System.Xml.Linq.XDocument xdoc;
			// The page is decoded as EUC-JP, and SgmlReader turns loose HTML into XML with
			// lower-case names so that the Descendants lookups below match.
			using (var client = new WebClient())
			using (var stream = client.OpenRead(href))
			using (var sr = new System.IO.StreamReader(stream, Encoding.GetEncoding("euc-jp")))
			using (Sgml.SgmlReader sgmlReader = new Sgml.SgmlReader())
			{
				sgmlReader.DocType = "HTML";
				sgmlReader.CaseFolding = Sgml.CaseFolding.ToLower;
				sgmlReader.InputStream = sr;
				xdoc = System.Xml.Linq.XDocument.Load(sgmlReader);
			}

			// htmlからデータ部分を取得
			var trDatas = from aa in
					xdoc.Descendants("table").SelectMany(a => a.Descendants("tr"), (a, b) => new { a, b })
							  where (from atr in aa.b.Attributes("bgcolor") where atr.Value == "#ffffff" select atr).FirstOrDefault() != null
							  orderby (from bb in aa.b.Descendants("td") select bb.Value).First()
							  select aa.b;

			// PriceDataに格納
			foreach (var trData in trDatas)
			{
				// Data rows are tr elements whose bgcolor is #ffffff, ordered by the text of their
				// first cell, which sorts as a string. Each field starts at zero, and flg is
				// combined with &=, which does not short-circuit, so every parse runs and any
				// single failure drops the row.
				var flg = true;
				PriceData tmp = new PriceData();
				tmp.IsFinal = true;
				tmp.Op = 0.0f;
				tmp.Cl = 0.0f;
				tmp.Hi = 0.0f;
				tmp.Lo = 0.0f;
				tmp.Vol = 0.0f;
				tmp.Adj = 0.0f;

				flg &= DateTime.TryParse(
					trData.Descendants("td").ElementAt(0).Value,
					out tmp.Tm);
				flg &= Double.TryParse(
					trData.Descendants("td").ElementAt(1).Value,
					out tmp.Op);
				flg &= Double.TryParse(
					trData.Descendants("td").ElementAt(2).Value,
					out tmp.Hi);
				flg &= Double.TryParse(
					trData.Descendants("td").ElementAt(3).Value,
					out tmp.Lo);
				flg &= Double.TryParse(
					trData.Descendants("td").ElementAt(4).Value,
					out tmp.Cl);

				// Cells 5 and 6 are read only when the flags say the page has volume and adjusted
				// columns; otherwise those fields stay zero.
				if (_isVolumeField)
				{
					flg &= Double.TryParse(
						trData.Descendants("td").ElementAt(5).Value,
						out tmp.Vol);
				}
				if (_isAdjustField)
				{
					flg &= Double.TryParse(
						trData.Descendants("td").ElementAt(6).Value,
						out tmp.Adj);
				}

				if (flg)
				{
					result.Add(tmp);
				}
			}
			return result;
		}

		public override PriceData GetDataReal()
		{
			return null;
		}

		#endregion

		#region プライベートメソッド
		/// <summary>
		/// Fetches the last ten days and asks for a current quote, discarding both results. Any
		/// exception, such as a network failure, marks the source inactive, while an empty result
		/// still counts as active.
		/// </summary>
		protected virtual Boolean TestActive()
		{
			Boolean result = true;

			try
			{
				var toDate = DateTime.Now;
				var fromDate = toDate.AddDays(-10);
				this.GetDatasSub(fromDate, toDate);

				this.GetDataReal();
			}
			catch
			{
				result = false;
			}

			return result;
		}
		#endregion
	}
}
