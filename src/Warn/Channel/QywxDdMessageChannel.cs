/*
 * Sends one text-card message through the third-party platform service for each merged message
 * that has items. Each card is addressed to that message's user and links to the warning light-app
 * page for this database. Send always returns success, and the outcome of the service call is not
 * checked.
 */
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    /// <summary>
    /// 企微钉消息通道
    /// </summary>
    public class QywxDdMessageChannel : IWarnMessageChannel
    {
        #region 环境变量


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
        #endregion

        #region 构造

        /// <summary>
        /// App id used both in the card link URL and in each SendTextCardMessage call.
        /// </summary>
        public const string QywxDdBusinessMonitor = "10701";
        /// <summary>
        /// 构造
        /// </summary>
        public QywxDdMessageChannel(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
            WarnMessage message = ParsingContext.WarnMessage;
        }
        #endregion

        #region 接口方法
        /// <summary>
        /// 发送消息
        /// </summary>
        public ResultInfo<WarnEnums.ExecuteStatus> Send(Kingdee.BOS.Context ctx, WarnMessage warnMessage)
        {
            var result = new ResultInfo<WarnEnums.ExecuteStatus>() { Successful = true, Result = WarnEnums.ExecuteStatus.Successful };
            SendWarnMessageCollection sendWarnMessageCollection = warnMessage.SendWarnMessageCollection;
            ThirdPlatformMsgService service = new ThirdPlatformMsgService();
            foreach (var item in sendWarnMessageCollection)
            {
                if (item.WarnMessageItems.Count > 0)
                {
                    // The link opens the warning light-app page with this app id and the current
                    // database id as acctid, and it is logged together with the user id.
                    string formUrl = String.Format("formId=~/lightapps/bas/warn/WarnLightAppMsg.html&formType=mobileurl&appid={0}&acctid={1}", QywxDdBusinessMonitor, ctx.DBId);
                    Logger.Info("BAS", string.Format("发送企业微信监控消息URL:{0}，用户id:{1}", formUrl,item.UserId), true);
                    // The list is created fresh for each merged message, so each card goes to
                    // exactly one user and the Contains check below never finds a duplicate.
                    List<string> qywxDdUseridList = new List<string>();
                    // The card subject is the warning name from the schedule, the same for every
                    // user.
                    string subject = this.ParsingContext.WarnSchedule.WarnName;
                    string text = string.Empty;
                    // Card text defaults to the locale value's ToString; when the app setting
                    // _warnXunTongMsLCID is "2052", the text for LCID 2052 is used instead.
                    // Without a locale value, the plain FMergeTitle field is used.
                    var titleLocale = item["FMergeTitle_L"] as LocaleValue;
                    if (titleLocale != null)
                    {
                        text = titleLocale.ToString();
                        if(Kingdee.BOS.KDConfiguration.Current.GetAppSettingItemValue("_warnXunTongMsLCID") == "2052")
                        {
                            text = titleLocale[2052];
                        }
                    }
                    else
                    {
                        text = item["FMergeTitle"] as string;
                    }
                    
                    if (!qywxDdUseridList.Contains(item.UserId.ToString()))
                    {
                        qywxDdUseridList.Add(item.UserId.ToString());
                    }
                    service.SendTextCardMessage(ctx, QywxDdBusinessMonitor, qywxDdUseridList, subject, text, formUrl);
                }
            }
            return result;
        }

        #endregion
    }
}
