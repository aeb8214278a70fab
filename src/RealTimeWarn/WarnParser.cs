/*
 * Runs the real-time warning rules of one business object type for one operation and sends
 * messages for the rules whose conditions hold. Parse gets the type's rules from a cache, reading
 * and storing them on a miss. It keeps only the rules bound to the current operation code and
 * event, clears the earlier execution records of their solutions, and passes them to ParseByRule.
 * ParseByRule evaluates each rule, sends a message through SendWarnMessage when the rule warns,
 * and queues an execution record for each outcome on a background worker. Parse then merges the
 * per-rule results into one WarnParseResult of warning flag, level and sent message ids.
 */
using Kingdee.BOS.App.Core.RealTimeWarn;
using Kingdee.BOS.App.Core.RealTimeWarn.Cache;
using Kingdee.BOS.App.Core.RealTimeWarn.Log;
using Kingdee.BOS.App.Core.RealTimeWarn.Reader;
using Kingdee.BOS.App.Core.RealTimeWarn.Writer;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.MessageSet;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.MessageCenter.Messageset;
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Log;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.MessageCenter.Model.Receiver;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.KDThread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// The class has no fields, so each call builds its own cache, reader, writers and services
    /// from the given context.
    /// </summary>
    public class WarnParser : IWarnParser
    {
        /// <summary>
        /// 执行预警
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnParseInfo"></param>
        /// <returns></returns>
        public WarnParseResult Parse(Context ctx, WarnParseInfo warnParseInfo)
        {
            // The result starts as not warning with an empty message list, so every early return
            // still hands callers a non-null list.
            WarnParseResult warnResult = new WarnParseResult();
            warnResult.IsWarning = false;
            warnResult.WarnMessageInfo = new List<WarnMessageInfo>();
            // The cache is built per object type; a null from GetRules means nothing is cached,
            // and then the rules read from the database are stored back for later calls.
            WarnObjectDataCache cache = new WarnObjectDataCache(ctx, warnParseInfo.ObjectTypeId);
            List<RealTimeWarnRule> rules = cache.GetRules();
            if (rules == null)
            {
                WarnRuleReader reader = new WarnRuleReader(ctx);
                rules = reader.GetRuleDetails(warnParseInfo.ObjectTypeId);
                cache.SetRules(rules);
            }
            // A null or an empty rule list both end here with the default non-warning result.
            if (ListUtils.IsEmpty<RealTimeWarnRule>(rules))
            {
                LogHelper.Debug("the object warn rule is empty.objecttypeid:{0}", new object[]
                {
                    warnParseInfo.ObjectTypeId
                });
                return warnResult;
            }
            // matchedRules needs both the operation code and the event to match, while
            // operationRules needs only the code; the second list is used just to tell which
            // unmatched rules to record.
            List<RealTimeWarnRule> matchedRules = new List<RealTimeWarnRule>();
            List<RealTimeWarnRule> operationRules = new List<RealTimeWarnRule>();
            foreach (RealTimeWarnRule rule in rules)
            {
                // Rules with no operation codes are neither evaluated nor recorded.
                if (!ListUtils.IsEmpty<string>(rule.OperationCodes))
                {
                    if (rule.OperationCodes.Contains(warnParseInfo.OperationCode))
                    {
                        operationRules.Add(rule);
                    }
                    // Example: a rule bound to codes Save and Submit with event Add, checked on
                    // Save with event Upd, lands in operationRules but not in matchedRules.
                    if (rule.OperationCodes.Contains(warnParseInfo.OperationCode) && rule.OperationEvent == warnParseInfo.OperationEvent)
                    {
                        matchedRules.Add(rule);
                    }
                    else
                    {
                        // A rule bound to this operation but to a different event is in operationRules, so
                        // it is skipped without a record. Only rules not bound to this operation
                        // at all get a NOSignRule record.
                        if (!operationRules.Exists((RealTimeWarnRule x) => x.RuleId == rule.RuleId))
                        {
                            this.RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.NOSignRule, null);
                        }
                    }
                }
            }
            // Rules exist but none fits this code and event, so no execution records are cleared
            // and nothing is sent.
            if (ListUtils.IsEmpty<RealTimeWarnRule>(matchedRules))
            {
                LogHelper.Debug("the object warn rule is empty.objecttypeid:{0},opercatio code:{1}", new object[]
                {
                    warnParseInfo.ObjectTypeId,
                    warnParseInfo.OperationCode
                });
                return warnResult;
            }
            // Old records of the matched solutions are cleared before ParseByRule queues the new
            // ones for them.
            DeleteExecution(ctx, matchedRules);
            List<RuleParserResult> ruleResults = this.ParseByRule(ctx, warnParseInfo, matchedRules);
            foreach (RuleParserResult ruleParseReuslt in ruleResults)
            {
                // IsWarning is an OR over all rules, but Levle is overwritten on each pass, so it
                // ends as the level of the last rule result in the list.
                warnResult.IsWarning = (warnResult.IsWarning || ruleParseReuslt.IsWarning);
                warnResult.Levle = ruleParseReuslt.Levle;
                // The rule is looked up by RuleId only to copy its name into each message entry.
                RealTimeWarnRule tempRule = matchedRules.FirstOrDefault((RealTimeWarnRule c) => c.RuleId == ruleParseReuslt.RuleId);
                // SendWarnMessage assigns SendMsgResult only for Add-event rules, so only those
                // can add entries here.
                if (ruleParseReuslt.SendMsgResult != null && ruleParseReuslt.SendMsgResult.MessageItemSendResults != null)
                {
                    foreach (MessageItemSendResultInfo sendResult in ruleParseReuslt.SendMsgResult.MessageItemSendResults)
                    {
                        // One entry is added per sent message item, and all of them share the same
                        // WarnData.
                        warnResult.WarnMessageInfo.Add(new WarnMessageInfo
                        {
                            MessageId = sendResult.Id,
                            WarnData = warnParseInfo.WarnData,
                            RuleName = tempRule.RuleName
                        });
                    }
                }
            }
            return warnResult;
        }
        /// <summary>
        /// 方案执行的前置处理方法，删除已存在的方案执行记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="rules"></param>
        private void DeleteExecution(Context ctx, List<RealTimeWarnRule> rules)
        {
            // Any failure is logged and swallowed, so the warning run goes on even if the old
            // records stay.
            try
            {
                // Several rules can belong to one solution, so solution numbers are collected
                // without duplicates before the single delete call.
                List<string> slnNos = new List<string>();
                foreach (var rule in rules)
                {
                    if (!slnNos.Contains(rule.SolutionNo))
                    {
                        slnNos.Add(rule.SolutionNo);
                    }
                }
                WarnExecuteWriter executionwriter = new WarnExecuteWriter(ctx);
                executionwriter.DeleteExecution(slnNos);
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("BAS", String.Format("删除预警方案的执行情况记录异常：{0}", ex.Message), ex);
            }
        }
        /// <summary>
        /// 记录预警方案执行时的状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnParseInfo"></param>
        /// <param name="rule"></param>
        /// <param name="sendStatus"></param>
        /// <param name="message"></param>
        private void RecordRTWarnExecuteRst(Context ctx, WarnParseInfo warnParseInfo, RealTimeWarnRule rule, RuleExecuteStatus sendStatus, string message = null)
        {
            // The record is written on a queued background task and this method returns at once;
            // the completion callback is empty, so errors inside are only logged.
            KDThread.MainWorker.QuequeTask(new Action(delegate () {
                try
                {
                    // The user id goes through its string form; if parsing fails, the executor
                    // stays 0.
                    int curUserID = 0;
                    int.TryParse(ObjectUtils.GetString(ctx.UserId), out curUserID);

                    WarnExecuteResult warnExecRst = new WarnExecuteResult();
                    warnExecRst.BillNo = rule.SolutionNo;
                    warnExecRst.Name = rule.SolutionName;
                    warnExecRst.ObjectTypeId = warnParseInfo.ObjectTypeId;
                    // The solution status stays "0" in every case except a Fail whose message
                    // starts with "Send Message Error".
                    warnExecRst.ExecuteStatus = "0";    //执行成功，预警级别将记录到具体规则的详情中
                    warnExecRst.ExecuteTime = DateTime.Now;
                    warnExecRst.Executor = curUserID;
                    warnExecRst.ExecuteResultDetail = new List<WarnExecuteRstDetail>();
                    // The channel list of the rule's first template is joined with commas, for
                    // example channels 1 and 3 become "1,3".
                    List<int> channelLis = rule.WarnMessageTemplates[0].Channels;
                    string channelStr = string.Join(",", channelLis.ToArray());

                    WarnExecuteRstDetail ruleExecRst = new WarnExecuteRstDetail();
                    ruleExecRst.RuleId = rule.RuleId;
                    ruleExecRst.WarnLevel = rule.Level;
                    ruleExecRst.MessageChannel = channelStr;
                    // SendStatus is "0" only for Success; each other status writes "1".
                    switch (sendStatus)
                    {
                        case RuleExecuteStatus.Success:
                            ruleExecRst.Description = ResManager.LoadKDString("已触发规则绑定操作并满足发送条件", "0151515155404030039539", SubSystemType.SM);
                            ruleExecRst.SendStatus = ObjectUtils.GetString(0);
                            break;
                        case RuleExecuteStatus.Fail:
                            // A Fail with no message leaves the detail's Description unset.
                            if(message != null)
                            {
                                ruleExecRst.Description = message;
                                //发送失败的情况，方案的执行记录状态也应该置为失败的状态
                                if (message.StartsWith("Send Message Error"))
                                {
                                    warnExecRst.ExecuteStatus = "1";
                                    warnExecRst.ExecuteInfo = message;
                                }            
                            }
                            ruleExecRst.SendStatus = ObjectUtils.GetString(1);
                            break;
                        case RuleExecuteStatus.NotSatisfyRule:
                            ruleExecRst.Description = ResManager.LoadKDString("已触发规则绑定操作但不满足发送条件", "0151515155404030039541", SubSystemType.SM);
                            ruleExecRst.SendStatus = ObjectUtils.GetString(1);
                            break;
                        case RuleExecuteStatus.NOSignRule:
                            ruleExecRst.Description = ResManager.LoadKDString("未触发规则绑定操作", "0151515155404030039540", SubSystemType.SM);
                            ruleExecRst.SendStatus = ObjectUtils.GetString(1);
                            break;
                    }
                    // Each written record carries exactly one detail, for the one rule it was
                    // called with.
                    warnExecRst.ExecuteResultDetail.Add(ruleExecRst);

                    WarnExecuteWriter writer = new WarnExecuteWriter(ctx);
                    writer.RecordRTWarnExeRst(warnExecRst);

                }
                catch (Exception ex)
                {
                    Kingdee.BOS.Log.Logger.Error("BAS", String.Format("记录预警方案执行情况异常：{0}", ex.Message), ex);
                }
            }), new Action<AsynResult>(delegate (AsynResult ar) {
            }));
        }

        /// <summary>
        /// 根据构件的执行参数解析并发送消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnParseInfo"></param>
        /// <returns></returns>
        protected List<RuleParserResult> ParseByRule(Context ctx, WarnParseInfo warnParseInfo, List<RealTimeWarnRule> rules)
        {
            // If the factory gives no parser, an empty list comes back and Parse reports no
            // warning and no messages.
            List<RuleParserResult> parseReuslt = new List<RuleParserResult>();
            WarnRuleParserFactory warnRuleParserFactory = new WarnRuleParserFactory();
            IRuleParser ruleParser = warnRuleParserFactory.Create();
            List<string> recevierIds = new List<string>();
            if (ruleParser == null)
            {
                return parseReuslt;
            }
            foreach (var rule in rules)
            {
                // Each rule gets its own parse info; the object type and the warn data are shared
                // by all.
                WarnRuleParseInfo detailParseInfo = new WarnRuleParseInfo
                {
                    ObjectTypeId = warnParseInfo.ObjectTypeId,
                    WarnData = warnParseInfo.WarnData,
                    WarnRule = rule
                };

                var result = ruleParser.Parse(ctx, detailParseInfo);
                if (result.IsWarning)
                {
                    MessageSendResultInfo sendResult;
                    // An exception while sending becomes a result holding the exception message,
                    // so the rule still gets a record and the loop goes on to the next rule.
                    try
                    {
                        sendResult = this.SendWarnMessage(ctx, warnParseInfo, rule, result);
                    }
                    catch (Exception ex)
                    {
                        sendResult = new MessageSendResultInfo { Message = ex.Message };
                    }
                    //有满足条件且成功发送的消息，记录到预警方案的执行结果中
                    if (sendResult.IsSuccessed)
                    {
                        this.RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.Success);
                    }else
                    {
                        this.RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.Fail, sendResult.Message);
                    }
                }
                else
                {
                    // Rules that do not warn send nothing and are recorded as not meeting the
                    // condition.
                    this.RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.NotSatisfyRule);
                }
                // Every rule's result is returned, whether it warned or not, so Parse sees all of
                // them.
                parseReuslt.Add(result);
            }
            return parseReuslt;
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="rule"></param>
        /// <param name="ruleResult"></param>
        /// <returns></returns>
        private MessageSendResultInfo SendWarnMessage(Context ctx, WarnParseInfo warnParseInfo, RealTimeWarnRule rule, RuleParserResult ruleResult)
        {
            IMessageSendService messageSendSrv = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<IMessageSendService>(ctx);
            var sendMsgInfo = new ObjectMessageSendInfo();
            var tpl = new WarnMessageTemplate();
            ResultInfo resultInfo = new ResultInfo();
            var sendResult = new MessageSendResultInfo();
            string pkValue = string.Empty;
            // A rule without templates keeps the empty default template created above.
            if (rule.WarnMessageTemplates != null && rule.WarnMessageTemplates.Count > 0)
            {
                tpl = rule.WarnMessageTemplates[0];
            }

            // The primary key comes from the row's "Id" property when the row is a DynamicObject
            // that has it; otherwise PkId stays empty.
            var dyObj = warnParseInfo.WarnData.Row as DynamicObject;
            if(dyObj != null && DynamicObjectUtils.Contains(dyObj,"Id"))
            {
                pkValue = ObjectUtils.GetString(dyObj["Id"]);
            }

            sendMsgInfo.ObjectTypeId = warnParseInfo.ObjectTypeId;
            sendMsgInfo.PkId = pkValue;
            sendMsgInfo.Channels = tpl.Channels.ToArray();  
            // A Level that is not an integer throws here, and ParseByRule's catch turns that into
            // a failed send.
            sendMsgInfo.Level = int.Parse(rule.Level);
            sendMsgInfo.MessageChannel = 1;
            sendMsgInfo.MessageTemplateId = tpl.TemplateId;   
            sendMsgInfo.MsgType = 2;
            sendMsgInfo.ReceiverTemplateId = tpl.ReceiverId;
            sendMsgInfo.SenderId = ctx.UserId;
            sendMsgInfo.SourceNumber = "SYS_XXLY09";

            // Receivers are resolved after ObjectTypeId and PkId are set, because
            // SetMessageReceiver reads both.
            this.SetMessageReceiver(ctx, sendMsgInfo);

            // For Add the explicit receiver ids are set to the current user alone and the result
            // is kept on the rule result; for Upd the message goes out with only the receivers
            // added above and is not kept there.
            if (rule.OperationEvent == WarnOperationEvent.Add)
            {
                sendMsgInfo.ReceiverIds = new long[] { ctx.UserId };
                sendResult = messageSendSrv.SendObjectMessage(ctx, sendMsgInfo);

                // The second assignment replaces the fresh object, so the rule result ends up
                // holding the send service's result.
                ruleResult.SendMsgResult = new MessageSendResultInfo();
                ruleResult.SendMsgResult = sendResult;
            }
            if (rule.OperationEvent == WarnOperationEvent.Upd)
            {
                sendResult = messageSendSrv.SendObjectMessage(ctx, sendMsgInfo);
            }
            // For events other than Add and Upd nothing is sent and the empty result created above
            // is returned.
            return sendResult;
        }
        /// <summary>
        /// 设置消息接收者
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sendMsgInfo"></param>
        private void SetMessageReceiver(Context ctx, ObjectMessageSendInfo sendMsgInfo)
        {
            // The business record is loaded by the object type's metadata and PkId, and the
            // receiver service resolves users, phones and mail addresses from it and the send
            // info.
            IMessageReceiverService msgReceiverSrv = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<IMessageReceiverService>(ctx);
            var formMeta = RealTimeWarnUtils.GetBusinessFormMeta(ctx, sendMsgInfo.ObjectTypeId);
            var entityObj = RealTimeWarnUtils.GetBusinessData(ctx, formMeta.BusinessInfo, sendMsgInfo.PkId);
            var receiverResut = msgReceiverSrv.GetMessageReceiverInfo(ctx, sendMsgInfo, entityObj, formMeta.BusinessInfo);

            // Each user id, phone number and mail address becomes one receiver of its own kind on
            // the send info.
            foreach (var itor in receiverResut.UserIds)
            {
                var receiverInfo = new UserMessageReceiver();
                receiverInfo.UserId = itor;
                sendMsgInfo.AddMessageReceiver(receiverInfo);
            }
            foreach (var itor in receiverResut.PhoneNums)
            {
                var receiverInfo = new MobileMessageReceiver();
                receiverInfo.Phone = itor;
                sendMsgInfo.AddMessageReceiver(receiverInfo);
            }
            foreach (var itor in receiverResut.EmailAdds)
            {
                var receiverInfo = new MailMessageReceiver();
                receiverInfo.MailAddress = itor;
                sendMsgInfo.AddMessageReceiver(receiverInfo);
            }
        }

        /// <summary>
        /// 根据消息接收模板获取接收用户，并包含当前用户
        /// </summary>
        public long[] GetRecevierIds(Context ctx,string receiverTemplateId)
        {
            // Users from the receiver template come first and the current user is always appended.
            List<long> recevierIds = new List<long>();
            long[] recevierIdsForThisModel = new long[] { ctx.UserId };
            // With an empty template id the result is just the current user.
            if (!StringUtils.IsEmpty(receiverTemplateId))
            {
                IMessageSetService messageSetService = Kingdee.BOS.Contracts.ServiceFactory.GetService<IMessageSetService>(ctx);
                var userIds = messageSetService.GetReceiverUserIdById(ctx, receiverTemplateId);
                // An empty template result is only logged, so the current user still receives the
                // message.
                if (ListUtils.IsEmpty<long>(userIds))
                {
                    LogHelper.Debug("get recevier ids by template id is empty.id:" + receiverTemplateId);
                }
                else
                {
                    recevierIds.AddRange(userIds);
                }
            }
            recevierIds.AddRange(recevierIdsForThisModel);
            // Distinct drops repeats, for example template users 5 and 7 with current user 7 give
            // 5, 7.
            return recevierIds.Distinct().ToArray();
        }
    }
}
