// Stand-in for the platform's Kingdee.BOS.Computing.ComputeContext: what a background task's executor is handed when it runs.
namespace Kingdee.BOS.Computing
{
    public class ComputeContext
    {
        public ComputeContext(BackAppTask task)
        {
            Task = task;
        }

        public BackAppTask Task { get; private set; }

        public bool IsCancelled { get; private set; }

        public void CancelTask()
        {
            IsCancelled = true;
            Task.Status = ComputeStatus.Cancelled;
        }

        public void UpdateProgress(int progress)
        {
            Task.Progress = progress;
        }
    }
}
