/*
 * Keeps named numeric parameters, each with a minimum, maximum, step, default and current Value,
 * and steps them through every combination like an odometer. SetNextParamSub advances the first
 * parameter that can still grow, resetting each one before it to its minimum. SetNextParam repeats
 * that step until the optional check delegate accepts the combination, and GetTestPatternCount
 * runs the whole walk from all-minimum. The walk changes the Value of the shared Parameter
 * objects, so the count saves and restores them.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PulginModelLib;

namespace PriceAnalysis
{
    /// <summary>
    /// パラメータのコレクションスト
    /// </summary>
    public class ParameterCollection : IParameterCollection
    {
        /// <summary>パラメータのコレクション</summary>
        private Dictionary<string, Parameter> _collection = new Dictionary<string, Parameter>();
        /// <summary>パラメータのコレクション</summary>
        public Dictionary<string, Parameter> Collection
        {
            get
            {
                return _collection;
            }
        }
        /// <summary>指定キーのパラメータ</summary>
        public Parameter this[string key]
        {
            get
            {
                // An unknown key yields null through GetValue instead of a KeyNotFoundException.
                return GetValue(key);
            }
        }

        //パラメータチェックに使用するデリゲート
        private CheckParameterDelegate _checkParamDelegate = null;
        /// <summary>
        /// パラメータチェックに使用するデリゲート
        /// </summary>
        public CheckParameterDelegate CheckParameter
        {
            set { _checkParamDelegate = value; }
        }

        /// <summary>最大テストケース数</summary>
        public int PatternCount
        {
            get
            {
                return GetTestPatternCount();                   
            }
        }

        /// <summary>
        /// ParameterCollectionの新しいインスタンスを初期化します。
        /// </summary>
        public ParameterCollection()
        {
        }
        /// <summary>
        /// パラメータを追加
        /// </summary>
        /// <param name="name">追加するパラメータのキー</param>
        /// <param name="min">追加するパラメータの最低値</param>
        /// <param name="max">追加するパラメータの最高値</param>
        /// <param name="plus">追加するパラメータの増分値</param>
        /// <param name="def">デフォルト値</param>
        public void Add(string name, double min, double max, double plus, double def)
        {
            // Dictionary.Add throws ArgumentException when the name is already registered; use
            // Change to replace one.
            _collection.Add(name, new Parameter(min, max, plus, def));
        }
        /// <summary>
        /// パラメータを追加
        /// </summary>
        /// <param name="name">追加するパラメータのキー</param>
        /// <param name="param">追加するパラメータ</param>
        public void Add(string name, Parameter param)
        {
            _collection.Add(name, param);
        }
        /// <summary>
        /// 登録されているパラメータを取得
        /// </summary>
        /// <param name="key">欲しいパラメータのキー</param>
        /// <returns>キーが登録済みならパラメータ、未登録ならnull</returns>
        public Parameter GetValue(string key)
        {
            if (_collection.ContainsKey(key))
            {
                return _collection[key];
            }
            return null;
        }
        /// <summary>
        /// 登録されているパラメータの内容を変更
        /// </summary>
        /// <param name="name">変更するパラメータのキー</param>
        /// <param name="min">変更対象パラメータの最低値</param>
        /// <param name="max">変更対象パラメータの最高値</param>
        /// <param name="plus">変更対象パラメータの増分値</param>
        /// <param name="def">変更対象パラメータのデフォルト値</param>
        /// <returns>キーが登録済みならtrue、未登録ならfalse</returns>
        public bool Change(string name, double min, double max, double plus, double def)
        {
            if (!_collection.ContainsKey(name))
                return false;
            // A new Parameter object replaces the old one, so any reference to the old object held
            // elsewhere keeps the old settings.
            _collection[name] = new Parameter(min, max, plus, def);
            return true;
        }
        /// <summary>
        /// テスト用に各パラメータの現在値をパラメータ最小値とする
        /// </summary>
        public void InitializeTestParam()
        {
            foreach (Parameter item in _collection.Values)
            {
                item.Value = item.Min;
            }
        }
        /// <summary>
        /// 各パラメータの現在値をデフォルト値に設定
        /// </summary>
        public void SetDefault()
        {
            foreach (Parameter item in _collection.Values)
            {
                item.Value = item.DefValue;
            }
        }
        /// <summary>
        /// テストケース数を調べる
        /// 現在設定されている各パラメータの内容から調べる
        /// </summary>
        /// <returns>テストケース数</returns>
        public int GetTestPatternCount()
        {
            // Example with no delegate: A (min 1, max 2, step 1) and B (min 0, max 1, step 1) give
            // (1,0), (2,0), (1,1), (2,1), then both wrap and the walk stops, so ret is 4. An empty
            // collection gives 1.
            int ret = 0;
            //パラメータのValueを保存しておく（戻すのが目的）
            Dictionary<string, double> dic = new Dictionary<string, double>();
            foreach (string key in _collection.Keys)
            {
                dic.Add(key, _collection[key].Value);
            }
            // Every parameter starts at its minimum, and the do-while counts that first
            // combination without passing it through the delegate.
            InitializeTestParam();
            do
            {
                ret++;
            } while (SetNextParam());
            //戻す
            foreach (string key in _collection.Keys)
            {
                // Restoring matters because the walk ends with every parameter wrapped back to its
                // minimum.
                _collection[key].Value = dic[key];
            }
            return ret;
        }
        /// <summary>
        /// 次のパラメータに移動する。
        /// </summary>
        /// <returns>次へ移動できたらtrue、できなかったらfalse</returns>
        public bool SetNextParam()
        {
            bool result = false;
            // A combination the delegate rejects is skipped by stepping again, so the loop ends on
            // the first accepted combination or when the odometer wraps.
            while (true)
            { 
                result = SetNextParamSub();
                //全パラメータで[現在値＋増分値＞最高値]の場合、次へ行けないのでfalseを返す
                if (!result)
                    return false;

                //デリゲート未登録の場合は、前回の値＜＝今回の値の場合にtrue（テストケース数が求められる）
                if (_checkParamDelegate == null)
                    return true;

                //テストケースとして正しいかの判定
                if (_checkParamDelegate(_collection))
                    return true;
            }
        }

        /// <summary>
        /// 次のパラメータに移動する。
        /// テストケースに合うかどうかの判定はしない。
        /// </summary>
        /// <returns>次へ移動できたらtrue、できなかったらfalse</returns>
        public bool SetNextParamSub()
        {
            //全パラメータで[現在値＋増分値＞最高値]の場合、次へ行けないのでfalseを返す
            bool result = false;
            // The dictionary's enumeration order decides which parameter moves fastest, acting as
            // the lowest digit.
            foreach (Parameter item in _collection.Values)
            {
                //現在値＋増分値＞最高値の場合、次のパラメータの処理へ
                if (!result)
                {
                    // A parameter that would pass its maximum wraps to its minimum and carries to
                    // the next one; once one parameter advances, the rest are left as they are.
                    if (item.Value + item.Plus > item.Max)
                    {
                        item.Value = item.Min;
                    }
                    else
                    {
                        item.Value = item.Value + item.Plus;
                        result = true;
                    }
                }
            }

            // False means every parameter wrapped, so all now sit at their minimums.
            return result;
        }

        /// <summary>
        /// 現在設定されている各パラメータをデフォルトに設定
        /// </summary>       
        public void SetDefaultParam()
        {
            foreach (Parameter item in _collection.Values)
            {
                item.Value = item.DefValue;
            }
        }


    }
}
