namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    /// <summary>
    /// 轻应用样式值格式化接口
    /// </summary>
    public interface ILAppStyleValueFormatter
    {
        /// <summary>
        /// 格式化
        /// </summary>
        /// <param name="val">值</param>
        /// <returns>格式化后的值</returns>
        object Format(object val);
    }
}
