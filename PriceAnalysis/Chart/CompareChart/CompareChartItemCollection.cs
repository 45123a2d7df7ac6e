/*
 * Holds a list of chart items of the derived price and correlation kinds, and finds or removes
 * them by their Name. Items are compared by name with ordinary string equality, and a lookup picks
 * the first match when several items share a name. GetChartItem returns null when nothing matches,
 * while Remove(string) expects a match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PriceAnalysis.Chart.CompareChart
{
    /// <summary>
    /// 比較チャートアイテムのコレクション
    /// </summary>
    public class CompareChartItemCollection
    {
        
        /// <summary>
        /// Both attributes list the concrete subclasses, so XmlSerializer can write and read each
        /// kind of item in the base-typed list.
        /// </summary>
        [XmlArrayItem(typeof(CompareChartItemPrice))]
        [XmlArrayItem(typeof(CompareChartItemCorrel))]
        /// <summary>
        /// 比較チャートアイテムのコレクション
        /// Xmlにそのまま、シリアライズするので、Listにしている。
        /// </summary>
        public List<CompareChartItemBase> Collection
        {
            get { return _collection; }
            // Assigning replaces the backing list outright, so every later Add, Remove or lookup
            // works on the assigned instance.
            set { _collection = value; }
        }
        
        /// <summary>
        /// ループ内で、Remove()してはいけない
        /// </summary>
        private List<CompareChartItemBase> _collection = new List<CompareChartItemBase>();

        /// <summary>
        /// IEnumerator を返す。（foreachが実行可能になる）
        /// </summary>
        /// <returns></returns>
        public IEnumerator<CompareChartItemBase> GetEnumerator()
        {
            // Removing an item during a foreach over this enumerator changes the List, which makes
            // the enumerator throw on its next step.
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// New chart items.
        /// </summary>
        public CompareChartItemCollection()
        {
        }

        /// <summary>
        /// アイテムを削除する。
        /// </summary>
        /// <param name="item"></param>
        public void Remove(CompareChartItemBase item)
        {
            _collection.Remove(item);
        }

        public void Remove(string name)
        {
            // First() throws InvalidOperationException when no item has this name; only the first
            // of several same-named items is removed.
            Remove((from x in _collection
                    where x.Name == name
                    select x).First());
        }

        /// <summary>
        /// アイテムを追加
        /// </summary>
        /// <param name="item">追加するアイテム</param>
        public void Add(CompareChartItemBase item)
        {
            _collection.Add(item);
        }

        /// <summary>
        /// コレクションをクリアする
        /// </summary>
        public void Clear()
        {
            _collection.Clear();
        }

        /// <summary>
        /// 名前のアイテムを返す。
        /// </summary>
        /// <param name="name">欲しいアイテムの名前</param>
        /// <returns>名前に該当するアイテム、なければnull</returns>
        public CompareChartItemBase GetChartItem(string name)
        {
            // The list is scanned twice, once to test for a match and once to fetch the first
            // match.
            if (_collection.Where(x => x.Name == name).Any() == false)
            {
                return null;
            }
            return _collection.Where(x => x.Name == name).First();
        }

        /// <summary>
        /// 名前リストに指定したアイテムのリストを返す
        /// </summary>
        /// <param name="names">欲しい名前リスト</param>
        /// <returns>見つかったアイテムのリスト</returns>
        public List<CompareChartItemBase> GetChartItems(List<string> names)
        {
            // The result follows the order of names, skips names with no item, and holds the same
            // item twice if a name is repeated.
            List<CompareChartItemBase> lc = new List<CompareChartItemBase>();
            foreach (string name in names)
            {
                //名前に該当するものがあれば返す。
                if (_collection.Where(x => x.Name == name).Any() == true)
                {
                    lc.Add(_collection.Where(x => x.Name == name).First());
                }

            }
            return lc;
        }
        
    }


}
