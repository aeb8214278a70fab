/*
 * Sends a carbon copy by posting CopyData to carboncopy/send. Passing true makes Execute fail
 * without any request when the unified process is not started.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPCopyDataSendProcess<T> : AbstractUnifiedProcessExecute<CopyData, T>
    {
        private const string COPY_DATA_URL = @"gateway/flowcenter/native/carboncopy/send?";

        public UPCopyDataSendProcess(CopyData copyData)
            : base(copyData, true)
        {
        }

        protected override string GetApiPath
        {
            get { return COPY_DATA_URL; }
        }
    }
}
