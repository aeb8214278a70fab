// Stand-in for the platform's background computing service (Kingdee.BOS.Contracts.IBackAppService): runs each submitted task's
// executor on a thread of its own, in this process.
namespace Kingdee.BOS.App.Services
{
    using System;
    using System.Threading;
    using Kingdee.BOS.Computing;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Log;

    public class BackAppService : IBackAppService
    {
        public void SubmitTask(Context ctx, BackAppTask task)
        {
            var executor = (IComputeTaskExecutor)Activator.CreateInstance(task.ExecutorType);
            task.Status = ComputeStatus.Submitted;
            // Not a background thread: the process finishes the task before it exits.
            var thread = new Thread(() =>
            {
                try
                {
                    executor.Execute(new ComputeContext(task));
                }
                catch (Exception e)
                {
                    task.ProgressDescri = e.Message;
                    Logger.Error("BOS", "background task " + task.Title + " failed", e);
                }
            });
            thread.Start();
        }
    }
}
