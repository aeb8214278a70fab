// Stand-in for the platform's Kingdee.BOS.VerificationHelper.ProductModelContainerFactory: one product model container a data centre.
using System.Collections.Concurrent;

namespace Kingdee.BOS.VerificationHelper
{
    public static class ProductModelContainerFactory
    {
        private static readonly ConcurrentDictionary<string, ProductModelContainer> containers = new ConcurrentDictionary<string, ProductModelContainer>();

        public static ProductModelContainer TryGetCurrent(Context ctx)
        {
            return containers.GetOrAdd(ctx == null ? string.Empty : (ctx.DBId ?? string.Empty), id => new ProductModelContainer());
        }
    }
}
