/*
 * Checks that Calc.Correl gives the Pearson coefficient as a percentage. Parallel runs are turned
 * off for the whole test assembly, so tests that empty the shared price file or set the global web
 * proxy never overlap.
 */
using System.Collections.Generic;
using PulginModelLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriceAnalysis.Tests
{
    public class CalcTests
    {
        [Fact]
        public void CorrelGivesPearsonInPercent()
        {
            Assert.Equal(100, Calc.Correl(new List<double> { 1, 2, 3 }, new List<double> { 2, 4, 6 }), 6);
            Assert.Equal(-100, Calc.Correl(new List<double> { 1, 2, 3 }, new List<double> { 3, 2, 1 }), 6);
            // x = 1,2,3,4 / y = 1,3,2,4 → r = 0.8
            Assert.Equal(80, Calc.Correl(new List<double> { 1, 2, 3, 4 }, new List<double> { 1, 3, 2, 4 }), 6);
            // values2 の余りは対にならないので平均にも入らない
            Assert.Equal(100, Calc.Correl(new List<double> { 1, 2, 3 }, new List<double> { 2, 4, 6, 100 }), 6);
        }
    }
}
