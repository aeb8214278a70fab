using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;

namespace Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess{
    /// <summary>
    /// 沟通统一代办处理方式接口类
    /// </summary>
    public interface IUnifiedProcessExecute<InputParType,OutParType>{

        /// <summary>
        /// 执行代办处理逻辑
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        UnifiedProcessResult<OutParType> Execute(Context ctx);

        /// <summary>
        /// 获取调用日志
        /// </summary>
        /// <param name="logData"></param>
        /// <returns></returns>
        ErrorLogMessage GetLogData(UnifiedProcesssLog logData);
    }
}
