using System;
using System.IO;
using PriceAnalysis.Price;

namespace PriceAnalysis.Tests
{
    /// <summary>
    /// Prices.mdb in the test folder, emptied and filled by a test.
    /// </summary>
    public static class TestPrices
    {
        public static PriceDatabase NewDatabase()
        {
            File.Delete(PriceItem.DatabasePath);
            var db = new PriceDatabase(PriceItem.DatabasePath);
            db.Connect();
            return db;
        }

        public static PriceData Row(DateTime tm, double op, double hi, double lo, double cl, bool isFinal)
        {
            return new PriceData() { Tm = tm, Op = op, Hi = hi, Lo = lo, Cl = cl, Vol = 1000, Adj = cl, IsFinal = isFinal };
        }

        /// <summary>
        /// A table of final rows, one a calendar day from the first date.
        /// </summary>
        public static void Store(string table, DateTime first, params double[] closes)
        {
            var db = new PriceDatabase(PriceItem.DatabasePath);
            db.Connect();
            db.CreateTable(table);
            for (int i = 0; i < closes.Length; i++)
            {
                db.AddData(table, Row(first.AddDays(i), closes[i], closes[i] + 1, closes[i] - 1, closes[i], true));
            }
            db.Dispose();
        }
    }
}
