namespace Kingdee.BOS.App.Core.Warn.XunTongHanlder{
    /// <summary>
    /// 协同消息发送接口类
    /// </summary>
    public interface IXunTongMessageHanlder{

        /// <summary>
        /// 获取自定义轻应用首页PC地址
        /// </summary>
        string MobileCustomLightAppUrl { get; }

        /// <summary>
        ///  发送协同消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="xunTongMessage"></param>
        void SendXuntongMessage(Context ctx, XunTongMessage xunTongMessage);
    }
}
