/*
 * Evaluates real-time warning rules against a batch of business object data and sends warning
 * messages for the rules whose conditions hold. Parse loads the object type's rules from a cache,
 * falling back to WarnRuleReader on a miss. It keeps the rules bound to the current operation code
 * and event, clears earlier execution records for their solutions, and hands them to ParseByRule.
 * ParseByRule runs each rule through the IRuleParser, sends a message through SendWarnMessage and
 * SetMessageReceiver when it warns, and queues an execution record for each outcome. Execution
 * records are written on a background worker, so failures there are only logged and do not reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Kingdee.BOS;
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.RealTimeWarn.Log;
using Kingdee.BOS.App.Core.RealTimeWarn.Writer;
using Kingdee.BOS.App.Core.RealTimeWarn.Reader;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Contracts.MessageSet;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.Core.MessageCenter.Messageset;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnParserBatch : IWarnParser
    {
        public WarnParseResult Parse(Context ctx, WarnParseInfo warnParseInfo)
        {
            WarnParseResult result = new WarnParseResult();
            result.IsWarning = false;
            result.WarnMessageInfo = new List<WarnMessageInfo>();
            // The cache is keyed by the object type. A null from GetRules means nothing is cached
            // yet, so the rules are read and stored for later calls. An empty list counts as
            // cached and leads straight to the early return below.
            Cache.WarnObjectDataCache objectRuleCache = new Cache.WarnObjectDataCache(ctx, warnParseInfo.ObjectTypeId);
            List<RealTimeWarnRule> rules = objectRuleCache.GetRules();
            if (rules == null)
            {
                WarnRuleReader objectRuleReader = new WarnRuleReader(ctx);
                rules = objectRuleReader.GetRuleDetails(warnParseInfo.ObjectTypeId);
                objectRuleCache.SetRules(rules);
            }
            if (ListUtils.IsEmpty(rules))
            {
                LogHelper.Debug("the object warn rule is empty.objecttypeid:{0}", warnParseInfo.ObjectTypeId);
                return result;
            }
            List<RealTimeWarnRule> matchOperationRules = new List<RealTimeWarnRule>();
            List<RealTimeWarnRule> matchOperationCodeRules = new List<RealTimeWarnRule>();
            // A rule takes part only when its OperationCodes contain the current code and its
            // OperationEvent equals the current event. Rules without operation codes are skipped
            // and get no record. A rule whose codes match but whose event differs also gets no
            // record, because it was just added to matchOperationCodeRules. Only rules whose codes
            // miss are recorded as NotEventRule. Example: codes {Save} with event Before; a
            // Save/After call records nothing, while an Audit call records NotEventRule.
            foreach (var rule in rules)
            {
                if (ListUtils.IsEmpty(rule.OperationCodes)) { continue; }
                if (rule.OperationCodes.Contains(warnParseInfo.OperationCode))
                {
                    matchOperationCodeRules.Add(rule);
                }
                if (rule.OperationCodes.Contains(warnParseInfo.OperationCode)
                    && rule.OperationEvent == warnParseInfo.OperationEvent)
                {
                    matchOperationRules.Add(rule);
                }
                else if (!matchOperationCodeRules.Exists(x => x.RuleId == rule.RuleId)){
                    RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.NotEventRule);
                }
            }
            if (ListUtils.IsEmpty(matchOperationRules))
            {
                LogHelper.Debug("the object warn rule is empty.objecttypeid:{0},opercatio code:{1}", warnParseInfo.ObjectTypeId, warnParseInfo.OperationCode);
                return result;
            }
            //先删除之前执行方案的情况记录
            DeleteExecution(ctx, matchOperationRules);
            //根据规则进行分析
            List<RuleParserResult> ruleParseResults = ParseByRule(ctx, warnParseInfo, matchOperationRules);
            // IsWarning is an OR over all rule results. Levle is overwritten each time, so it
            // holds the level of the last result in rule order, whether or not that rule warned.
            // One WarnMessageInfo is added per message item send result, tagged with the matched
            // rule's name.
            foreach (var ruleParseReuslt in ruleParseResults)
            {
                result.IsWarning = result.IsWarning || ruleParseReuslt.IsWarning;
                result.Levle = ruleParseReuslt.Levle;
                RealTimeWarnRule matchRule = matchOperationRules.FirstOrDefault(c => c.RuleId == ruleParseReuslt.RuleId);
                if (ruleParseReuslt.SendMsgResult != null && ruleParseReuslt.SendMsgResult.MessageItemSendResults != null)
                {
                    foreach (var sendResult in ruleParseReuslt.SendMsgResult.MessageItemSendResults)
                    {
                        result.WarnMessageInfo.Add(new WarnMessageInfo()
                        {
                            MessageId = sendResult.Id,
                            WarnData = warnParseInfo.WarnData,
                            RuleName = matchRule.RuleName,
                        });
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// 根据预警规则进行分析
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnParseInfo"></param>
        /// <param name="rules"></param>
        /// <returns></returns>
        protected List<RuleParserResult> ParseByRule(Context ctx, WarnParseInfo warnParseInfo,
         List<RealTimeWarnRule> rules)
        {
            List<RuleParserResult> result = new List<RuleParserResult>();
            WarnRuleParserFactory ruleParserFactory = new WarnRuleParserFactory();
            IRuleParser parser = ruleParserFactory.Create();

            // Without a parser, no rule is evaluated or recorded, and an empty list is returned.
            if (parser == null)
            {
                return result;
            }
            foreach (RealTimeWarnRule rule in rules)
            {
                // Each rule is parsed with its own WarnRuleParseInfo, all sharing the same warn
                // data and object type.
                WarnRuleParseInfo ruleParserInfo = new WarnRuleParseInfo()
                {
                    ObjectTypeId = warnParseInfo.ObjectTypeId,
                    WarnData = warnParseInfo.WarnData,
                    WarnRule = rule
                }; // for each rule to parse
                RuleParserResult ruleParserResult = parser.Parse(ctx, ruleParserInfo);
                
                if (ruleParserResult.IsWarning)
                {
                    // A failure while building or sending the message is caught here so the
                    // remaining rules still run. Examples are a non-numeric rule Level or a parse
                    // info that is not a BatchWarnParseInfo. The recorded text starts with "Send
                    // Message Error", which RecordRTWarnExecuteRst checks to mark the whole
                    // execution as failed.
                    try
                    {
                        this.SendWarnMessage(ctx, warnParseInfo, rule, ruleParserResult);
                        RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.SendMessage);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("BAS", string.Format("Send Message Error:{0}", ex.Message), ex);
                        RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.SendMessageError, "Send Message Error:" + ex.Message);
                    }

                }else
                {
                    RecordRTWarnExecuteRst(ctx, warnParseInfo, rule, RuleExecuteStatus.NotCondition);
                }

                // Every result is returned, warning or not, so Parse can aggregate them.
                result.Add(ruleParserResult);
            }

            return result;
        }

        /// <summary>
        /// 发送预警消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnParseInfo"></param>
        /// <param name="rule"></param>
        /// <param name="ruleResult"></param>
        private void SendWarnMessage(Context ctx, WarnParseInfo warnParseInfo,
            RealTimeWarnRule rule, RuleParserResult ruleResult)
        {
            IMessageSendService msgService = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<IMessageSendService>(ctx);
            BatchObjectMessageSendInfo sendMsgInfo = new BatchObjectMessageSendInfo();
            // warnParseInfo must be a BatchWarnParseInfo. With the as cast, any other type yields
            // null and the next line throws.
            var batchParseInfo = warnParseInfo as BatchWarnParseInfo;
            var dyObjectDatas = batchParseInfo.DyObjDatas;
            WarnMessageTemplate template = new WarnMessageTemplate();
            string pkValue = string.Empty;
            // Only the first template is used. With none, the defaults of a new
            // WarnMessageTemplate apply.
            if (rule.WarnMessageTemplates != null && rule.WarnMessageTemplates.Count > 0)
            {
                template = rule.WarnMessageTemplates[0];
            }
            // PkId comes from the Id field of the warn data row when that row is a DynamicObject
            // that has one. Otherwise PkId stays empty, while PkIds still carries the batch keys.
            DynamicObject dataObj = warnParseInfo.WarnData.Row as DynamicObject;
            if (dataObj != null && DynamicObjectUtils.Contains(dataObj, "Id"))
            {
                pkValue = ObjectUtils.GetString(dataObj["Id"]);
            }
            sendMsgInfo.PkIds = batchParseInfo.PkIds;
            sendMsgInfo.ObjectTypeId = warnParseInfo.ObjectTypeId;
            sendMsgInfo.PkId = pkValue;
            sendMsgInfo.Channels = template.Channels.ToArray();
            // Int32.Parse throws on a Level that is not an integer, which ParseByRule records as a
            // send error.
            sendMsgInfo.Level = Int32.Parse(rule.Level);
            sendMsgInfo.MessageChannel = 1;
            sendMsgInfo.MessageTemplateId = template.TemplateId;
            sendMsgInfo.MsgType = 2;
            sendMsgInfo.ReceiverTemplateId = template.ReceiverId;
            sendMsgInfo.SenderId = ctx.UserId;
            sendMsgInfo.SourceNumber = "SYS_XXLY09";

            // For a View event the current user is set as the explicit receiver. The receivers
            // resolved by SetMessageReceiver are added after this.
            if (rule.OperationEvent == WarnOperationEvent.View)
            {
                sendMsgInfo.ReceiverIds = new long[] { ctx.UserId };
            }
            // ObjectTypeId must already be set here, because SetMessageReceiver looks up the form
            // metadata with it.
            SetMessageReceiver(ctx, sendMsgInfo, dyObjectDatas);
            msgService.AsyncSendBatchObjectMessage(ctx, sendMsgInfo);
        }

        /// <summary>
        /// 设置消息接收者
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sendMsgInfo"></param>
        /// <param name="dyObjectDatas"></param>
        private void SetMessageReceiver(Context ctx, ObjectMessageSendInfo sendMsgInfo, DynamicObject[] dyObjectDatas)
        {
            IMessageReceiverService receiverService = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<IMessageReceiverService>(ctx);
            var businessFormMeta = RealTimeWarnUtils.GetBusinessFormMeta(ctx, sendMsgInfo.ObjectTypeId);
            // Receivers are resolved by the message center from the send info, the batch data
            // objects and the object type's business metadata. They are then added as user, mobile
            // and mail receivers, in that order.
            MsgSetReceiveInfo msgSetReceiveInfo = receiverService.GetMessageReceiverInfos(ctx, sendMsgInfo, dyObjectDatas, businessFormMeta.BusinessInfo);
            foreach (long userId in msgSetReceiveInfo.UserIds)
            {
                var userReceiver = new Kingdee.BOS.MessageCenter.Model.Receiver.UserMessageReceiver();
                userReceiver.UserId = userId;
                sendMsgInfo.AddMessageReceiver(userReceiver);
            }
            foreach (string phone in msgSetReceiveInfo.PhoneNums)
            {
                var mobileReceiver = new Kingdee.BOS.MessageCenter.Model.Receiver.MobileMessageReceiver();
                mobileReceiver.Phone = phone;
                sendMsgInfo.AddMessageReceiver(mobileReceiver);
            }
            foreach (string emailAdd in msgSetReceiveInfo.EmailAdds)
            {
                var mailReceiver = new Kingdee.BOS.MessageCenter.Model.Receiver.MailMessageReceiver();
                mailReceiver.MailAddress = emailAdd;
                sendMsgInfo.AddMessageReceiver(mailReceiver);
            }
        }

        /// <summary>
        /// Removes prior execution records for the solutions behind the matched rules, passing each
        /// SolutionNo once; for example, rules in solutions A, A and B delete for [A, B]. Errors
        /// are logged and swallowed, so parsing still goes on.
        /// </summary>
        private void DeleteExecution(Context ctx, List<RealTimeWarnRule> rules) {
            //删除执行情况
            try {
                List<string> solutionNos = new List<string>();
                foreach (RealTimeWarnRule oneRule in rules) {
                    if (!solutionNos.Contains(oneRule.SolutionNo)) {
                        solutionNos.Add(oneRule.SolutionNo);
                    }
                }
                WarnExecuteWriter warnExecuteWriter = new WarnExecuteWriter(ctx);
                warnExecuteWriter.DeleteExecution(solutionNos);
            } catch (Exception ex) {
                Logger.Error("BAS", string.Format("删除预警方案的执行情况记录异常：{0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Builds one execution record with a single detail line for a rule and queues it on
        /// MainWorker, so the call returns before anything is written. The completion callback does
        /// nothing, and exceptions inside the task are only logged.
        /// </summary>
        private void RecordRTWarnExecuteRst(Context ctx, WarnParseInfo warnParseInfo, RealTimeWarnRule rule, RuleExecuteStatus sendStatus, string message = null) {
            //记录预警方案执行情况
            MainWorker.QuequeTask(
                delegate {
                    try {
                        int userId = 0;
                        // The long user id goes through a string into an int. A value outside int
                        // range fails TryParse and leaves Executor at 0; for example, 100 gives
                        // 100, but 3000000000 gives 0.
                        int.TryParse(ObjectUtils.GetString(ctx.UserId), out userId);
                        WarnExecuteResult warnExecuteResult = new WarnExecuteResult() {
                            BillNo = rule.SolutionNo,
                            Name = rule.SolutionName,
                            ObjectTypeId = warnParseInfo.ObjectTypeId,
                            ExecuteStatus = "0",
                            ExecuteTime = DateTime.Now,
                            Executor = userId,
                            ExecuteResultDetail = new List<WarnExecuteRstDetail>()
                        };
                        // A rule without any message template throws here, and the catch below
                        // drops the record after logging. Channels are joined with commas, so [1,
                        // 3] becomes "1,3".
                        var channels = rule.WarnMessageTemplates[0].Channels;
                        string channelStr = string.Join<int>(",", channels.ToArray());
                        WarnExecuteRstDetail warnExecuteRstDetail = new WarnExecuteRstDetail() {
                            RuleId = rule.RuleId,
                            WarnLevel = rule.Level,
                            MessageChannel = channelStr
                        };
                        // ExecuteStatus stays "0" except for a send error whose message starts
                        // with "Send Message Error", which sets it to "1" and copies the message
                        // to ExecuteInfo. NotCondition and NotEventRule store the same SendStatus
                        // code as SendMessageError; only their Description tells them apart.
                        switch (sendStatus) {
                            case RuleExecuteStatus.SendMessage:
                                warnExecuteRstDetail.Description = ResManager.LoadKDString("已触发规则绑定操作并满足发送条件", "0151515155404030039539", SubSystemType.BOTP);
                                warnExecuteRstDetail.SendStatus = ObjectUtils.GetString((int)RuleExecuteStatus.SendMessage);
                                break;
                            case RuleExecuteStatus.SendMessageError:
                                // A send error with no message leaves Description unset.
                                if (message != null) {
                                    warnExecuteRstDetail.Description = message;
                                    if (message.StartsWith("Send Message Error")) {
                                        warnExecuteResult.ExecuteStatus = "1";
                                        warnExecuteResult.ExecuteInfo = message;
                                    }
                                }
                                warnExecuteRstDetail.SendStatus = ObjectUtils.GetString((int)RuleExecuteStatus.SendMessageError);
                                break;
                            case RuleExecuteStatus.NotCondition:
                                warnExecuteRstDetail.Description = ResManager.LoadKDString("已触发规则绑定操作但不满足发送条件", "0151515155404030039541", SubSystemType.BOTP);
                                warnExecuteRstDetail.SendStatus = ObjectUtils.GetString((int)RuleExecuteStatus.SendMessageError);
                                break;
                            case RuleExecuteStatus.NotEventRule:
                                warnExecuteRstDetail.Description = ResManager.LoadKDString("未触发规则绑定操作", "0151515155404030039540", SubSystemType.BOTP);
                                warnExecuteRstDetail.SendStatus = ObjectUtils.GetString((int)RuleExecuteStatus.SendMessageError);
                                break;
                        }

                        warnExecuteResult.ExecuteResultDetail.Add(warnExecuteRstDetail);
                        WarnExecuteWriter warnExecuteWriter = new WarnExecuteWriter(ctx);
                        warnExecuteWriter.RecordRTWarnExeRst(warnExecuteResult);
                    } catch (Exception ex) {
                        Logger.Error("BAS", string.Format("记录预警方案执行情况异常：{0}", ex.Message), ex);
                    }
                },
                delegate(AsynResult ar) {
                }
            );
        }


        /// <summary>
        /// 获取消息接受者的用户id
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="receiverTemplateId"></param>
        /// <returns></returns>
        public long[] GetRecevierIds(Context ctx, string receiverTemplateId)
        {
            // Returns the receivers from the receiver template plus the current user, with
            // duplicates removed in first-seen order. For example, template ids [5, 7, 5] with
            // current user 7 give [5, 7], and an empty template id gives just the current user.
            List<long> recevierIds = new List<long>();
            long[] defaultRecevierIds = new long[] { ctx.UserId };
            if (!StringUtils.IsEmpty(receiverTemplateId))
            {
                IMessageSetService messageSetService = Kingdee.BOS.Contracts.ServiceFactory.GetService<IMessageSetService>(ctx);
                List<long> msgReceiverIds = messageSetService.GetReceiverUserIdById(ctx, receiverTemplateId);
                // An empty lookup is only logged, so the current user is still returned.
                if (ListUtils.IsEmpty(msgReceiverIds))
                {
                    LogHelper.Debug("get recevier ids by template id is empty.id:" + receiverTemplateId);
                }
                else
                {
                    recevierIds.AddRange(msgReceiverIds);
                }
            }
            recevierIds.AddRange(defaultRecevierIds); // add the current userid ,the current userid cannot empty
            return recevierIds.Distinct().ToArray();
        }
    }
}
