/*
 * Stores display messages for a warning without pushing anything. Send hands the display-message
 * collection to Save. Save sets each message's FidMsgID from the detail message ID on its message
 * item, then saves them all in one call; an empty collection saves nothing. The form metadata is
 * loaded on first use and cached for the instance.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.ServiceHelper;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    /// <summary>
    /// 消息发送通道
    /// </summary>
    public class WarnMsgDisplayChannel : IWarnMessageChannel
    {
        #region 成员变量
        /// <summary>
        /// Cached metadata for the display-message form; null until DisplayMessageBusinessInfo is
        /// first read.
        /// </summary>
        private BusinessInfo _displayMessageBusinessInfo = null;
        #endregion

        #region 属性

        /// <summary>
        /// 环境变量上下文
        /// </summary>
        public Kingdee.BOS.Context Context
        {
            get
            {
                return ParsingContext.Context;
            }
        }



        /// <summary>
        /// 消息解析上下文
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }

        /// <summary>
        /// 消息展示业务对象
        /// </summary>
        protected BusinessInfo DisplayMessageBusinessInfo
        {
            get
            {
                if (_displayMessageBusinessInfo == null)
                {
                    _displayMessageBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(Context, "BAS_WarnDisplayMsg");
                }
                return _displayMessageBusinessInfo;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public WarnMsgDisplayChannel(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
            WarnMessage message = ParsingContext.WarnMessage;
        }

        #endregion

        #region interface

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx">当前环境变量</param>
        /// <param name="warnMessage">要发送的消息</param>
        public ResultInfo<WarnEnums.ExecuteStatus> Send(Kingdee.BOS.Context ctx, WarnMessage warnMessage)
        {
            // The result is fixed at success; save errors are not caught here, so they reach the
            // caller.
            var result = new ResultInfo<WarnEnums.ExecuteStatus>() { Successful = true, Result = WarnEnums.ExecuteStatus.Successful };
            SendDisplayWarnMessageCollection sendDisplayWarnMessageCollection = warnMessage.SendDisplayWarnMessageCollection;
            Save( sendDisplayWarnMessageCollection);
            return result;
        }

        #endregion

        #region protected method

        /// <summary>
        /// 保存消息展示消息
        /// </summary>
        protected void Save(SendDisplayWarnMessageCollection sendDisplayWarnMessageCollection)
        {
            WarnMessage warnMessage = ParsingContext.WarnMessage;
            if (sendDisplayWarnMessageCollection.Count > 0)
            {
                foreach (var item in sendDisplayWarnMessageCollection)
                {
                    // MessageDetialPKId is filled in by the system message channel's Save after it
                    // saves the details; the display row stores it so it points at that detail
                    // message.
                    item["FidMsgID"] = item.WarnMessageItem.MessageDetialPKId;
                }

                // One save call covers the whole collection.
                ServiceHelper.GetService<ISaveService>().Save(this.Context, this.DisplayMessageBusinessInfo, sendDisplayWarnMessageCollection.ToArray());
            }
           
        }

        #endregion

    }
}
