/*
 * Checks the price database's table creation, its rules for inserting and updating rows,
 * date-ordered reads with and without the final-only filter, the last final date, and transaction
 * rollback and commit. Each test opens a fresh, empty file through TestPrices and disposes the
 * connection in finally.
 */
using System;
using System.Linq;
using PriceAnalysis.Price;
using Xunit;

namespace PriceAnalysis.Tests
{
    public class PriceDatabaseTests
    {
        private static readonly DateTime Day1 = new DateTime(2024, 1, 5);

        [Fact]
        public void RowsAreAddedUpdatedKeptAndReadInDateOrder()
        {
            var db = TestPrices.NewDatabase();
            try
            {
                Assert.False(db.IsContainTable("T7203"));
                db.CreateTable("T7203");
                Assert.True(db.IsContainTable("T7203"));

                // Days 2 and 3 go in first as non-final rows, and GetLastDate stays null until a
                // final row exists.
                db.AddData("T7203", TestPrices.Row(Day1.AddDays(2), 12, 13, 11, 12, false));
                db.AddData("T7203", TestPrices.Row(Day1.AddDays(3), 40, 41, 39, 40, false));
                Assert.Null(db.GetLastDate("T7203"));
                db.AddData("T7203", TestPrices.Row(Day1, 10, 11, 9, 10, true));
                db.AddData("T7203", TestPrices.Row(Day1.AddDays(1), 20, 21, 19, 20, true));
                Assert.Equal(Day1.AddDays(1), db.GetLastDate("T7203"));

                // a non-final row is updated in place; a final row is kept
                db.AddData("T7203", TestPrices.Row(Day1.AddDays(2), 30, 31, 29, 30, false), true);
                // Day 0 is final, so this 99 is ignored. In the next call, with false, the 99 for
                // day 1 also leaves it at 20.
                db.AddData("T7203", TestPrices.Row(Day1, 99, 99, 99, 99, true));
                db.AddData("T7203", TestPrices.Row(Day1.AddDays(1), 99, 99, 99, 99, false), false);

                // The rows come back in date order although they went in out of order. Day 2 holds
                // 30 and 31 from the update, and each row keeps its own Id.
                var all = db.GetPriceDatas("T7203", Day1, Day1.AddDays(3), false);
                Assert.Equal(new[] { Day1, Day1.AddDays(1), Day1.AddDays(2), Day1.AddDays(3) }, all.Select(x => x.Tm));
                Assert.Equal(new[] { 10.0, 20.0, 30.0, 40.0 }, all.Select(x => x.Cl));
                Assert.Equal(new[] { 11.0, 21.0, 31.0, 41.0 }, all.Select(x => x.Hi));
                Assert.Equal(4, all.Select(x => x.Id).Distinct().Count());
                // After the update the day-2 row counts as final. The last final date moves to day
                // 2, and the final-only read below returns 20 and 30 but not day 3's 40.
                Assert.Equal(Day1.AddDays(2), db.GetLastDate("T7203"));

                var finals = db.GetPriceDatas("T7203", Day1.AddDays(1), Day1.AddDays(3), true);
                Assert.Equal(new[] { 20.0, 30.0 }, finals.Select(x => x.Cl));
            }
            finally
            {
                db.Dispose();
            }
        }

        [Fact]
        public void RolledBackRowsAreGone()
        {
            var db = TestPrices.NewDatabase();
            try
            {
                db.CreateTable("T1");
                db.BeginTransaction();
                db.AddData("T1", TestPrices.Row(Day1, 1, 1, 1, 1, true));
                db.RollbackTransaction();
                // The two-argument read finds nothing once the insert is rolled back.
                Assert.Empty(db.GetPriceDatas("T1", Day1, Day1));

                db.BeginTransaction();
                db.AddData("T1", TestPrices.Row(Day1, 1, 1, 1, 1, true));
                db.CommitTransaction();
                Assert.Single(db.GetPriceDatas("T1", Day1, Day1));
            }
            finally
            {
                db.Dispose();
            }
        }
    }
}
