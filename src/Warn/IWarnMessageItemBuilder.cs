using Kingdee.BOS.Core.Warn.Message;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 消息传送渠道类别生成器
    /// </summary>
    public interface IWarnMessageItemBuilder
    {
        /// <summary>
        /// 创建消息传送渠道类别集合
        /// </summary>
        /// <returns></returns>
        List<WarnMessageItem> CreateMessageItemList();
    }
}
