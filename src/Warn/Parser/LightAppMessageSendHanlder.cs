/*
 * Writes one warning run's light app messages into storage as a two-level structure. Each
 * recipient user gets a summary row; beneath it sit message-summary rows (one per group when
 * grouping is configured, otherwise a single ungrouped one), and under those one app message row
 * per warning item with its receivers. SendMessage is the entry point: it collects the setting's
 * existing summary ids, calls SendSummaryMessage to build the summing and grouping calculators
 * from the light app setting, and then deletes those earlier summaries. SendByUserCollection walks
 * the users through a LightAppRepository that buffers every row until its single Save. All input
 * comes from the shared ParsingContext, and each written message is also recorded back into its
 * WarnSendMessageCollection.
 */
using Kingdee.BOS.App.Core.Warn.Arithmetic;
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.App.Core.Warn.Summary;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.MC;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 轻应用、公众号消息(消息摘要 + 消息详情)方式发送处理器
    /// </summary>
    public class LightAppMessageSendHanlder 
    {
        /// <summary>
        /// 预警解析的上下文
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }

        /// <summary>
        /// 用户上下文
        /// </summary>
        public Context Context
        {
            get
            {
                // Every context-derived property reads through ParsingContext, so the constructor
                // argument must be non-null before any member is used.
                return this.ParsingContext.Context;
            }
        }
        /// <summary>
        /// 轻应用设置方案
        /// </summary>
        public WarnLightAppSetting WarnLightAppSetting
        {
            get
            {
                return ParsingContext.WarnLightAppSetting;
            }
        }

        /// <summary>
        /// 轻应用设置方案-详细设置
        /// </summary>
        public WarnLightAppDetialSetting WarnLightAppDetialSetting
        {
            get
            {
                return WarnLightAppSetting.WarnLightAppDetialSetting;
            }
        }
        /// <summary>
        /// 语言环境
        /// </summary>
        public int LCID
        {
            get
            {
                // Falls back to locale id 2052 when the user has no locale. The result indexes the
                // field Name lookups in AddGroupSummaryResult.
                return this.Context.UserLocale != null ? this.Context.UserLocale.LCID : 2052;
            }
        }
        /// <summary>
        /// 构造消息发送处理程序
        /// </summary>
        /// <param name="parsingContext">预警解析的上下文</param>
        public LightAppMessageSendHanlder(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage()
        {
            // Without a light app setting there is nothing to send, so the method returns before
            // touching storage.
            if (this.ParsingContext.WarnLightAppSetting == null)
            {
                return;
            }

            var lightAppService = new WarnLightAppService();
            // The ids are read before the new summaries are written and saved. The delete below
            // therefore targets the summaries this setting held before the run.
            var needClearWarnSummaryIds = lightAppService.GetWarnSummaryIdsByLAppSettingId(this.Context, this.ParsingContext.WarnLightAppSetting.Id);

            SendSummaryMessage();

            if (needClearWarnSummaryIds.Count > 0)
            {
                // Skips the delete call entirely when there were no earlier summaries.
                lightAppService.DeleteWarnSummaryByIds(this.Context, needClearWarnSummaryIds.ToArray());
            }
        }

        /// <summary>
        /// 发送消息-根据定制方式
        /// </summary>
        public void SendSummaryMessage()
        {
            // Only summary fields flagged for summing or counting take part. If none qualify,
            // summaryArithmetic stays null and every user's summary JSON is "{}".
            var sumaryFields =  WarnLightAppSetting.SummaryFields.Where(c => c.IsSum || c.IsCount).Select(c => c as WarnVariableField).ToList();
            SummaryArithmetic summaryArithmetic = null;
            if (sumaryFields.Count > 0)
            {
                summaryArithmetic = new SummaryArithmetic(sumaryFields);
                summaryArithmetic.VariableValueReader = ParsingContext.VariableValueReader;
            }

            WarnMessageGroupSummary messageGroupSummary = null;
            // A group field, a summary field or both enable per-group message summaries. Either
            // calculator passed to WarnMessageGroupSummary stays null when its field is not set.
            if (WarnLightAppDetialSetting.GroupField != null || WarnLightAppDetialSetting.SummaryField != null)
            {
                GroupingArithmetic groupingArithmetic = null;
                if (WarnLightAppDetialSetting.GroupField != null)
                {
                    groupingArithmetic = new GroupingArithmetic(new List<WarnVariableField> { WarnLightAppDetialSetting.GroupField });
                    groupingArithmetic.MessageItemBusinessInfo = ParsingContext.WarnDataSourceBusinessInfo;
                    groupingArithmetic.VariableValueReader = ParsingContext.VariableValueReader;
                }

                SummaryArithmetic groupSummaryArithmetic = null;

                if (WarnLightAppDetialSetting.SummaryField != null)
                {
                    groupSummaryArithmetic = new SummaryArithmetic(new List<WarnVariableField> { WarnLightAppDetialSetting.SummaryField });
                    groupSummaryArithmetic.VariableValueReader = ParsingContext.VariableValueReader;
                }
               messageGroupSummary = new WarnMessageGroupSummary(groupingArithmetic, groupSummaryArithmetic);
            }

            // The calculators are built once here and reused for every user.
            this.SendByUserCollection(summaryArithmetic, messageGroupSummary);
        }

        /// <summary>
        /// 按照预警用户集合的方式发送预警消息
        /// </summary>
        /// <param name="summaryArithmetic"></param>
        /// <param name="msgGroupSummary"></param>
        public void SendByUserCollection(SummaryArithmetic summaryArithmetic, WarnMessageGroupSummary msgGroupSummary)
        {
            var userWarnMessageCollection = this.ParsingContext.WarnMessage.UserWarnMessageCollection;

            // The repository buffers rows and is disposed by the using block. Nothing is persisted
            // until Save at the end.
            using (LightAppRepository lightAppRepository = new LightAppRepository(this.Context,this.WarnLightAppSetting.WarnSoluctionId,this.WarnLightAppSetting))
            {
                // Preallocates the summary buffer with one slot per user entry.
                lightAppRepository.CreateSummaryDataCache(userWarnMessageCollection.Count);
                foreach (var item in userWarnMessageCollection)
                {
                    long userId = item.Key;
                    var messageItems = item.Value.GetMessageItems();

                    // Users with no message items get no summary row at all.
                    if (messageItems.Count < 1)
                    {
                        continue;
                    }

                    string contentFormat = this.WarnLightAppSetting.ContentFormat;
                    // Default JSON used when no summing or counting fields are configured.
                    string summaryJsonString = "{}";

                    //汇总计算
                    if (summaryArithmetic != null)
                    {
                        SummaryResult result = summaryArithmetic.Sumary(messageItems);
                        summaryJsonString = result.GetSummaryResultKeyValueJsonString();
                    }

                    //预警摘要
                    var summaryRow = lightAppRepository.AddSummaryResult(summaryJsonString, Context.UserId, contentFormat);
                    // The new summary row's FID ties together the user link, the message summaries
                    // and the app messages written for this user.
                    long summaryId = (long)summaryRow["FID"];
                    lightAppRepository.AddSummaryResultUser(userId, summaryId);

                    if (msgGroupSummary != null)
                    {
                        // Splits this user's items into groups. Each group gets its own
                        // message-summary row, and that group's items are written under the row's
                        // FID.
                        WarnMessageSummaryResult messageSummaryResult = msgGroupSummary.ExcuteSummary(messageItems);
                        lightAppRepository.CreateMessageSummaryDataCache(messageSummaryResult.Count);

                        foreach (var groupSummaryResult in messageSummaryResult)
                        {
                            var appMsgRow = AddGroupSummaryResult(lightAppRepository, summaryId, groupSummaryResult);
                            SendUserLightAppMessage(userId, summaryId, (long)appMsgRow["FID"], groupSummaryResult.WarMessageItems, lightAppRepository);
                        }
                    }
                    else
                    {
                        // Without grouping, one message-summary row with empty group and summary
                        // values holds all of the user's items.
                        var msgSummaryRow = lightAppRepository.AddMsgSummary(summaryId, string.Empty, string.Empty, string.Empty, string.Empty, "", "");
                        //消息
                        SendUserLightAppMessage(userId, summaryId, (long)msgSummaryRow["FID"], messageItems, lightAppRepository);
                    }
                }

                // Single persistence point for all rows buffered for every user.
                lightAppRepository.Save();
            }
        }

        /// <summary>
        /// 按照预警消息方式发送预警消息
        /// </summary>
        /// <param name="summaryArithmetic"></param>
        /// <param name="msgGroupSummary"></param>
        public void SendByWarnMessageCollection(SummaryArithmetic summaryArithmetic, WarnMessageGroupSummary msgGroupSummary)
        {
            var userWarnMessageCollection = this.ParsingContext.WarnMessage.UserWarnMessageCollection;

            using (LightAppRepository lightAppRepository = new LightAppRepository(this.Context, this.WarnLightAppSetting.WarnSoluctionId, this.WarnLightAppSetting))
            {

                // All message entities are summarized together here rather than per user,
                // producing one summary shared by every recipient.
                var messageItems = this.ParsingContext.WarnMessage.MessageEntityList;

                string contentFormat = this.WarnLightAppSetting.ContentFormat;
                string summaryJsonString = "{}";

                //汇总计算
                if (summaryArithmetic != null)
                {
                    SummaryResult result = summaryArithmetic.Sumary(messageItems);
                    summaryJsonString = result.GetSummaryResultKeyValueJsonString();
                }

                //预警摘要
                var summaryRow = lightAppRepository.AddSummaryResult(summaryJsonString, Context.UserId, contentFormat);
                long summaryId = (long)summaryRow["FID"];

                if (msgGroupSummary != null)
                {
                    // Groups are taken over the whole entity list, so each group row is shared by
                    // all users linked below.
                    WarnMessageSummaryResult messageSummaryResult = msgGroupSummary.ExcuteSummary(messageItems);
                    foreach (var groupSummaryResult in messageSummaryResult)
                    {
                        var appMsgRow = AddGroupSummaryResult(lightAppRepository, summaryId, groupSummaryResult);
                        SendLightAppMessage(summaryId, (long)appMsgRow["FID"], groupSummaryResult.WarMessageItems, lightAppRepository);
                    }
                }
                else
                {
                    var msgSummaryRow = lightAppRepository.AddMsgSummary(summaryId, string.Empty, string.Empty, string.Empty, string.Empty, "", "");
                    //消息
                    SendLightAppMessage(summaryId, (long)msgSummaryRow["FID"], messageItems, lightAppRepository);
                }

                // Users are gathered from all sent warn messages and deduplicated, so each one is
                // linked to the shared summary only once.
                var userIds = this.ParsingContext.WarnSendMessageCollection.GetAllWarnUserMsgUserIds().Distinct().ToList();


                lightAppRepository.CreateSummaryUserDataCache(userIds.Count);
                foreach (var userId in userIds)
                {
                    lightAppRepository.AddSummaryResultUser(userId, summaryId);
                }
                lightAppRepository.Save();
            }
        }
        /// <summary>
        /// 发送消息(摘要消息和详情消息)
        /// </summary>
        /// <param name="summaryId">主摘要VID</param>
        /// <param name="msgSummaryId">摘要VID</param>
        /// <param name="warnMessageItems">预警消息列表集合</param>
        public void SendLightAppMessage(long summaryId,long msgSummaryId, List<WarnMessageItem> warnMessageItems, LightAppRepository lightAppRepository)
        {
            WarnSendMessageCollection warnSendMessageCollection = this.ParsingContext.WarnSendMessageCollection;
            lightAppRepository.CreateAppMessageDataCache(warnMessageItems.Count);
            // Writes one app message row per item. Receivers come from the item's
            // user-to-message-id dictionary, so a single row may fan out to several users.
            foreach (var warnMessageItem in warnMessageItems)
            {
                //获取人员ID: FMSGID
                WarnUserMsgIdDictionary userMsgIdCollection = warnSendMessageCollection.GetWarnUserMsgIdDictionary(warnMessageItem);
                //获取要显示字段环境内容
                string appMsgJsonString = WarnParserHelper.GetWarnVariableDispalyJsonString(this.ParsingContext.VariableValueReader, warnMessageItem.WarnRowData, WarnLightAppDetialSetting.DisplayFields);
                var appMsgRow = lightAppRepository.AddLightAppMessage(summaryId, appMsgJsonString);
                // An item with no users still gets its app message row, but no receiver or
                // user-summary rows.
                if(userMsgIdCollection.Count>=1)
                {
                    lightAppRepository.CreateMessageRecevierData(userMsgIdCollection.Count);
                    lightAppRepository.CreateAppMsgGroupDataCache(userMsgIdCollection.Count);
                    foreach (var userMsgIds in userMsgIdCollection)
                    {
                        long userId = userMsgIds.Key;
                        string msgid = string.Empty;
                        // Only the first message id for the user is stored. An empty list leaves
                        // it as an empty string.
                        if (userMsgIds.Value.Count > 0)
                            msgid = userMsgIds.Value.FirstOrDefault();
                        lightAppRepository.AddMessageRecevier(userId, (long)appMsgRow["FMSGID"], msgid);
                        lightAppRepository.AddUserMessageSummary(userId, summaryId, msgSummaryId, (long)appMsgRow["FMSGID"]);
                        // Records the item, user and FMSGID in the shared collection, so later
                        // steps of the run can find the light app message sent for this item.
                        this.ParsingContext.WarnSendMessageCollection.AddLightAppWarnMessage(warnMessageItem, userId, (long)appMsgRow["FMSGID"]);
                    }
                }
                
            }
        }
        /// <summary>
        /// 发送消息(摘要消息和详情消息)
        /// </summary>
        /// <param name="userId">用户Id</param>
        ///  <param name="summaryId">主摘要VID</param>
        /// <param name="msgSummaryId">摘要VID</param>
        /// <param name="warnMessageItems">预警消息列表集合</param>
        public void SendUserLightAppMessage(long userId, long summaryId,long msgSummaryId, List<WarnMessageItem> warnMessageItems, LightAppRepository lightAppRepository)
        {
            //预批量分配内存
            lightAppRepository.CreateMessageRecevierData(warnMessageItems.Count);
            // Buffers are sized by item count because this method writes exactly one app message,
            // one receiver and one user-summary row per item for the single given user.
            lightAppRepository.CreateAppMessageDataCache(warnMessageItems.Count);
            lightAppRepository.CreateAppMsgGroupDataCache(warnMessageItems.Count);
            WarnSendMessageCollection warnSendMessageCollection = this.ParsingContext.WarnSendMessageCollection;
            foreach (var warnMessageItem in warnMessageItems)
            {
                //获取用户ID对应的FMSGID
                WarnUserMsgIdDictionary userMsgIdCollection = warnSendMessageCollection.GetWarnUserMsgIdDictionary(warnMessageItem);
                string msgid = string.Empty;
                // When the item has no message id for this user, the receiver row gets an empty
                // message id.
                if (!warnSendMessageCollection.TryGetWarnUserMsgId(warnMessageItem, userId, out msgid))
                    msgid = string.Empty;

                //获取要显示字段环境内容
                string appMsgJsonString = WarnParserHelper.GetWarnVariableDispalyJsonString(this.ParsingContext.VariableValueReader, warnMessageItem.WarnRowData, WarnLightAppDetialSetting.DisplayFields);
                // The display JSON holds only the configured DisplayFields, read from the item's
                // row data.
                var msgSummaryRow = lightAppRepository.AddLightAppMessage(summaryId, appMsgJsonString);
                lightAppRepository.AddMessageRecevier(userId, (long)msgSummaryRow["FMSGID"], msgid);
                lightAppRepository.AddUserMessageSummary(userId, summaryId, msgSummaryId, (long)msgSummaryRow["FMSGID"]);
                this.ParsingContext.WarnSendMessageCollection.AddLightAppWarnMessage(warnMessageItem, userId, (long)msgSummaryRow["FMSGID"]);
            }
        }

        /// <summary>
        /// 新增参与分组计算结果
        /// </summary>
        /// <param name="groupSummaryResult">分组摘要预警结果</param>
        /// <returns></returns>
        public DataRow AddGroupSummaryResult(LightAppRepository lightAppRepository, long summaryId, GroupSummaryResult groupSummaryResult)
        {
            // Every value defaults to an empty string, so a result without group or summary data
            // still produces a row.
            string groupFieldValueShowText = string.Empty;
            string groupFieldValue = string.Empty;
            string fieldLookupFromId = string.Empty;
            string groupFieldName = string.Empty;
            string summaryFieldName = string.Empty;
           
            if (groupSummaryResult.GroupFieldValues.Count > 0)
            {
                // Only the first group field is used, matching the single group field the grouping
                // calculator is built with.
                var groupfield = groupSummaryResult.GroupFieldValues.First();
                if (groupfield.Key.FormField != null) {
                    groupFieldName = groupfield.Key.FormField.Name[LCID];
                }
               
                // The raw group value is kept as both the value and the display text. The display
                // text is replaced below when the reader supplies a display value, so a base data
                // value can be stored alongside readable text.
                groupFieldValueShowText = groupFieldValue = groupfield.Value;
                WarnVariableField warnVariableField = groupfield.Key;
                object fieldValue = null;
                // The display value is read from the group's first item's row data. A null display
                // value yields empty text.
                if (this.ParsingContext.VariableValueReader.TryGetDisplayValue(groupSummaryResult.WarMessageItems.FirstOrDefault().WarnRowData, warnVariableField, out fieldValue))
                {
                    groupFieldValueShowText = fieldValue != null ? fieldValue.ToString() : string.Empty;
                }
                // For base data fields the lookup object's form id is stored with the group; other
                // field types leave it empty.
                if (warnVariableField.FormField is BaseDataField)
                {
                    fieldLookupFromId = (warnVariableField.FormField as BaseDataField).LookUpObject.FormId;
                }
            }

            string summaryFieldValue = string.Empty;
            // Only the first summary result is stored. A null or empty result leaves both the
            // value and the name empty.
            if (groupSummaryResult.SummaryResult != null && groupSummaryResult.SummaryResult.Count > 0)
            {
                var summaryField = groupSummaryResult.SummaryResult.First();
                summaryFieldValue = summaryField.ValueString;
                if (summaryField.WarnVariableField != null && summaryField.WarnVariableField.FormField != null)
                {
                   
                        summaryFieldName = summaryField.WarnVariableField.FormField.Name[LCID];
                }
            }

            // Argument order is group value, summary value, display text, group field name,
            // summary field name, lookup form id.
            var appMsgRow = lightAppRepository.AddMsgSummary(summaryId, groupFieldValue, summaryFieldValue, groupFieldValueShowText, groupFieldName, summaryFieldName, fieldLookupFromId);
            return appMsgRow;
        }

        /// <summary>
        /// 是否存在要替换的接收，变量接收
        /// </summary>
        /// <returns></returns>
        public bool IsExistsVariablesReceiver()
        {
            // Delegates to the receiver service with the context's receiver members.
            return WarnMessageReceiverService.IsExistsVariablesReceiver(this.ParsingContext.ReceiverMembers);
        }
    }
}
