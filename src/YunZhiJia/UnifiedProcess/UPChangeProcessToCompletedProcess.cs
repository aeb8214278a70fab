/*
 * Finishes a flow instance by posting ChangeProcessDataStatusData to instance/finish. The base
 * fills token, AppId and Eid, and makes no enable check.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPChangeProcessToCompletedProcess<T> : AbstractUnifiedProcessExecute<ChangeProcessDataStatusData, T>
    {
        private const string CHANGE_PROCESS_COMPLETED_URL = @"gateway/flowcenter/native/instance/finish?";

        public UPChangeProcessToCompletedProcess(ChangeProcessDataStatusData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return CHANGE_PROCESS_COMPLETED_URL; }
        }
    }
}
