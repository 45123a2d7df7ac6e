/*
 * Holds a replaceable list of price items, finds one by name and updates every item in list order.
 */
using System.Collections.Generic;
using System.Linq;

namespace PriceAnalysis.Price
{
    /// <summary>
    /// 銘柄のコレクション（XMLファイルに保存する）
    /// </summary>
    public class PriceItemCollection
    {
        /// <summary>銘柄のコレクション</summary>
        public List<PriceItem> Collection
        {
            get { return _collection; }
            // A null list here makes both the indexer and Update throw.
            set { _collection = value; }
        }

        private List<PriceItem> _collection = new List<PriceItem>();

        /// <summary>
        /// 名前の銘柄を返す。なければnull
        /// </summary>
        public PriceItem this[string name]
        {
            // With duplicate names only the first match is found; null when none matches.
            get { return _collection.FirstOrDefault(x => x.Name == name); }
        }

        /// <summary>
        /// 全銘柄の価格を更新する
        /// </summary>
        public void Update()
        {
            foreach (var item in _collection)
            {
                item.Update();
            }
        }
    }
}
