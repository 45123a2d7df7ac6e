/*
 * Runs a back test of one plug-in model on a background thread and reports progress and outcome to
 * listeners. The constructor uses MEF to load the IModel exports found in assemblies in the
 * working directory. It wraps each one in a BackTestHost that shares a single BackTestPrice, and
 * subscribes to each host's change event. StartTest records the chosen model name and date range,
 * then starts the worker. DoWork runs only the matching host, host change events are turned into
 * worker progress reports, and both progress and completion raise ChangedInfo. ExecStatus moves
 * from Init to Exec to Completed, and Error holds the exception from the last run, if any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PulginModelLib;
using PriceAnalysis.Price;

namespace PriceAnalysis.BackTest
{
  public class BackTestControler
  {
    #region 内部クラス
    /// <summary>
    /// 実行ステータス
    /// </summary>
    public enum ExecStatusEnum
    {
      /// <summary>
      /// 初期状態
      /// </summary>
      Init,
      /// <summary>
      /// 処理中
      /// </summary>
      Exec,
      /// <summary>
      /// 処理完了
      /// </summary>
      Completed
    }
    #endregion

    #region プロパティ
    /// <summary>
    /// モデルリスト
    /// </summary>
    [ImportMany]   // 複数のIModelに対してマッチするので、ImportManyを付ける必要がある
    private IEnumerable<IModel> _models { get; set; }

    /// <summary>
    /// テスト数
    /// </summary>
    public int PatternCount
    {
      // Sums the pattern counts of all hosts, not only the selected one.
      get
      {
        int count = 0;
        // パラメータの取り出し 
        foreach (var itm in _hosts)
        {
          count += itm.PrameterCollection.PatternCount;
        }
        return count;
      }
    }

    /// <summary>
    /// 完了したテスト数
    /// </summary>
    public int CompletedCount
    {
      get
      {
        // Like PatternCount, this totals over all hosts, so while one model runs the others add
        // whatever CompletedItemCount they already hold.
        int count = 0;
        foreach (var itm in _hosts)
        {
          count += itm.CompletedItemCount;
        }
        return count;
      }
    }

    /// <summary>
    /// 実行ステータス
    /// </summary>
    public ExecStatusEnum ExecStatus
    {
      get { return _execStatus; }
    }

    /// <summary>
    /// 最後のテストで発生した例外（正常に終了した時はnull）
    /// </summary>
    public Exception Error
    {
      get { return _error; }
    }

    /// <summary>
    /// モデル名一覧を返す
    /// </summary>
    public List<String> ModelNames
    {
      get
      {
        // A new list is built on each call, in the order the hosts were created, so changing it
        // does not affect the hosts.
        List<String> result = new List<string>();
        foreach (var itm in _hosts)
        {
          result.Add(itm.Name);
        }
        return result;
      }
    }

    /// <summary>
    /// 選択したモデルを返す
    /// </summary>
    private BackTestHost SelectedHost
    {
      get
      {
        // When several hosts share the name, the first in discovery order wins; with no match the
        // property yields null.
        if (_hosts.Where(x => x.Name == this._selectedModelName).Any())
        {
          return _hosts.Where(x => x.Name == this._selectedModelName).First();
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// バインディング結果一覧を返す
    /// </summary>
    public List<BackTestResult> ResultStock
    {
      get
      {
        // Reads the results of the host named by the last StartTest call.
        return this.SelectedHost.ResultStock;
      }
    }
    #endregion

    #region フィールド
    private List<BackTestHost> _hosts = new List<BackTestHost>();
    private BackTestPrice _backTestPrice = new BackTestPrice();
    private BackgroundWorker _backgroundWorker = null;
    /// <summary>
    /// Written in DoWork on the worker thread and in the completion handler, and read through
    /// ExecStatus.
    /// </summary>
    private ExecStatusEnum _execStatus = ExecStatusEnum.Init;
    private Exception _error = null;
    /// <summary>
    /// Start and end of the test range, truncated to midnight by StartTest before the worker reads
    /// them.
    /// </summary>
    private DateTime _fromDate = new DateTime();
    private DateTime _toDate = new DateTime();
    private string _selectedModelName = string.Empty;
    #endregion

    #region イベント
    public event EventHandler ChangedInfo;

    #endregion

    // コンストラクタ
    public BackTestControler(PriceItemCollection priceItems)
    {

      // Scans the assemblies in the current working directory for exported parts.
      var catalog = new DirectoryCatalog(".");
      var container = new CompositionContainer(catalog);
      // DIを行うパーツを作る 
      var batch = new CompositionBatch();
      // Adding this object as a part lets Compose satisfy its ImportMany property, so _models is
      // empty until this runs and the host loop must come after it.
      batch.AddPart(this);
      container.Compose(batch);

      // One BackTestPrice instance is handed to every host, so all hosts read the same price
      // items.
      _backTestPrice.PriceItems = priceItems;
      // 検出されたモデルごとにホストを作成
      foreach (IModel itm in _models)
      {
        Console.WriteLine("model name = " + itm.Name);
        var host = new BackTestHost(itm, _backTestPrice);
        _hosts.Add(host);
      }

      _backgroundWorker = new BackgroundWorker();
      // ReportProgress throws unless this is true, and backTestHost_ChangedInfo depends on it.
      _backgroundWorker.WorkerReportsProgress = true;
      _backgroundWorker.WorkerSupportsCancellation = true;
      _backgroundWorker.ProgressChanged
        += backgroundWorker_ProgressChanged;
      _backgroundWorker.DoWork
        += backgroundWorker_DoWork;
      _backgroundWorker.RunWorkerCompleted
        += backgroundWorker_RunWorkerCompleted;

      foreach (BackTestHost host in _hosts)
      {
        host.ChangedInfo += new EventHandler(backTestHost_ChangedInfo);
      }

    }

    #region 変更通知

    /// <summary>
    /// コントロール変更時の通知
    /// </summary>
    /// <param name="e"></param>
    private void OnChangeInfo(EventArgs e)
    {
      if (this.ChangedInfo != null)
      {
        this.ChangedInfo(this, e);
      }
    }

    #endregion

    #region パブリックメソッド
    /// <summary>
    /// テストの実行を開始する
    /// </summary>
    public void StartTest(string modelName, DateTime fromDate, DateTime toDate)
    {
      _selectedModelName = modelName;
      // Dropping the time part means a start at 15:30 on some day becomes 00:00 of that day.
      _fromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
      _toDate = new DateTime(toDate.Year, toDate.Month, toDate.Day);

      // The status is reset here and becomes Exec only once DoWork runs; RunWorkerAsync throws
      // InvalidOperationException if a previous test is still busy.
      _execStatus = ExecStatusEnum.Init;
      _backgroundWorker.RunWorkerAsync();
    }
    #endregion

    #region プライベートメソッド

    #region バックグラウンド処理(本処理)
    private void backgroundWorker_DoWork(
      object sender, DoWorkEventArgs e)
    {
      // テスト開始
      this._execStatus = ExecStatusEnum.Exec;


      // With no host of that name nothing runs, and the worker completes with no error, so
      // ExecStatus still ends as Completed.
      if (_hosts.Where(x => x.Name == _selectedModelName).Any())
      {
        var host = _hosts.Where(x => x.Name == _selectedModelName).First();

        // Runs synchronously on the worker thread; an exception here ends DoWork and arrives as
        // e.Error in the completion handler.
        host.ExecTest(_fromDate, _toDate);

      }

      
    }
    #endregion

    #region バックグラウンドでの処理進捗状況変更
    private void backgroundWorker_ProgressChanged(
      object sender, ProgressChangedEventArgs e)
    {
      // ProgressChanged is raised through the synchronization context captured by RunWorkerAsync,
      // so in a UI application listeners run on the UI thread; listeners receive null EventArgs.
      OnChangeInfo(null);
    }
    #endregion

    #region バックグラウンド処理の終了時
    /// <summary>
    /// Runs after DoWork ends; e.Error is null on success, so each run overwrites the previous
    /// error before the status becomes Completed.
    /// </summary>
    private void backgroundWorker_RunWorkerCompleted(
      object sender, RunWorkerCompletedEventArgs e)
    {
      // テスト終了
      this._error = e.Error;
      this._execStatus = ExecStatusEnum.Completed;

      OnChangeInfo(null);
    }
    #endregion

    #region BackTestHost変更情報の受信
    private void backTestHost_ChangedInfo(object sender, EventArgs e)
    {
      // Forwards each host event through the worker's progress mechanism, so ChangedInfo reaches
      // listeners through ProgressChanged rather than on the thread that raised the host event;
      // the 0 percentage carries no meaning.
      _backgroundWorker.ReportProgress(0);
    }
    #endregion


    #endregion

  }
}
