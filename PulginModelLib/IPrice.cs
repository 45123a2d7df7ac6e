/*
 * Price lookup by symbol, DataTypeEnum and shift, returning either one value or a list bounded by
 * count.
 */
using System.Collections.Generic;

namespace PulginModelLib
{
    public interface IPrice
    {
        List<double> GetDatas(string symbole, DataTypeEnum type, int shift, int count);

        double GetData(string symbole, DataTypeEnum type, int shift);
    }
}
