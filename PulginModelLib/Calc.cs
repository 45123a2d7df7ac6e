using System;
using System.Collections.Generic;
using System.Linq;

namespace PulginModelLib
{
    public class Calc
    {
        /// <summary>
        /// Returns the Pearson correlation scaled to a percentage, from -100 to 100. Pairs are
        /// matched by index over values1.Count, so values2 needs at least as many items; its extra
        /// items are ignored. Identical series give 100.
        /// </summary>
        public static double Correl(List<double> values1, List<double> values2)
        {
            var ave1 = values1.Average();
            var ave2 = values2.Take(values1.Count).Average();

            var crs = 0.0;
            var sum1 = 0.0;
            var sum2 = 0.0;

            for (var i = 0; i < values1.Count; i++)
            {
                crs += (values1[i] - ave1) * (values2[i] - ave2);
                sum1 += (values1[i] - ave1) * (values1[i] - ave1);
                sum2 += (values2[i] - ave2) * (values2[i] - ave2);
            }
            // A constant series makes its sum zero, and the result becomes NaN or infinity.
            return (crs * 100) / Math.Sqrt(sum1) / Math.Sqrt(sum2);
        }
    }
}
