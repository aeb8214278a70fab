/*
 * Builds and sends warning e-mails for one warn message. Send starts with a successful result,
 * calls GetMailWarnMessageInfoList to turn every send item into MailWarnMessageInfo objects, and
 * then hands each one to the mail service. A user whose id maps to a non-blank mailbox gets a
 * personal mail. Addresses taken from the receiver members and warn object data share one mail,
 * held in emailsRecMessageInfo and copied per address at the end. That shared mail is filled by
 * whichever comes first: a user with no mailbox entry, or the first personal mail before its
 * approval link is added. Any exception, whether building or sending, sets Successful to false
 * without throwing.
 */
using Kingdee.BOS.App.Core.Warn.MailMessage;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Warn;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    public class MailWarnMessageChannel : IWarnMessageChannel
    {
        /// <summary>
        /// Reads through ParsingContext, so calls that use this.Context can run under a different
        /// context from the ctx passed to Send.
        /// </summary>
        public Context Context
        {
            get
            {
                return this.ParsingContext.Context;
            }
        }

        public ParsingContext ParsingContext { get; private set; }

        public MailWarnMessageChannel(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
            WarnMessage warnMessage = this.ParsingContext.WarnMessage;
        }

        public ResultInfo<WarnEnums.ExecuteStatus> Send(Context ctx, WarnMessage warnMessage)
        {
            // Only failure paths change this object: they set Successful to false and leave Result
            // at Success.
            ResultInfo<WarnEnums.ExecuteStatus> result = new ResultInfo<WarnEnums.ExecuteStatus>()
            {
                Successful = true,
                Result = WarnEnums.ExecuteStatus.Success
            };
            // The list may be partial if building failed midway; whatever was built is still sent.
            List<MailWarnMessageInfo> mailInfoList = GetMailWarnMessageInfoList(ctx, warnMessage, result);
            foreach (MailWarnMessageInfo mailWarnMessageInfo in mailInfoList)
            {
                // Each mail is wrapped in its own try/catch inside SendMailMessage, so one failed
                // send does not stop the rest.
                SendMailMessage(mailWarnMessageInfo, result);
            }
            return result;
        }

        public List<MailWarnMessageInfo> GetMailWarnMessageInfoList(Context ctx, WarnMessage warnMessage, ResultInfo<WarnEnums.ExecuteStatus> result)
        {
            List<MailWarnMessageInfo> mailInfoList = new List<MailWarnMessageInfo>();
            try
            {
                SendWarnMessageCollection sendWarnMessageCollection = warnMessage.SendWarnMessageCollection;
                // Only positive user ids are looked up; a user repeated across items is collapsed
                // later by GetUserValiMails.
                List<string> list = (from c in sendWarnMessageCollection
                                     where c.UserId > 0
                                     select c.UserId.ToString()).ToList();
                //初始化ID和姓名
                long senderId = FormConst.AdministratorID;
                // senderId starts as the administrator id and is passed by ref, so FSENDERID_Id on
                // the first item can replace it before the sender mail is looked up.
                string senderName = GetSenderName(ctx, sendWarnMessageCollection, ref senderId);
                // Comes from the sender's mail account setting; it is an empty string when the
                // sender has no account row.
                string senderMail = this.GetUserSendEmail(ctx, senderId);

                // Users missing from this map, because they have no positive id, were not
                // returned, or have a blank e-mail, take the shared-mail branch below.
                Dictionary<long, MailInfo> mailPermission = this.GetUserValiMails(this.Context, list);
                ISystemParameterService systemParamSer = ServiceFactory.GetService<ISystemParameterService>(ctx);
                // The warn parameters also drive the subject prefix and the approval link settings
                // used in the loop.
                DynamicObject warnSysParamObj = systemParamSer.Load(ctx, 0L, 0L, "BAS_WarnSystemParameter", 0L, true);
                IEMailMsgProcessService emParser = ServiceFactory.GetService<IEMailMsgProcessService>(ctx);
                IWarnService svice = ServiceFactory.GetService<IWarnService>(this.Context);
                // This generic intro only survives as a personal mail's body start when there are
                // no display fields; otherwise it is replaced by the title intro plus the built
                // content.
                string prevContent = this.CreateUnTablePreContent();
                // Fixed or variable receiver addresses; entries equal to a personal recipient's
                // address are removed in the loop so that address is not mailed twice.
                List<string> emailsRec = WarnMessageReceiverUtil.GetReceiverEmails(ctx, this.ParsingContext.ReceiverMembers, warnMessage.WarnObjectDataCollection);
                MailWarnMessageInfo emailsRecMessageInfo = new MailWarnMessageInfo();
                foreach (var item in warnMessage.SendWarnMessageCollection)
                {
                    string SENDWARN = ((DynamicObject)item)["id"] as string;
                    string SENDWARNMSG = ((DynamicObject)item)["FWarnId"] as string;
                    long userId = item.UserId;
                    string mailTitle = this.CreateMailTitle(ctx, warnSysParamObj, item);
                    MailInfo useremailInfo = null;
                    // Joins the send-item id and the warn id with a semicolon, giving "id;warnId",
                    // which becomes the extra parameters of the approval link.
                    string otherParms = string.Format("{0};{1}", SENDWARN, SENDWARNMSG);
                    string varConstMailContent = string.Empty;
                    if (!mailPermission.TryGetValue(userId, out useremailInfo))
                    {
                        // The shared content is built only once, from the first item whose user
                        // has no usable mailbox, and only if no personal mail has filled it
                        // already.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailsRecMessageInfo.MailWarnContent))
                        {
                            MailContentBuilder mailContentBuilder = new MailContentBuilder(ctx, SENDWARNMSG, SENDWARN, userId);
                            string content = mailContentBuilder.CreatMailContent();
                            string preContent = this.CreatePreContent(item);
                            emailsRecMessageInfo.MailWarnContent = preContent + content;
                            emailsRecMessageInfo.MailWarnSubject = mailTitle;
                            // Receiver fields stay blank because AddVariableOrConstEmailRec sets
                            // them per address when it copies this template.
                            emailsRecMessageInfo.ReceiverId = 0;
                            emailsRecMessageInfo.ReceiverName = string.Empty;
                            emailsRecMessageInfo.ReceiverMail = string.Empty;
                            emailsRecMessageInfo.SenderId = senderId;
                            emailsRecMessageInfo.SenderName = senderName;
                            emailsRecMessageInfo.SenderMail = senderMail;
                        }
                    }
                    else
                    {
                        MailWarnMessageInfo mailMsgInfo = new MailWarnMessageInfo()
                        {
                            MailWarnContent = prevContent,
                            MailWarnSubject = mailTitle,
                            ReceiverId = userId,
                            ReceiverName = useremailInfo.UserName,
                            ReceiverMail = useremailInfo.UserEMail,
                            SenderId = senderId,
                            SenderName = senderName,
                            SenderMail = senderMail
                        };
                        if (emailsRec.Contains(mailMsgInfo.ReceiverMail))
                        {
                            emailsRec.Remove(mailMsgInfo.ReceiverMail);
                        }
                        WarnDisplayFieldCollection warnDisCol = svice.GetWarnDisplayFieldByWarnID(this.Context, SENDWARNMSG);
                        // No display fields means null, empty, or a single entry with Id 0.
                        // CreateLink uses the same test to pick its link form.
                        if (warnDisCol == null || warnDisCol.Count == 0 || (warnDisCol.Count == 1 && warnDisCol[0].Id == 0))
                        {
                            // Appends a numbered table of message items after the generic intro.
                            CreateMailContentNoDisplayField(item, mailMsgInfo);
                        }
                        else
                        {
                            MailContentBuilder mailContentBuilder = new MailContentBuilder(ctx, SENDWARNMSG, SENDWARN, userId);
                            string content = mailContentBuilder.CreatMailContent();
                            string preContent = this.CreatePreContent(item);
                            mailMsgInfo.MailWarnContent = preContent + content;
                        }
                        // Captured before the approval link is appended, so the shared copy sent
                        // to other addresses never carries this user's personal link.
                        varConstMailContent = mailMsgInfo.MailWarnContent;
                        // Approval is on only when FMailApprovalEnable converts to exactly "True".
                        // This check is case-sensitive, unlike the FMailHeadShowDcName check in
                        // CreateMailTitle.
                        if ((object)warnSysParamObj != null && System.Convert.ToString(warnSysParamObj["FMailApprovalEnable"]).Equals("True"))
                        {
                            // A missing URL becomes an empty string, and trailing slashes are
                            // trimmed so the service can append paths cleanly.
                            string serverUrl = (warnSysParamObj["FMailApprovalServerUrl"] ?? "").ToString().TrimEnd('/');
                            string link = this.CreateLink(ctx, serverUrl, emParser, useremailInfo, otherParms, warnDisCol);
                            string processContent = this.CreateEnableProcessContent(warnSysParamObj, link);
                            mailMsgInfo.MailWarnContent += processContent;
                        }
                        // Fills the shared mail from this personal mail only when nothing has
                        // filled it yet, so the first personal mail wins.
                        this.SetVarConstMailReceiversInfo(emailsRecMessageInfo, varConstMailContent, mailMsgInfo);
                        mailInfoList.Add(mailMsgInfo);
                    }
                }
                // Must run after the loop, once emailsRec has been pruned of personal addresses
                // and the shared content is final.
                this.AddVariableOrConstEmailRec(mailInfoList, emailsRecMessageInfo, emailsRec);
            }
            catch (System.Exception ex)
            {
                // An exception stops building the remaining items; mails added so far are still
                // returned. If the failure comes before the shared step, the shared addresses get
                // nothing.
                Kingdee.BOS.Log.Logger.Error("BAS", string.Format("业务监控生成邮件信息异常：{0}", ex.ToString()), ex);
                result.Successful = false;
            }
            return mailInfoList;
        }

        // 获取发送者的姓名
        private string GetSenderName(Context ctx, SendWarnMessageCollection sendWarnMessageCollection, ref long senderId)
        {
            // This is the fallback when the user service returns no record for senderId.
            string senderName = "Administrator";
            if (sendWarnMessageCollection.Count > 0 && DynamicObjectUtils.Contains(sendWarnMessageCollection[0], "FSENDERID_Id"))
            {
                // long.TryParse sets senderId to 0 when the value is not numeric, so the
                // administrator default is lost in that case too.
                long.TryParse(ObjectUtils.GetString(sendWarnMessageCollection[0]["FSENDERID_Id"]), out senderId);
            }
            List<MailInfo> mailInfoList = ServiceFactory.GetUserService(ctx).GetUserEmailsById(ctx, new List<string>() { senderId.ToString() });
            if (mailInfoList.Count > 0)
            {
                // The returned sender name is the first record's UserEMail field, not its
                // UserName.
                senderName = mailInfoList[0].UserEMail;
            }
            return senderName;
        }

        // 组合不带表格的预警内容
        private string CreateUnTablePreContent()
        {
            // The empty first table adds spacing; &emsp; indents the intro line by two em spaces.
            string preContent = 
                string.Format("<table>{0}</table>" +
                "<table><tr>" +
                "<font size=\"4\">&emsp;&emsp;{1}</font>" +
                "</tr></table>", "<tr></tr>",
                ResManager.LoadKDString("您收到预警消息，敬请留意，详细内容如下：", "00215132030033892", SubSystemType.BASE));
            return preContent;
        }

        // 右上角显示的内容
        private string CreatePreContent(SendWarnMessage item)
        {
            // Uses the same layout as CreateUnTablePreContent, but shows the item's merged title
            // instead of the fixed intro text.
            string preContent =
                string.Format("<table>{0}</table>" +
                "<table><tr>" +
                "<font size=\"4\">&emsp;&emsp;{1}</font>" +
                "</tr></table>", "<tr></tr>",
                item["FMERGETITLE_L"].ToString());
            return preContent;
        }

        // 启用过程审批后显示的内容
        private string CreateEnableProcessContent(DynamicObject warnSysParamObj, string link)
        {
            string processUrl = this.CreateProcessUrl(link);
            string tipsWords = this.CreateProcessTimeTips(warnSysParamObj);
            // Lays out a spacer row of height 10, then the link line, then the expiry tip line.
            string processContent =
                string.Format("<table>{0}</table>" +
                "<table><tr>" +
                "<font size=\"4\">{1}</font>" +
                "</tr></table>" +
                "<table><tr>" +
                "<font size=\"4\">{2}</font>" +
                "</tr></table>", "<tr height=\"10\"></tr>",
                processUrl, tipsWords);
            return processContent;
        }

        private void SetVarConstMailReceiversInfo(MailWarnMessageInfo emailsRecMessageInfo, string varMailContent, MailWarnMessageInfo mailMsgInfo)
        {
            // The check on empty content makes this a first-writer-wins copy; later personal mails
            // leave the shared mail untouched.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailsRecMessageInfo.MailWarnContent))
            {
                emailsRecMessageInfo.MailWarnContent = varMailContent;
                emailsRecMessageInfo.MailWarnSubject = mailMsgInfo.MailWarnSubject;
                emailsRecMessageInfo.ReceiverId = mailMsgInfo.ReceiverId;
                emailsRecMessageInfo.ReceiverName = mailMsgInfo.ReceiverName;
                emailsRecMessageInfo.ReceiverMail = mailMsgInfo.ReceiverMail;
                emailsRecMessageInfo.SenderId = mailMsgInfo.SenderId;
                emailsRecMessageInfo.SenderName = mailMsgInfo.SenderName;
                emailsRecMessageInfo.SenderMail = mailMsgInfo.SenderMail;
            }
        }


        #region UseFunction

        /// <summary>
        /// 对处理链接的时间进行描述
        /// </summary>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        private string CreateProcessTimeTips(DynamicObject paramObj)
        {
            // A non-numeric value makes Convert.ToInt32 throw, and the catch in
            // GetMailWarnMessageInfoList handles it.
            int validityTime = Convert.ToInt32(paramObj["FMailApprovalUrlValidityDays"].ToString());
            // Expiry is counted from the moment of building. With 3 days at 10:00, the tip shows
            // 10:00 three days later, formatted with the culture's full date/time pattern "F".
            DateTime enddate = DateTime.Now.AddDays(validityTime);
            string tips = string.Format(ResManager.LoadKDString("温馨提醒：处理链接有时效，请在{0}前进行处理", "00215132030033936", SubSystemType.BASE), string.Format("{0:F}", enddate));
            return tips;
        }

        /// <summary>
        /// 生成 处理预警 的链接
        /// </summary>
        /// <param name="link">完整链接</param>
        /// <returns></returns>
        private string CreateProcessUrl(string link)
        {
            const string target = "target=\"_blank\"";
            const string title = "title=\"{1}\"";
            const string style = "style=\"color: blue; font-weight: bold;\"";
            // 拼接URL链接
            // a标签：网页中的超链接，blank：新起页面，href：链接指向的url，title：鼠标悬停时显示的文字，font属性：字体相关
            string str = string.Format("<a href=\"{{0}}\" {0} " + title + " " + style + ">{{1}}</a>",
                target,
                ResManager.LoadKDString("跳转到示例业务平台进行处理>>", "00215132030033894", SubSystemType.BASE));
            string url = string.Format(str, link, ResManager.LoadKDString("跳转到示例业务平台进行处理>>", "00215132030033894", SubSystemType.BASE));
            return url;
        }

        /// <summary>
        /// 构建邮件主题
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="paramObj"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private string CreateMailTitle(Context ctx, DynamicObject paramObj, SendWarnMessage item)
        {
            string mergeTitle = item["FMERGETITLE_L"].ToString();
            // The data-centre prefix is added only when FMailHeadShowDcName is "True"
            // (case-insensitive).
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(ctx.DataCenterName)
                && StringUtils.EqualsIgnoreCase(Convert.ToString(paramObj["FMailHeadShowDcName"]), "True"))
            {
                // 将账套名称放在预警消息最前面，格式为：
                // 【账套名称】信用风险：存货积压预警(XXXX)
                mergeTitle = string.Format("【{0}】{1}", ctx.DataCenterName, mergeTitle);
            }
            // 去除换行符
            if (mergeTitle.Contains("\n") || mergeTitle.Contains("\r"))
            {
                mergeTitle = mergeTitle.Replace("\n", "");
                mergeTitle = mergeTitle.Replace("\r", "");
            }
            return mergeTitle;
        }

        /// <summary>
        /// 创建不带预警内容的邮件内容
        /// </summary>
        /// <param name="item"></param>
        /// <param name="mailMsgInfo"></param>
        private void CreateMailContentNoDisplayField(SendWarnMessage item, BusinessEntity.Warn.MailWarnMessageInfo mailMsgInfo)
        {
            // 加上表格头（序号、明细标题、明细正文）
            mailMsgInfo.MailWarnContent += string.Format("<table style=\"border-collapse: collapse; width: 100%;\" border=\"2\"><tbody><tr><th width=50px>{0}</th><th width=150px>{1}</th><th width=150px>{2}</th></tr>",
                ResManager.LoadKDString("序号", "002002030026728", SubSystemType.BASE), ResManager.LoadKDString("明细标题", "00215132030033840", SubSystemType.BASE), ResManager.LoadKDString("明细正文", "00215132030033841", SubSystemType.BASE));
            // Rows are numbered from 1 in the order of WarnMessageItems; each row shows the item's
            // localized title and content.
            int index = 1;
            foreach (var warnMessageItem in item.WarnMessageItems)
            {
                mailMsgInfo.MailWarnContent += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", index.ToString(), warnMessageItem.MessageEntity_L.Title, warnMessageItem.MessageEntity_L.Content);
                index++;
            }
            mailMsgInfo.MailWarnContent += "</tbody></table>";
        }

        /// <summary>
        /// 固定邮箱和变量邮箱共用同一封信件
        /// 判断是否使用变量邮箱信件内容，如果是，填充变量邮箱信件内容
        /// 用于将固定邮箱信息组装到变量邮箱信息
        /// 与变量邮箱内容相同时，收件人可以填写多个邮箱
        /// </summary>
        /// <param name="mailMsgInfo"></param>
        /// <param name="emailsRecMessageInfo"></param>
        /// <param name="emailsRec"></param>
        private void AddVariableOrConstEmailRec(List<MailWarnMessageInfo> mailMsgInfo, MailWarnMessageInfo emailsRecMessageInfo, List<string> emailsRec)
        {
            foreach (string email in emailsRec)
            {
                // Each remaining address gets its own copy with ReceiverId 0 and the address as
                // its name. If no item filled the shared mail, the copies carry its empty fields.
                MailWarnMessageInfo mailMsgInfoTemp = new MailWarnMessageInfo()
                {
                    MailWarnContent = emailsRecMessageInfo.MailWarnContent,
                    MailWarnSubject = emailsRecMessageInfo.MailWarnSubject,
                    ReceiverId = 0,
                    ReceiverName = email,
                    ReceiverMail = email,
                    SenderId = emailsRecMessageInfo.SenderId,
                    SenderName = emailsRecMessageInfo.SenderName,
                    SenderMail = emailsRecMessageInfo.SenderMail
                };
                mailMsgInfo.Add(mailMsgInfoTemp);
            }
        }

        private string CreateLink(Context ctx, string serverUrl, IEMailMsgProcessService emailMsgProcessService, MailInfo useremailInfo, string otherparms, WarnDisplayFieldCollection warnDisFieldCol)
        {
            string link = string.Empty;
            // The old form, BAS_WARNMSGDISPLAY, is used when the app setting is exactly "true" or
            // there are no display fields; otherwise the link opens BAS_WarnMsgContent.
            if (KDConfiguration.Current.GetAppSettingItemValue("_isUseOldMailFormat") == "true" || warnDisFieldCol == null || warnDisFieldCol.Count == 0 || (warnDisFieldCol.Count == 1 && warnDisFieldCol[0].Id == 0))
            {
                link = emailMsgProcessService.CreateApprovalUrl(ctx,useremailInfo.UserName, otherparms, "BAS_WARNMSGDISPLAY", serverUrl, string.Empty);
            }
            else
            {
                link = emailMsgProcessService.CreateApprovalUrl(ctx, useremailInfo.UserName, otherparms, "BAS_WarnMsgContent", serverUrl, string.Empty);
            }
            return link;
        }

        public string GetUserSendEmail(Context ctx, long userId)
        {
            string sendEmail = string.Empty;
            IViewService viewService = ServiceFactory.GetViewService(ctx);
            List<SelectorItemInfo> xItemCollection = new List<SelectorItemInfo>();
            xItemCollection.Add(new SelectorItemInfo("FACCOUNT"));
            xItemCollection.Add(new SelectorItemInfo("FEmailAddress"));
            xItemCollection.Add(new SelectorItemInfo("FSENDMAILSERVER"));
            xItemCollection.Add(new SelectorItemInfo("FUserName"));
            xItemCollection.Add(new SelectorItemInfo("FPassword"));
            OQLFilter filter = new OQLFilter();
            // The filter is built from a long, so it always holds a plain number.
            filter.Add(new OQLFilterHeadEntityItem() { FilterString = string.Format("FUSERID ={0} ", userId) });
            DynamicObject[] dyObj = viewService.Load(ctx, "BAS_MAILACCOUNTSETTING", xItemCollection, filter);
            if (dyObj != null && dyObj.Length > 0)
            {
                // Only the first matching account row is used, and only its FEmailAddress is read.
                DynamicObject mailAccounts = dyObj[0];
                sendEmail = Convert.ToString(mailAccounts["FEmailAddress"]);
            }
            return sendEmail;
        }

        /// <summary>
        /// 获取 有效用户 及 对应邮箱
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <returns> 第一个参数：UserID，第二个参数：UserName，第三个参数：UserEMail</returns>
        public Dictionary<long, MailInfo> GetUserValiMails(Context ctx, List<string> userIds)
        {
            Dictionary<long, MailInfo> mailInfoList = new Dictionary<long, MailInfo>();
            List<MailInfo> mailPermission = ServiceFactory.GetUserService(ctx).GetUserEmailsById(ctx, userIds);
            foreach (var item in mailPermission)
            {
                long userid = item.UserID;
                // Keeps the first record for each positive id that has a non-blank e-mail; later
                // duplicates and blank mailboxes are skipped.
                if ((userid > 0) && (!mailInfoList.ContainsKey(userid)) && !string.IsNullOrWhiteSpace(item.UserEMail))
                {
                    mailInfoList.Add(userid, item);
                    // Logs every accepted recipient with its id, name and mailbox.
                    Kingdee.BOS.Log.Logger.Info("BAS", string.Format("业务监控邮件接收者userid：{0}, userName:{1}, userEmail:{2}"
                        , userid, item.UserName, item.UserEMail), true);
                }
            }
            return mailInfoList;
        }

        // 设置邮件标题
        private string SetMailTitle(SendWarnMessage item)
        {
            string title;
            // Maps FWARNLEVEL "0", "1" and "2" to their level texts; any other value falls back to
            // the level-0 text.
            switch (item["FWARNLEVEL"].ToString())
            {
                case "0":
                    title = ResManager.LoadKDString("提醒", "00215132030033738", SubSystemType.BASE);
                    break;
                case "1":
                    title = ResManager.LoadKDString("警告", "00215132030033739", SubSystemType.BASE);
                    break;
                case "2":
                    title = ResManager.LoadKDString("紧急", "00215132030033740", SubSystemType.BASE);
                    break;
                default:
                    title = ResManager.LoadKDString("提醒", "00215132030033738", SubSystemType.BASE);
                    break;
            }
            // Fills the subject with the level text, the warn solution name and the count of
            // message items on this send item.
            string mailTitle = string.Format(ResManager.LoadKDString("【{0}】监控方案：【{1}】，共有{2}条记录需关注", "00215132030033741", SubSystemType.BASE),
                title, this.ParsingContext.WarnSolutionDynamicData["Name"].ToString(), item.WarnMessageItems.Count);
            return mailTitle;
        }

        
        // 发送邮件
        private void SendMailMessage(MailWarnMessageInfo mailMsgInfo, ResultInfo<WarnEnums.ExecuteStatus> result)
        {
            try
            {
                // The service is resolved on every call with this.Context rather than the ctx
                // passed to Send.
                ISendMailService sendMailSrv = ServiceFactory.GetService<ISendMailService>(this.Context);
                sendMailSrv.SendMailMessage(this.Context, mailMsgInfo);
            }
            catch (System.Exception ex)
            {
                Logger.Error("BAS", string.Format("业务监控发送邮件异常：{0}", ex.ToString()), ex);
                result.Successful = false;
                return;
            }
        }
        #endregion UseFunction
    }
}
