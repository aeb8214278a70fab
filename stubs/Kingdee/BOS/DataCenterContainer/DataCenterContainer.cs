// Stand-in for the platform's Kingdee.BOS.DataCenterContainer.DataCenterContainer<T>: one cached object per data centre (database).
using System.Collections.Concurrent;

namespace Kingdee.BOS.DataCenterContainer
{
    public class DataCenterContainer<T> where T : class
    {
        private readonly ConcurrentDictionary<string, T> items = new ConcurrentDictionary<string, T>();

        public T Get(Context ctx)
        {
            T item;
            return this.items.TryGetValue(Key(ctx), out item) ? item : null;
        }

        public void AddOrUpdate(Context ctx, T item)
        {
            this.items[Key(ctx)] = item;
        }

        private static string Key(Context ctx)
        {
            return ctx == null ? string.Empty : (ctx.DBId ?? string.Empty);
        }
    }
}
