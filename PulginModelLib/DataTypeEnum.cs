/*
 * Lists the series kinds that IPrice calls select, from Close to Volume.
 */
namespace PulginModelLib
{
    public enum DataTypeEnum
    {
        Close,
        Open,
        Low,
        High,
        Median,
        Ajust,
        Volume
    }
}
