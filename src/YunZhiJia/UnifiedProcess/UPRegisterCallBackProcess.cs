/*
 * Registers a carbon-copy callback by posting RegisterCallBackData to carboncopy/addcallback
 * through the base Execute. Unlike the send and init calls, it does not require the unified
 * process to be started.
 */
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess
{
    /// <summary>
    /// 注册处理流程：：开发对接每一个需要抄送的业务对象
    /// </summary>
    public class UPRegisterCallBackProcess<T> : AbstractUnifiedProcessExecute<RegisterCallBackData, T>
    {
        private const string REGISTER_CALL_BAKC_URL = @"gateway/flowcenter/native/carboncopy/addcallback?";

        public UPRegisterCallBackProcess(RegisterCallBackData handledData)
            : base(handledData)
        {
        }

        protected override string GetApiPath
        {
            get { return REGISTER_CALL_BAKC_URL; }
        }
    }
}
