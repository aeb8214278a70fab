// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.IPreInsertDataService: a service that gathers a form's pre-insert records and writes them.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public interface IPreInsertDataService
    {
        IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId);

        List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData);
    }
}
