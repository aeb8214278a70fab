/*
 * Marked obsolete, this sends a monitoring run's warning messages to a light app by writing
 * summary, group-summary, message and receiver rows through a LightAppRepository. SendMessage is
 * the entry point: it notes the setting's existing summaries, calls SendSummaryMessage and then
 * deletes those old summaries. SendSummaryMessage builds the overall summary and the optional
 * grouping from the setting and hands them to SendByUserCollection, which writes one summary per
 * user with that user's messages under it. All state comes from the ParsingContext, and each
 * message written is also recorded back into its WarnSendMessageCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.App.Core.Warn.Arithmetic;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.App.Core.Warn.Summary;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    [Obsolete("reaplce with LightAppMessageSendHanlder")]
    public class LightAppSendMessgeHanlder
    {
        public ParsingContext ParsingContext { get; private set; }
        public Context Context { get { return this.ParsingContext.Context; } }
        public WarnLightAppSetting WarnLightAppSetting
        {
            get
            {
                return this.ParsingContext.WarnLightAppSetting;
            }
        }

        public WarnLightAppDetialSetting WarnLightAppDetialSetting
        {
            get
            {
                return this.WarnLightAppSetting.WarnLightAppDetialSetting;
            }
        }

        /// <summary>
        /// Uses the user's locale ID when the context has one and otherwise falls back to 2052.
        /// This value selects which localized field name is read.
        /// </summary>
        public int LCID
        {
            get
            {
                if (this.Context.UserLocale != null)
                {
                    return this.Context.UserLocale.LCID;
                }
                return 2052;
            }
        }

        public LightAppSendMessgeHanlder(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
        }

        public void SendMessage()
        {
            // With no light-app setting on the context there is nothing to send, so the method
            // does nothing.
            if (this.ParsingContext.WarnLightAppSetting == null)
            {
                return;
            }
            var lppService = new LightApp.WarnLightAppService();
            // The old summary IDs are read before new ones are written, so the delete below
            // removes only earlier summaries. If sending throws, the old ones are kept.
            List<long> oldSummaryIds = lppService.GetWarnSummaryIdsByLAppSettingId(this.Context, this.ParsingContext.WarnLightAppSetting.Id);
            SendSummaryMessage();
            if (oldSummaryIds.Count > 0)
            {
                lppService.DeleteWarnSummaryByIds(this.Context, oldSummaryIds.ToArray());
            }
        }

        public void SendSummaryMessage()
        {

            //汇总方案                      
            List<WarnVariableField> summaryFields = WarnLightAppSetting.SummaryFields.Where(c => c.IsSum || c.IsCount).Select(c => { return (WarnVariableField)c; }).ToList();
            SummaryArithmetic sumArth = null;
            if (summaryFields.Count > 0)
            {
                sumArth = new SummaryArithmetic(summaryFields);
                sumArth.VariableValueReader = this.ParsingContext.VariableValueReader;
            }

            WarnMessageGroupSummary groupSummary = null;
            
            //分组方案
            if (WarnLightAppDetialSetting.GroupField != null || WarnLightAppDetialSetting.SummaryField != null)
            {
                GroupingArithmetic groupArith = null;
                if (WarnLightAppDetialSetting.GroupField != null)
                {
                    groupArith = new GroupingArithmetic(new List<WarnVariableField>() { WarnLightAppDetialSetting.GroupField });
                    groupArith.MessageItemBusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo;
                    groupArith.VariableValueReader = this.ParsingContext.VariableValueReader;
                }

                //汇总方案
                SummaryArithmetic sumaryArith = null; 
                if (WarnLightAppDetialSetting.SummaryField != null)
                {
                    sumaryArith = new SummaryArithmetic(new List<WarnVariableField>() { WarnLightAppDetialSetting.SummaryField }); 
                    sumaryArith.VariableValueReader = this.ParsingContext.VariableValueReader;
                }

                groupSummary = new WarnMessageGroupSummary(groupArith, sumaryArith);
            }

            SendByUserCollection(sumArth,groupSummary);
        }

        public void SendByUserCollection(SummaryArithmetic summaryArithmetic, WarnMessageGroupSummary msgGroupSummary)
        {
            var userMessageCollection = this.ParsingContext.WarnMessage.UserWarnMessageCollection;
            // One repository serves the whole send, so the Save at the end writes all rows
            // together. Save is only reached if every user is processed without an exception.
            using (LightAppRepository lightAppRepository = new LightAppRepository(this.Context,WarnLightAppSetting.WarnSoluctionId, WarnLightAppSetting))
            {
                //按人发送给应用的消息
                lightAppRepository.CreateSummaryDataCache(userMessageCollection.Count);
                foreach (var userMsg in userMessageCollection)
                {
                    var userId = userMsg.Key;
                    var warnMessageItems = userMsg.Value.GetMessageItems();
                    if (warnMessageItems.Count >= 1)
                    {
                        var content = WarnLightAppSetting.ContentFormat;
                        string sumsResultJson = "{}";
                        //1.计算
                        if (summaryArithmetic != null)
                        {
                            var sumsResult = summaryArithmetic.Sumary(warnMessageItems);
                            sumsResultJson = sumsResult.GetSummaryResultKeyValueJsonString();
                        }

                        //2.写入汇总
                        DataRow newSummaryDataRow = lightAppRepository.AddSummaryResult(sumsResultJson, Context.UserId, content);
                        // The new row's FID is its summary ID and must hold a long, since it is
                        // unboxed directly.
                        long summaryId = (long)newSummaryDataRow["FID"];
                        //2.1写入用户
                        lightAppRepository.AddSummaryResultUser(userId, summaryId);

                        //3.分组汇总
                        if (msgGroupSummary != null)
                        {
                            var warnMsgGroupSumResult = msgGroupSummary.ExcuteSummary(warnMessageItems);
                            // The message-summary cache is sized for each user separately, to that
                            // user's group count.
                            lightAppRepository.CreateMessageSummaryDataCache(warnMsgGroupSumResult.Count);
                            foreach (var gsr in warnMsgGroupSumResult)
                            {
                                //4.写入分组
                                var newMsgSummaryDataRow = AddGroupSummaryResult(lightAppRepository, summaryId, gsr);
                                //5.发送消息
                                SendUserLightAppMessage(userId, summaryId, (long)newMsgSummaryDataRow["FID"], gsr.WarMessageItems, lightAppRepository);
                            }
                        }
                        else//3.2写分组
                        {
                            // Without grouping, one message-summary row with empty group and sum
                            // values holds all of the user's items.
                            var newMsgSummaryDataRow = lightAppRepository.AddMsgSummary(summaryId, string.Empty, string.Empty);
                            SendUserLightAppMessage(userId, summaryId, (long)newMsgSummaryDataRow["FID"], warnMessageItems, lightAppRepository);
                        }
                    }
                }
                lightAppRepository.Save();
            }
        }

        /// <summary>
        /// Summarises all message entities of the warn message once instead of per user. It writes
        /// one summary row, then group or ungrouped message summaries, then links that summary to
        /// every distinct receiver in the send collection, followed by a single Save.
        /// </summary>
        public void SendByWarnMessageCollection(SummaryArithmetic summaryArithmetic, WarnMessageGroupSummary msgGroupSummary)
        {
            /*
             * ① 按照WarnMessage进行汇总或分组
                ② 每条消息单独发送给指定的人员
             * 需要缓存如下数据：
             * WarnMessage
             * 用户数据
             * 个性化消息数据 
             */
            var userMessageCollection = this.ParsingContext.WarnMessage.UserWarnMessageCollection;
            using (LightAppRepository lightAppRepository = new LightAppRepository(this.Context, WarnLightAppSetting.WarnSoluctionId, WarnLightAppSetting))
            {
                List<WarnMessageItem> warnMessageItems = this.ParsingContext.WarnMessage.MessageEntityList;
                var content = WarnLightAppSetting.ContentFormat;
                string sumsResultJson = "{}";
                //1.计算
                if (summaryArithmetic != null)
                {
                    var sumsResult = summaryArithmetic.Sumary(warnMessageItems);
                    sumsResultJson = sumsResult.GetSummaryResultKeyValueJsonString();
                }

                //2.写入汇总
                DataRow newSummaryDataRow = lightAppRepository.AddSummaryResult(sumsResultJson,Context.UserId, content);
                long summaryId = (long)newSummaryDataRow["FID"];

                //3.分组汇总
                if (msgGroupSummary != null)
                {
                    var warnMsgGroupSumResult = msgGroupSummary.ExcuteSummary(warnMessageItems);
                    foreach (var gsr in warnMsgGroupSumResult)
                    {
                        //4.写入分组
                        var newMsgSummaryDataRow = AddGroupSummaryResult(lightAppRepository, summaryId, gsr);
                        //5.发送消息
                        SendLightAppMessage(summaryId, (long)newMsgSummaryDataRow["FID"], gsr.WarMessageItems, lightAppRepository);
                    }
                }
                else//3.2写分组
                {
                    var newMsgSummaryDataRow = lightAppRepository.AddMsgSummary(summaryId, string.Empty, string.Empty);
                    SendLightAppMessage(summaryId, (long)newMsgSummaryDataRow["FID"], warnMessageItems, lightAppRepository);
                }
                //写入用户数据
                List<long> userIds = this.ParsingContext.WarnSendMessageCollection.GetAllWarnUserMsgUserIds().Distinct().ToList();
                lightAppRepository.CreateSummaryUserDataCache(userIds.Count);
                foreach (long userid in userIds)
                {
                    lightAppRepository.AddSummaryResultUser(userid, summaryId);
                }
                lightAppRepository.Save();
            }
        }

        /// <summary>
        /// 预警消息明细发送到应用明细
        /// </summary>
        /// <param name="summaryId"></param>
        /// <param name="msgSummaryId"></param>
        /// <param name="warnMessageItems"></param>
        /// <param name="lightAppRepository"></param>
        public void SendLightAppMessage(long summaryId, long msgSummaryId, List<WarnMessageItem> warnMessageItems, LightAppRepository lightAppRepository)
        {

            //要发送的人需要是所有预警消息的接收者
            WarnSendMessageCollection warnSendMsgCollection = this.ParsingContext.WarnSendMessageCollection;
            lightAppRepository.CreateAppMessageDataCache(warnMessageItems.Count);

            foreach (WarnMessageItem warnMessage in warnMessageItems)
            {
                //所有用户时，此处返回所有用户的UserId
                WarnUserMsgIdDictionary userMsgs = warnSendMsgCollection.GetWarnUserMsgIdDictionary(warnMessage);
                //写入发送缓存(写入多条)
                string contentValue = WarnParserHelper.GetWarnVariableDispalyJsonString(this.ParsingContext.VariableValueReader,
                    warnMessage.WarnRowData, this.WarnLightAppDetialSetting.DisplayFields);
                // contentValue is a JSON string built from the setting's display fields, read from
                // the item's row data.
                var newAppMessageDataRow = lightAppRepository.AddLightAppMessage(summaryId, contentValue);
                //用户不为空时是个性化消息发送的人员
                if (userMsgs.Count >= 1)
                {
                    //预先创建接收者缓存
                    lightAppRepository.CreateMessageRecevierData(userMsgs.Count);
                    lightAppRepository.CreateAppMsgGroupDataCache(userMsgs.Count);
                    //每个用户一条消息,应用消息需要知道对应的预警消息
                    //都是一个用户写一次消息,所以此处只循环用户
                    foreach (var userMsg in userMsgs)
                    {
                        var userId = userMsg.Key;
                        string warnMsgId = string.Empty;
                        if (userMsg.Value.Count > 0)
                        {
                            // Only the user's first warn message ID is stored with the receiver,
                            // and an empty list leaves it as an empty string.
                            warnMsgId = userMsg.Value.FirstOrDefault();
                        }
                        //写入用户
                        lightAppRepository.AddMessageRecevier(userId, (long)newAppMessageDataRow["FMSGID"],
                            (string)warnMsgId);

                        //写入组>用户
                        lightAppRepository.AddUserMessageSummary(userId, summaryId, msgSummaryId, (long)newAppMessageDataRow["FMSGID"]);
                        //维护&状态
                        this.ParsingContext.WarnSendMessageCollection.AddLightAppWarnMessage(warnMessage, userId, (long)newAppMessageDataRow["FMSGID"]);
                    }
                }
            }
        }

        /// <summary>
        /// Single-user form used by SendByUserCollection: every item goes to userId alone. The
        /// three caches are sized to the item count up front because each item adds exactly one row
        /// of each kind.
        /// </summary>
        public void SendUserLightAppMessage(long userId, long summaryId, long msgSummaryId, List<WarnMessageItem> warnMessageItems, LightAppRepository lightAppRepository)
        {
            lightAppRepository.CreateMessageRecevierData(warnMessageItems.Count);
            lightAppRepository.CreateAppMessageDataCache(warnMessageItems.Count);
            lightAppRepository.CreateAppMsgGroupDataCache(warnMessageItems.Count);

            WarnSendMessageCollection warnSendMsgCollection = this.ParsingContext.WarnSendMessageCollection;
            foreach (WarnMessageItem warnMessage in warnMessageItems)
            {
                warnSendMsgCollection.GetWarnUserMsgIdDictionary(warnMessage);
                string warnMsgId = string.Empty;
                // When the send collection has no warn message ID for this item and user, the
                // receiver row is written with an empty ID.
                if (!warnSendMsgCollection.TryGetWarnUserMsgId(warnMessage, userId, out warnMsgId))
                {
                    warnMsgId = string.Empty;
                }
                //写入发送缓存(写入多条)
                var contentValue = WarnParserHelper.GetWarnVariableDispalyJsonString(this.ParsingContext.VariableValueReader,
                    warnMessage.WarnRowData, this.WarnLightAppDetialSetting.DisplayFields);
                var newAppMessageDataRow = lightAppRepository.AddLightAppMessage(summaryId, contentValue);
                //写入用户
                lightAppRepository.AddMessageRecevier(userId, (long)newAppMessageDataRow["FMSGID"],warnMsgId);

                //写入组>用户
                lightAppRepository.AddUserMessageSummary(userId, summaryId, msgSummaryId, (long)newAppMessageDataRow["FMSGID"]);
                //维护&状态
                this.ParsingContext.WarnSendMessageCollection.AddLightAppWarnMessage(warnMessage, userId, (long)newAppMessageDataRow["FMSGID"]);
            }
        }

        /// <summary>
        /// 添加组汇总到预警消息组汇总结果到缓存
        /// </summary>
        /// <param name="lightAppRepository"></param>
        /// <param name="summaryId"></param>
        /// <param name="groupSummaryResult"></param>
        public DataRow AddGroupSummaryResult(LightAppRepository lightAppRepository, long summaryId, GroupSummaryResult groupSummaryResult)
        {
            string groupValue = string.Empty;
            string groupDislply = string.Empty;
            //不为空参照都会显示名称
            string groupFormId = string.Empty;

            string groupFieldName = string.Empty;
            string sumFieldName = string.Empty;

            if (groupSummaryResult.GroupFieldValues.Count > 0)
            {
                var groupResult = groupSummaryResult.GroupFieldValues.First();
                groupFieldName = groupResult.Key.FormField != null ? groupResult.Key.FormField.Name[LCID] : string.Empty;
                //根据设置的格式进行格式化
                groupDislply = groupValue = groupResult.Value;
                var field = groupResult.Key;
                object output = null;
                //替换后的值，各种类型,令字符串转换后行转换成字符
                if (this.ParsingContext.VariableValueReader.TryGetDisplayValue(groupSummaryResult.WarMessageItems.FirstOrDefault().WarnRowData, field, out output))
                {
                    groupDislply = output != null ? output.ToString() : string.Empty;
                }
                if (field.FormField is BaseDataField)
                {
                    groupFormId = (field.FormField as BaseDataField).LookUpObject.FormId;
                }
            }

            string sumValue = string.Empty;
            if (groupSummaryResult.SummaryResult != null && groupSummaryResult.SummaryResult.Count > 0)
            {
                var result = groupSummaryResult.SummaryResult.First();
                sumValue = result.ValueString;
                if (result.WarnVariableField != null && result.WarnVariableField.FormField != null)
                {
                    sumFieldName = result.WarnVariableField.FormField.Name[LCID];
                }
            }

            var uMsgDataRow = lightAppRepository.AddMsgSummary(
                summaryId, 
                groupValue,
                sumValue,
                groupDislply,
                groupFieldName,
                sumFieldName,
                groupFormId);
            return uMsgDataRow;
        }

        /// <summary>
        /// 是否存在变量定义的接收者
        /// </summary>
        /// <returns></returns>
        public bool IsExistsVariablesReceiver()
        {
            // Delegates to the receiver service with the context's receiver members.
            return WarnMessageReceiverService.IsExistsVariablesReceiver(this.ParsingContext.ReceiverMembers);
        }
    }
}
