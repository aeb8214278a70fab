namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// 异步服务
    /// </summary>
    public interface IAsyncService
    {
        
            /// <summary>
            /// 执行异步处理
            /// </summary>
            /// <param name="ctx"></param>
            /// <param name="arg"></param>
            void Excute(Context ctx, object arg);

        /// <summary>
        /// 任务提示信息
        /// </summary>
        string GetDataInfo(object arg);
    }
}
