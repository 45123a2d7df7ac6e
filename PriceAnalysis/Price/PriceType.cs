namespace PriceAnalysis.Price
{
    /// <summary>
    /// 価格の種類
    /// </summary>
    public enum PriceType
    {
        /// <summary>日本の株価</summary>
        JpnShare,
        /// <summary>アメリカの株価</summary>
        UsShare,
        /// <summary>米ドル金利スワップ</summary>
        UsdRateSwap,
        /// <summary>為替</summary>
        Exchange
    }
}
