/*
 * Deletes a flow instance by posting ChangeProcessDataStatusData to instance/delete. The base
 * fills token, AppId and Eid, and makes no enable check.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPChangeProcessDeletedProcess<T> : AbstractUnifiedProcessExecute<ChangeProcessDataStatusData, T>
    {
        private const string CHANGE_DELETE_PROCESS_URL = @"gateway/flowcenter/native/instance/delete?";

        public UPChangeProcessDeletedProcess(ChangeProcessDataStatusData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return CHANGE_DELETE_PROCESS_URL; }
        }
    }
}
