// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Rows: the link rows of a sheet.
using System.Collections.ObjectModel;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class Rows<T> : Collection<Row<T>> where T : IDbIdentifier<T>
    {
    }
}
