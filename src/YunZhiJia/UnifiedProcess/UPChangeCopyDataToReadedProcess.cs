/*
 * Marks a carbon copy as read by posting ChangeCopyDataStatusData to carboncopy/read through the
 * base Execute, without checking whether the unified process is started.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPChangeCopyDataToReadedProcess<T> : AbstractUnifiedProcessExecute<ChangeCopyDataStatusData, T>
    {
        private const string CHANGE_COPY_READED_URL = @"gateway/flowcenter/native/carboncopy/read?";

        public UPChangeCopyDataToReadedProcess(ChangeCopyDataStatusData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return CHANGE_COPY_READED_URL; }
        }
    }
}
