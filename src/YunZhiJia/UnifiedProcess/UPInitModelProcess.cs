/*
 * Posts InitData to the init endpoint. Like the send calls, it is gated, so nothing is posted
 * while the unified process is not started.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    public class UPInitModelProcess<T> : AbstractUnifiedProcessExecute<InitData, T>
    {
        private const string INIT_PART_URL = @"gateway/flowcenter/native/init?";

        public UPInitModelProcess(InitData initData)
            : base(initData, true)
        {
        }

        protected override string GetApiPath
        {
            get { return INIT_PART_URL; }
        }
    }
}
