/*
 * Flattens a send-message collection into a WarnSendMessageCollection. Every detail message of
 * every send message is added with its warn message item, the parent's user ID and the detail's ID
 * value as a string. The result is a new collection, and the input is only read.
 */
#region Using Directives

using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

#endregion

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 对消息的扩展
    /// 数据实体与消息分离，通过将下面的数据由实体转换为消息
    /// </summary>
    public class MessageConvertor
    {
        /// <summary>
        /// 公式实体中存储的数据转换为消息中的数据
        ///(消息中的id为行标识Id，而Pk为真实的Pkid)
        /// </summary>
        public WarnSendMessageCollection Convert(SendWarnMessageCollection sendMessageCollection)
        {
            WarnSendMessageCollection newSendMsgCollection = new WarnSendMessageCollection();
            
            foreach (SendWarnMessage warnMessage in sendMessageCollection)
            {
                // Send messages whose detail list is empty are skipped, so their users add nothing
                // to the result.
                if (!warnMessage.SendDetialMessages.IsEmpty())
                {
                    foreach (SendDetialWarnMessage detailMessage in warnMessage.SendDetialMessages)
                    {

                        //将公示实体中存储的数据转换为消息中的数据
                        newSendMsgCollection.AddWarnMessage(
                            detailMessage.WarnMessageItem, 
                            warnMessage.UserId,
                            detailMessage["ID"].ToString());
                    }
                }
            }
            return newSendMsgCollection;
        }
    }
}
