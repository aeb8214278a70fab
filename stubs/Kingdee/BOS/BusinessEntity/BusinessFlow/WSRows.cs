// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WSRows: the source rows of a write-back rule.
using System.Collections.ObjectModel;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class WSRows<T> : Collection<WSRow<T>> where T : IDbIdentifier<T>
    {
    }
}
