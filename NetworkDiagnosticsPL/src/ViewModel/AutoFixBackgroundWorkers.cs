/*
 * Starts a BackgroundWorker and records its outcome in a Status value exposed by CurrentStatus.
 * StartAutoFix resets the status, builds a fresh worker, marks it InProgress and runs it. The
 * completion handler then sets Cancelled, Error or Completed. Any exception during setup or start
 * sets Error instead.
 */
using System;
using System.ComponentModel;
namespace NetworkDiagnosticsPL.ViewModel
{
    public class AutoFixBackgroundWorkers : IDisposable
    {
        private BackgroundWorker bw;
        private Status status;
        public Status CurrentStatus
        {
            get { return status; }
        }
        public void Dispose()
        {
            if (bw != null)
                bw.Dispose();
            GC.SuppressFinalize(this);
        }
        public void StartAutoFix()
        {   
            // While a run is in progress, the call does nothing, so the status is not reset
            // partway through a run.
            if (bw != null && bw.IsBusy)
                return;
            status = Status.Undefined;
            try
            {
                CreateBackgroundworker();
                if (!bw.IsBusy)
                {
                    status = Status.InProgress;
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                status = Status.Error;
            }
        }
        private void CreateBackgroundworker()
        {
            // Each new worker replaces the worker field, so Dispose and CancelUpdatesInstallation act
            // only on the latest worker.
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        }              
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {            
        }
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is checked first, so a cancelled run reports Cancelled even if it also
            // carries an error.
            if (e.Cancelled)
            {
                status = Status.Cancelled;
                return;
            }
            if (e.Error != null)
            {
                status = Status.Error;
                return;
            }
            status = Status.Completed;
        }
        /// <summary>
        /// CancelAsync only raises CancellationPending; the run ends as Cancelled only if the
        /// DoWork handler sets e.Cancel.
        /// </summary>
        public void CancelUpdatesInstallation()
        {
            if (bw != null && bw.WorkerSupportsCancellation)
                bw.CancelAsync();
        }
    }
}
