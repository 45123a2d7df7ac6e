/*
 * Runs a forward test as a loop on a BackgroundWorker that, about once a second, updates the
 * shared price object, then each item's host, then raises ChangedInfo. StartTest launches the loop
 * and StopTest asks it to stop, which it notices at the top of its next pass. When the loop ends,
 * whether by cancellation or by an exception, the completion handler stores the error, sets
 * Completed and notifies listeners once more.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using PriceAnalysis.Price;

namespace PriceAnalysis.ForwardTest
{
    /// <summary>
    /// フォワードテストの計算フロー制御を行うクラスです
    /// </summary>
    public class ForwardTestControler
    {
        /// <summary>
        /// 処理状況
        /// </summary>
        public enum ExecStatusEnum { Init, Exec, Completed };
        /// <summary>
        /// Each run moves this from Init (set by StartTest) to Exec (set inside DoWork on the
        /// worker thread) to Completed (set by the completion handler).
        /// </summary>
        private ExecStatusEnum _execStatus = ExecStatusEnum.Init;
        /// <summary>
        /// 処理状況
        /// </summary>
        public ExecStatusEnum ExecStatus
        {
            get { return _execStatus; }
        }

        /// <summary>
        /// The loop enumerates this list on every pass, so changing it while a pass is running
        /// makes foreach throw, which ends the run with that exception in Error.
        /// </summary>
        private List<ForwardTestItem> _fowardTestItems = new List<ForwardTestItem>();
        /// <summary>
        /// フォワードテストを行う項目
        /// </summary>
        public List<ForwardTestItem> FowardTestItems
        {
            get { return _fowardTestItems; }
        }
        private Exception _error = null;
        /// <summary>
        /// 処理を止めた例外（停止で終了した時はnull）
        /// </summary>
        public Exception Error
        {
            get { return _error; }
        }
        private BackgroundWorker _backgroundWorker = null;

        private ForwardTestPrice _price;
        public ForwardTestPrice Price
        {
            get { return _price; }
        }

        public ForwardTestControler(PriceItemCollection priceItems)
        {
            _price = new ForwardTestPrice(priceItems);
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

        }

        public event EventHandler ChangedInfo;

        private void OnChangeInfo(EventArgs e)
        {
            if (ChangedInfo != null)
            {
                ChangedInfo(this, e);
            }
        }
        /// <summary>
        /// フォワードテストを
        /// </summary>
        public void StartTest()
        {
            _execStatus = ExecStatusEnum.Init;
            // RunWorkerAsync throws InvalidOperationException while a previous run is still busy,
            // so a new start needs the Completed status first.
            _backgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// 開始したフォワードテストを終了
        /// </summary>
        public void StopTest()
        {
            // Only sets CancellationPending, so the stop can lag by up to the one-second sleep
            // plus one round of updates.
            _backgroundWorker.CancelAsync();
        }
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            _execStatus = ExecStatusEnum.Exec;

            while (true)
            {
                // Setting e.Cancel marks the run as cancelled for the completion handler.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                _price.Update();
                foreach (var item in _fowardTestItems)
                {
                    item.Host.Update();
                }
                // ProgressChanged is raised on the synchronization context captured by
                // RunWorkerAsync, so ChangedInfo listeners run there rather than on this worker
                // thread; an exception from any Update escapes the loop and arrives as e.Error.
                _backgroundWorker.ReportProgress(0);
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1000);
            }
        }
        private void backgroundWorker_ProgressChanged(object sender,ProgressChangedEventArgs e)
        {
            OnChangeInfo(null);
        }

        /// <summary>
        /// Runs after a cancel or an exception in DoWork; listeners are told once more so they can
        /// see the Completed status and the Error.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is null when the loop ended by cancellation.
            _error = e.Error;
            _execStatus = ExecStatusEnum.Completed;
            OnChangeInfo(null);
        }

    }
    public class ForwardTestItem
    {
        public ForwardTestHost Host { get { return _host; } }
        public string Comment { get { return _comment; } }


        #region private members
        public ForwardTestHost _host = null;
        public string _comment = string.Empty;
        #endregion

        /// <summary>
        /// Pairs a host, whose Update the controller loop calls on each pass, with a free-text
        /// comment.
        /// </summary>
        public ForwardTestItem(ForwardTestHost host, string comment)
        {
            _host = host;
            _comment = comment;
        }
    }
}
