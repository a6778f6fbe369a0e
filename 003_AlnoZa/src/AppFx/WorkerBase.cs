using System.ComponentModel;
using AlnoZa.DialogForms;
using AlnoZa.Utils;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// The base of a job run on a BackgroundWorker that reports to a progress window. DoWork calls
    /// bgw_DoWork with the worker itself as sender; the end of the work raises Complete.
    /// </summary>
    public abstract class WorkerBase
    {
        protected BackgroundWorker bgw;
        protected ILogWriter Log;
        protected IProgress iprogress;
        protected bool cancelled;

        public event RunWorkerCompletedEventHandler Complete;

        protected void InitializeWorker(WorkerBase worker)
        {
            bgw = new BackgroundWorker();
            bgw.DoWork += (sender, e) => bgw_DoWork(worker, e);
            bgw.RunWorkerCompleted += (sender, e) =>
            {
                if (Complete != null)
                    Complete(worker, e);
            };
        }

        protected abstract void bgw_DoWork(object sender, DoWorkEventArgs e);

        public void SetIProgress(IProgress progress)
        {
            iprogress = progress;
        }

        public virtual void Cancel()
        {
            cancelled = true;
            bgw.CancelAsync();
        }
    }
}
