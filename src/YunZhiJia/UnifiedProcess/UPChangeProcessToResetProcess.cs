/*
 * Resets a flow instance by posting ChangeProcessDataStatusData to instance/reset. The base fills
 * token, AppId and Eid, and makes no enable check.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPChangeProcessToResetProcess<T> : AbstractUnifiedProcessExecute<ChangeProcessDataStatusData, T>
    {
        private const string CHANGE_PROCESS_RESET_URL = @"gateway/flowcenter/native/instance/reset?";

        public UPChangeProcessToResetProcess(ChangeProcessDataStatusData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return CHANGE_PROCESS_RESET_URL; }
        }
    }
}
