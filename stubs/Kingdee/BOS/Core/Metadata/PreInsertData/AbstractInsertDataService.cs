// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.AbstractInsertDataService: base of the services that gather a form's pre-insert records and write them.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public abstract class AbstractInsertDataService
    {
        public abstract IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId);

        public abstract List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData);

        // A service with nothing of its own to clear clears nothing.
        public virtual List<ExecuteResult> Clear(Context ctx)
        {
            return new List<ExecuteResult>();
        }

        protected virtual void BeforeExecuteUpdate(Context ctx, bool bAddNotExistsData)
        {
        }

        protected virtual void AfterGatherPreData(Context ctx, IPreInsertData needInsertPredata)
        {
        }
    }
}
