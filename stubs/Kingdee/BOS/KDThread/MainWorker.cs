// Stand-in for the platform's Kingdee.BOS.KDThread.MainWorker: runs work in the background on the thread pool, then hands its outcome to a callback.
using System;
using System.Threading;

namespace Kingdee.BOS.KDThread
{
    public static class MainWorker
    {
        // Writes the exception's messages and stack traces, the inner ones after it, into the builder.
        public static void BuildExcptionMessageWithStack(Exception ex, System.Text.StringBuilder builder)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                builder.AppendLine(e.GetType().FullName + ": " + e.Message);
                builder.AppendLine(e.StackTrace);
            }
        }

        public static void QuequeTask(Action action, Action<AsynResult> callback)
        {
            QuequeTask(null, action, callback);
        }

        public static void QuequeTask(Context ctx, Action action)
        {
            QuequeTask(ctx, action, null);
        }

        public static void QuequeTask(Context ctx, Action action, Action<AsynResult> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                AsynResult result = new AsynResult { Success = true };
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Exception = ex;
                    result.Message = ex.Message;
                }
                if (callback != null)
                {
                    callback(result);
                }
            });
        }
    }
}
