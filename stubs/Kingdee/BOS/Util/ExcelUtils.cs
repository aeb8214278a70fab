// Stand-in for the platform's Kingdee.BOS.Util.ExcelUtils: the server's queue of export jobs (by record id), per database, in the order they joined.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Util
{
    public static class ExcelUtils
    {
        // Record id -> running, in the order the jobs joined; one queue a database.
        private static readonly Dictionary<string, List<KeyValuePair<long, bool>>> Queues = new Dictionary<string, List<KeyValuePair<long, bool>>>();

        public static void JoinToExportQueue(Context ctx, long recId)
        {
            lock (Queues)
            {
                List<KeyValuePair<long, bool>> queue = GetQueue(ctx);
                if (!queue.Any(p => p.Key == recId))
                {
                    queue.Add(new KeyValuePair<long, bool>(recId, false));
                }
            }
        }

        public static bool IsInExportQueue(Context ctx, long recId)
        {
            lock (Queues)
            {
                return GetQueue(ctx).Any(p => p.Key == recId);
            }
        }

        public static void SetExportRunning(Context ctx, long recId)
        {
            lock (Queues)
            {
                List<KeyValuePair<long, bool>> queue = GetQueue(ctx);
                int index = queue.FindIndex(p => p.Key == recId);
                if (index < 0)
                {
                    queue.Add(new KeyValuePair<long, bool>(recId, true));
                }
                else
                {
                    queue[index] = new KeyValuePair<long, bool>(recId, true);
                }
            }
        }

        public static int GetRunningExportCount(Context ctx)
        {
            lock (Queues)
            {
                return GetQueue(ctx).Count(p => p.Value);
            }
        }

        // How many waiting jobs joined before this one.
        public static int GetExportWaitingPosition(Context ctx, long recId)
        {
            lock (Queues)
            {
                return GetQueue(ctx).TakeWhile(p => p.Key != recId).Count(p => !p.Value);
            }
        }

        public static void RemoveExport(Context ctx, long recId)
        {
            lock (Queues)
            {
                GetQueue(ctx).RemoveAll(p => p.Key == recId);
            }
        }

        private static List<KeyValuePair<long, bool>> GetQueue(Context ctx)
        {
            string key = ctx == null ? string.Empty : ctx.DBId ?? string.Empty;
            List<KeyValuePair<long, bool>> queue;
            if (!Queues.TryGetValue(key, out queue))
            {
                queue = new List<KeyValuePair<long, bool>>();
                Queues[key] = queue;
            }
            return queue;
        }
    }
}
