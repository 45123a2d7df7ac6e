/*
 * Serves price series for a symbol by looking back from the current moment through a
 * PriceItemCollection. GetDatas finds a day-based window, ending shift days before Now, that holds
 * exactly count price rows, and it extracts one field from each row. GetData takes the only value
 * of a one-row window, and Update refreshes the underlying collection. Now is virtual so that a
 * derived class can supply another reference date.
 */
using System;
using System.Collections.Generic;
using PulginModelLib;
using PriceAnalysis.Price;

namespace PriceAnalysis.ForwardTest
{
  public class ForwardTestPrice : IPrice
  {
    private PriceItemCollection _prices;

    /// <summary>
    /// 銘柄価格群
    /// </summary>
    public PriceItemCollection PriceItems
    {
      set
      {
        this._prices = value;
      }
    }

    /// <summary>
    /// 現在時刻（バックテストでは試験日）
    /// </summary>
    protected virtual DateTime Now
    {
      // Derived classes can override this to move the reference date; GetDatas reads it once per
      // call.
      get { return DateTime.Now; }
    }

    #region コンストラクタ
    public ForwardTestPrice(PriceItemCollection prices)
    {
      this._prices = prices;
    }
    #endregion

    #region IPriceの実装

    /// <summary>
    /// 価格を返す
    /// </summary>
    /// <param name="type">価格種別</param>
    /// <param name="shift">開始位置</param>
    /// <param name="count">取得数</param>
    /// <returns></returns>
    public List<double> GetDatas(string symbole,
      DataTypeEnum type, int shift, int count)
    {
      List<double> result = new List<double>();

      // The window ends shift calendar days back from now (not trading rows).
      DateTime fromDate = Now.AddDays(-shift);
      DateTime toDate = fromDate;

      List<PriceData> actualPrices = new List<PriceData>();
      // Widens the window back one calendar day at a time until exactly count rows come back. For
      // example, with count 2 on a Monday and only weekday rows, it returns once the window
      // reaches Friday. After 1000 tries the last fetch is returned whatever its size.
      for (int j = 0; j < 1000; j++)
      {
        actualPrices = this._prices[symbole].GetPriceDatas(fromDate, toDate, true);
        if (actualPrices.Count == count) break;
        fromDate = fromDate.AddDays(-1);
      }

      foreach (var itm in actualPrices)
      {
        // Rows keep the collection's order; Median is the midpoint of high and low, and a type not
        // listed here adds nothing.
        switch (type)
        {
          case DataTypeEnum.High:
            result.Add(itm.Hi);
            break;
          case DataTypeEnum.Low:
            result.Add(itm.Lo);
            break;
          case DataTypeEnum.Open:
            result.Add(itm.Op);
            break;
          case DataTypeEnum.Close:
            result.Add(itm.Cl);
            break;
          case DataTypeEnum.Ajust:
            result.Add(itm.Adj);
            break;
          case DataTypeEnum.Volume:
            result.Add(itm.Vol);
            break;
          case DataTypeEnum.Median:
            result.Add((itm.Hi + itm.Lo) / 2);
            break;
        }
      }

      return result;
    }

    public double GetData(string symbole, DataTypeEnum type, int shift)
    {
      // Asks for a one-row window and takes its single value.
      return this.GetDatas(symbole , type, shift, 1)[0];
    }

    public void Update()
    {
      this._prices.Update();
    }

    #endregion

  }
}
