// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WRules: the write-back rules of a link row.
using System.Collections.ObjectModel;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class WRules<T> : Collection<WRule<T>> where T : IDbIdentifier<T>
    {
    }
}
