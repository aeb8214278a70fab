/*
 * Writes the database side of warn monitoring plans: plan status and execute time in
 * T_BAS_WarnSolution, merged inside messages with their per-item detail rows, execution result
 * logs, and the archiving of those logs into backup tables. CheckScheduleIsReadyAndUpdateStatus
 * claims a plan with a conditional UPDATE, so that only one caller moves its row to status 2. The
 * SendInsideMessage overloads bucket message items by receiver through GetMergeMessageList.
 * RecordInsideMessage then saves one merged record per bucket and stamps that record's ID onto
 * each item before RecordWarnDetailMessage saves the detail rows that point back to it. Execution
 * results are written either as form-metadata objects through ISaveService (RecordExecuteResult)
 * or through repositories that also add one localized row per system language
 * (RecordWarnExecuteResult, AddExecuteResult).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.App;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;
using static Kingdee.BOS.Core.Warn.Enums.WarnEnums;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 监控载体新计划数据库写类
    /// </summary>
    public class WarnWriter : AppServerObject
    {
        /// <summary>
        /// Passes the service context to the base class; most queries and saves below run against
        /// it through the inherited Context property.
        /// </summary>
        public WarnWriter(Context ctx)
            : base(ctx)
        { }
        /// <summary>
        /// Overwrites both the execute time and the status of one plan row, keyed by the WarnId of
        /// the schedule, writing the status enum as its integer value. A null schedule returns
        /// before any SQL is built.
        /// </summary>
        public void UpdateExecuteTime(Schedule schedule)
        {
            var warnSchedule = schedule as WarnSchedule;
            if (schedule == null)
            {
                return;
            }
            // Only the row whose FID equals WarnId changes; when no row matches, the UPDATE
            // affects zero rows and nothing else happens.
            var sql = "UPDATE T_BAS_WarnSolution SET FEXECUTETIME=@FEXECUTETIME, FSTATUS=@FSTATUS WHERE FID=@FID";
            var param = new List<SqlParam>
            {
                new SqlParam("@FEXECUTETIME", DbType.DateTime, schedule.ExecuteTime),
                new SqlParam("@FSTATUS", DbType.Int64, (int)schedule.Status),
                new SqlParam("@FID", DbType.AnsiString, warnSchedule.WarnId),
            };
            DBUtils.Execute(Context, sql, param);
        }
        /// <summary>
        /// Upserts the message-setting XML for one setting id under the LCID of the current thread
        /// culture, so the same FWARNMSGID keeps a separate row for each locale. It tries an UPDATE
        /// first and inserts only when that touched nothing.
        /// </summary>
        internal void SaveWarnMessageSet(string fid, string messageSetXml)
        {
            var sql = "update T_BAS_WARNMESSAGESET set FMSGSET=@FMSGSET where FWARNMSGID=@FWARNMSGID and FLOCALEID=@FLOCALEID";
            var param = new List<SqlParam>()
                {
                    new SqlParam("@FMSGSET",DbType.Xml,messageSetXml),
                    new SqlParam("@FWARNMSGID",DbType.AnsiString,fid),
                            new SqlParam("@FLOCALEID",DbType.Int32,CultureInfo.CurrentCulture.LCID),

                };
            // A count of 0 means no row exists yet for this id and locale; the insert then creates
            // one with a new sequential GUID as FPKID and the same three values.
            int retCount = DBUtils.Execute(Context, sql, param);
            if (retCount == 0)
            {
                sql = "insert into T_BAS_WARNMESSAGESET(FPKID,FWARNMSGID,FLOCALEID,FMSGSET)values(@FPKID,@FWARNMSGID,@FLOCALEID,@FMSGSET)";
                param = new List<SqlParam>
                {
                    new SqlParam("@FPKID", DbType.AnsiString, SequentialGuid.NewGuid().ToString()),
                    new SqlParam("@FWARNMSGID",DbType.AnsiString,fid),
                    new SqlParam("@FLOCALEID",DbType.Int32,CultureInfo.CurrentCulture.LCID),
                    new SqlParam("@FMSGSET",DbType.Xml,messageSetXml),

                };
                DBUtils.Execute(Context, sql, param);
            }
        }

        internal int UpdateAfterResendMessage(List<string> fdetailids, string fsendstatus, string fremark)
        {
            var distinctIds = fdetailids.Distinct().ToArray();
            var idParamNames = new List<string>();
            for (int i = 0; i < distinctIds.Length; i++)
            {
                idParamNames.Add("@fdetailid" + i);
            }
            // The IN list holds parameter names only, never the id values; the loop below binds
            // each distinct id as an AnsiString parameter under the name with the same index.
            var str_sql = string.Format(@"update t_bas_warnexecutedetail set
                                        fsendstatus=@fsendstatus,      
                                        fremark =@fremark          
                                        where fdetailid in ({0})", string.Join(",", idParamNames.ToArray()));
            var parameters = new List<SqlParam>
            {
            new SqlParam("@fsendstatus",DbType.AnsiString, fsendstatus),
            new SqlParam("@fremark", DbType.String, fremark)};
            for (int i = 0; i < distinctIds.Length; i++)
            {
                parameters.Add(new SqlParam(idParamNames[i], DbType.AnsiString, distinctIds[i]));
            }
            return DBUtils.Execute(Context, str_sql, parameters);
        }

        /// <summary>
        /// Saves inside messages, choosing the path by the group-by tokens. With tokens, each
        /// receiver's items are split into groups and each group is recorded as its own merged
        /// message. Without them, it falls through to the overload that merges everything per
        /// receiver. Nothing is written when no item carries a MessageEntity.
        /// </summary>
        public void SendInsideMessage(WarnMessage warnMessage, WarnSchedule warnSchedule, WarnHelper warnHelper, List<string> groupByItems, List<string> sumItems)
        {
            if (groupByItems != null && groupByItems.Count > 0)
            {
                // Receiver id to that receiver's items; null when the message has no item list or
                // no item whose MessageEntity is a MessageEntity, and in that case nothing is
                // saved.
                Dictionary<long, List<WarnMessageItem>> dictMergeMsgList = GetMergeMessageList(warnMessage, warnSchedule, warnHelper.IsDataSourceReport);
                if (dictMergeMsgList == null)
                {
                    return;
                }
                GroupByMergeTitle gwmt = new GroupByMergeTitle(warnMessage, warnSchedule, groupByItems);
                // ToSplitAndSave returns, for each receiver id, a list of item lists; each inner
                // list is recorded below as one merged message.
                Dictionary<long, List<List<WarnMessageItem>>> dictionary = gwmt.ToSplitAndSave(dictMergeMsgList, warnHelper.IsDataSourceReport);
                Dictionary<long, List<WarnMessageItem>> cloneWarnMsgList = new Dictionary<long, List<WarnMessageItem>>();
                foreach (var v in dictionary)
                {
                    for (int i = 0; i < v.Value.Count; i++)
                    {
                        // A fresh one-entry dictionary per inner list makes RecordInsideMessage
                        // build exactly one merged record, with its own ID, count and title. For
                        // example, receiver 7 with groups of 3 and 2 items yields two merged
                        // records, titled with counts 3 and 2, and two separate save calls.
                        cloneWarnMsgList = new Dictionary<long, List<WarnMessageItem>>();
                        cloneWarnMsgList.Add(v.Key, v.Value[i]);
                        RecordInsideMessage(warnMessage, warnSchedule, warnHelper, cloneWarnMsgList, groupByItems, sumItems, gwmt, warnHelper.IsDataSourceReport);
                    }
                }
            }
            else
            {
                SendInsideMessage(warnMessage, warnSchedule, warnHelper, sumItems);
            }

        }

        /// <summary>
        /// Records one merged message per receiver with no group-by replacement; sum tokens in the
        /// title are still replaced when sumItems is non-empty.
        /// </summary>
        public void SendInsideMessage(WarnMessage warnMessage, WarnSchedule warnSchedule, WarnHelper warnHelper, List<string> sumItems)
        {
            Dictionary<long, List<WarnMessageItem>> mergeMsgList = GetMergeMessageList(warnMessage, warnSchedule, warnHelper.IsDataSourceReport);
            if (mergeMsgList == null)
            {
                return;
            }
            // 保存日志方法
            RecordInsideMessage(warnMessage, warnSchedule, warnHelper, mergeMsgList, null, sumItems,null, warnHelper.IsDataSourceReport);
        }

        /// <summary>
        /// Builds the per-receiver buckets used by both SendInsideMessage overloads. Only items
        /// carrying a MessageEntity are kept, and each bucket keeps the items in their original
        /// order. For example, items to receivers 5, 9 and 5 give {5: [first, third], 9: [second]}.
        /// </summary>
        private Dictionary<long, List<WarnMessageItem>> GetMergeMessageList(WarnMessage warnMessage, WarnSchedule warnSchedule, bool IsRpt)
        {
            if (warnMessage.MessageEntityList == null)
            {
                return null;
            }

            var items = warnMessage.MessageEntityList.Where(x => x.MessageEntity is MessageEntity).ToList();
            if (items.Count == 0)
            {
                return null;
            }

            var mergeMessageList = new Dictionary<long, List<WarnMessageItem>>();
            foreach (var item in items)
            {
                // The bucket item holds what Clone returns. RecordInsideMessage later writes
                // MessageId onto this object, and the receiver key below is read from it as well.
                var itemClone = (item.MessageEntity as MessageEntity).Clone() as MessageEntity;

                var warnItem = new WarnMessageItem();
                warnItem.MessageEntity = itemClone;
                warnItem.MobileMessage = item.MobileMessage;
                // Only one row source is copied: ReportDataRow when the data source is a report,
                // otherwise DataRow. ReplaceGroupField reads the matching property under the same
                // flag, so both calls must receive the same value.
                if (IsRpt == true)
                {
                    warnItem.ReportDataRow =item.ReportDataRow;
                }
                else
                {
                    warnItem.DataRow = item.DataRow;
                }
                warnItem.PrivateKeyValueString = item.PrivateKeyValueString;
                warnItem.Level = item.Level;
                // ReceiverId is the bucket key; a receiver id of 0 gets its own bucket like any
                // other value.
                if (!mergeMessageList.ContainsKey(itemClone.ReceiverId))
                {
                    var list = new List<WarnMessageItem> { warnItem };
                    mergeMessageList[itemClone.ReceiverId] = list;
                }
                else
                {
                    mergeMessageList[itemClone.ReceiverId].Add(warnItem);
                }
            }
            return mergeMessageList;
        }

        /// <summary>
        /// Saves one title-only merged record for each inside receiver the helper returns, with no
        /// detail rows and no item data. The built-in title says the record count went over its
        /// limit. Returns without loading metadata when there are no receivers.
        /// </summary>
        internal void RecordInsideMessageWhenOutOff(WarnHelper helper, WarnMessage warnMessage, WarnSchedule warnSchedule)
        {
            var insideUserList = helper.GetInsideMessageReceiverIds(warnMessage, new Dictionary<string, string>());
            if (insideUserList.Count == 0)
            {
                return;
            }
            var insideMessageEntityList = new List<DynamicObject>();
            var insideMessageMeta = this.GetFormMetadata("BAS_WARNMERGEMESSAGE").BusinessInfo;

            foreach (var userMember in insideUserList)
            {
                var insideMessageEntity = new DynamicObject(insideMessageMeta.GetDynamicObjectType());

                insideMessageEntity["ID"] = SequentialGuid.NewGuid().ToString();

                // The title configured in the send rule wins; only an empty or whitespace-only
                // setting falls back to the built-in localized text.
                if (string.IsNullOrWhiteSpace(warnMessage.MessageSetting.SendMessageRule.OutOffTitleSetting))
                {
                    insideMessageEntity["FMergeTitle"] = ResManager.LoadKDString("监控记录数超出上限（10000），请重新设置合理的监控条件。", "002002030024351", SubSystemType.BASE);
                }
                else
                {
                    insideMessageEntity["FMergeTitle"] = warnMessage.MessageSetting.SendMessageRule.OutOffTitleSetting;
                }

                insideMessageEntity["FRECEIVERID"] = userMember.Id;
                var messageSetDO = warnMessage.MessageSetting.WarnMessageSetDataObject;
                // Sender_Id from the message-set data object is parsed with int.Parse, so text
                // that is not an integer throws here, before anything is saved.
                insideMessageEntity["FSENDERID_Id"] = int.Parse(messageSetDO["Sender_Id"].ToString());
                insideMessageEntity["FCREATETIME"] = DateTime.Now;
                insideMessageEntity["FWARNID"] = warnSchedule.WarnId;
                // The level and the status are fixed at "0" for these notice records, whatever the
                // level of the plan.
                insideMessageEntity["FWARNLEVEL"] = 0.ToString();

                insideMessageEntity["FSTATUS"] = "0";

                insideMessageEntityList.Add(insideMessageEntity);
            }

            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            // One Save call writes the records of all receivers together.
            saveService.Save(this.Context, insideMessageMeta, insideMessageEntityList.ToArray(), null, "");
        }
        /// <summary>
        /// 站内消息，根据合并表头，保存相关日志
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="warnMessage"></param>
        /// <param name="warnSchedule"></param>
        /// <param name="mergeMsgList"></param>
        private void RecordInsideMessage(WarnMessage warnMessage, WarnSchedule warnSchedule, WarnHelper warnHelper, Dictionary<long, List<WarnMessageItem>> mergeMsgList, List<string> groupByItems, List<string> sumItems, GroupByMergeTitle gwmt, bool isRpt)
        {
            #region 准备“保存”站内消息对象
            // Builds one merged inside-message record per dictionary key, which is a receiver id,
            // and saves them all in one call. It then saves one detail row per item, linked to its
            // merged record. The detail rows read MessageId, so the stamping loop below must run
            // before RecordWarnDetailMessage.
            var insideMessageEntityList = new List<DynamicObject>();
            var insideMessageMeta = GetFormMetadata("BAS_WARNMERGEMESSAGE").BusinessInfo;
            var messageEntitys = new List<WarnMessageItem>();
            foreach (var mergeMsg in mergeMsgList.Keys)
            {
                var items = mergeMsgList[mergeMsg];
                var insideMessageEntity = new DynamicObject(insideMessageMeta.GetDynamicObjectType());

                insideMessageEntity["ID"] = SequentialGuid.NewGuid().ToString();
                // {WarnResult.Count} becomes the number of items in this bucket; for example,
                // "{WarnResult.Count} overdue orders" with 4 items becomes "4 overdue orders". The
                // replacements below start from this text.
                insideMessageEntity["FMergeTitle"] = warnMessage.MergeTileValue.Replace("{WarnResult.Count}", items.Count.ToString());
                #region 处理合并表头中字段的值
                string mergeTitle = string.Empty;
                mergeTitle = insideMessageEntity["FMergeTitle"].ToString();
                if (groupByItems != null && groupByItems.Count > 0)
                {
                    // Group tokens are filled from the first item of the list only; the other
                    // items in the list are not read for this step.
                    mergeTitle = ReplaceGroupField(warnMessage, insideMessageEntity["FMergeTitle"].ToString(), items.First(), warnHelper, groupByItems, isRpt);
                }
                if (sumItems != null && sumItems.Count > 0)
                {
                    // Sum tokens are replaced after group tokens, starting from the text that
                    // ReplaceGroupField returned.
                    mergeTitle = ReplaceSUMField(warnMessage, items, mergeTitle, gwmt, sumItems);
                }
                #endregion
                // Remaining solution variables are resolved last, and the result overwrites
                // FMergeTitle.
                insideMessageEntity["FMergeTitle"] = warnHelper.ParseVariable(mergeTitle, warnMessage.WarnSolutionVariableValues, null, true);
                insideMessageEntity["FRECEIVERID"] = mergeMsg;
                // The sender of the merged record is taken from the first item's MessageEntity.
                insideMessageEntity["FSENDERID_Id"] = (items.First().MessageEntity as MessageEntity).SenderId;
                insideMessageEntity["FCREATETIME"] = DateTime.Now;
                insideMessageEntity["FWARNID"] = warnSchedule.WarnId;
                // The record carries the highest level among its items, as chosen by
                // GetMergeWarnLevel.
                insideMessageEntity["FWARNLEVEL"] = GetMergeWarnLevel(items);
                insideMessageEntity["FSTATUS"] = "0";

                // Each item receives the merged record's ID as its MessageId and joins one flat
                // list covering all buckets; RecordWarnDetailMessage writes that ID into
                // FMESSAGEID.
                foreach (var item in items)
                {
                    (item.MessageEntity as MessageEntity).MessageId = insideMessageEntity["ID"].ToString();
                    messageEntitys.Add(item);
                }

                insideMessageEntityList.Add(insideMessageEntity);

                // 进行实时消息发送至消息平台
                if (items.Count > 0 && warnMessage.IsSendMobileMessage)
                {
                    // The mobile send happens per bucket inside the loop, before any record is
                    // saved. It receives the unsaved record and its item count, and it runs only
                    // when IsSendMobileMessage is set.
                    warnHelper.SendXuntongWarnMessage(Context, warnSchedule, warnMessage, insideMessageEntity, items.Count);
                }
            }
            #endregion

            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            // 保存日志方法
            saveService.Save(this.Context, insideMessageMeta, insideMessageEntityList.ToArray(), null, "");

            // Detail rows for all buckets are saved in a single call, after the merged records
            // they point to.
            RecordWarnDetailMessage(messageEntitys);
        }
        /// <summary>
        /// 合并主题替换功能
        /// </summary>
        /// <param name="warnMessage"></param>
        /// <param name="strMergeTitle"></param>
        /// <param name="msgItem"></param>
        /// <param name="helper"></param>
        /// <param name="groupByItems"></param>
        /// <returns></returns>
        private string ReplaceGroupField(WarnMessage warnMessage, string strMergeTitle, WarnMessageItem msgItem, WarnHelper warnHelper, List<string> groupByItems, bool isRpt)
        {
            // Replaces each group-by token in the title with the value from one item. Report
            // sources read a column of ReportDataRow. Other sources resolve the token to a message
            // variable and read DataRow, formatting base-data, list-cell and bill-status values on
            // the way.
            string mergeTitle = strMergeTitle;
            string strValue = string.Empty;
            if ((isRpt == true))
            {
                for (int i = 0; i < groupByItems.Count; i++)
                {
                    // The column key is the second dot-separated part of the token with "}"
                    // removed, so "{T.FQty}" reads column "FQty"; the token is therefore expected
                    // to contain a dot. Every occurrence of the whole token is then replaced.
                    strValue = msgItem.ReportDataRow[groupByItems[i].Split('.')[1].Replace("}", "")].ToString();
                    mergeTitle = mergeTitle.Replace(groupByItems[i], strValue);
                }
            }           
            else
            {
                WarnMessageVeriable msgVeriable = null;
                BusinessInfo bizInfo = null;
                foreach (var groupByItem in groupByItems)
                {
                    // The token, with its braces removed, selects the message variable whose Key,
                    // or whose "EntityKey.FiledName", equals it.
                    msgVeriable = GetMessageVeriable(warnMessage, groupByItem);
                    bizInfo = warnHelper.WarnDataSourceMetadata.BusinessInfo;
                    if (GetMessageVeriable(warnMessage, groupByItem).IsBaseDataField)
                    {
                        // Base-data fields are resolved by the helper against the business info of
                        // the data source, instead of using the raw row value.
                        strValue = warnHelper.GetRefValue(msgItem.DataRow, msgVeriable, bizInfo);
                    }
                    else
                    {
                        var fieldingNoBaseData = msgVeriable.Key.Split(new char[] { '.' });
                        // For a key such as "Entity.FName" the last segment, "FName", is the
                        // column read; a key with no dot is used whole.
                        string fieldKeyingNoBaseData = fieldingNoBaseData.Length > 1 ? fieldingNoBaseData[fieldingNoBaseData.Length - 1] : fieldingNoBaseData[0];
                        var field = warnHelper.WarnDataSourceMetadata.BusinessInfo.GetField(fieldKeyingNoBaseData);
                        // A formatted list-cell value takes priority; only when the helper reports
                        // none is the raw row value used, with null read as "".
                        if (!warnHelper.GetFormatListCellValueValue(msgItem.DataRow, msgVeriable, bizInfo, out strValue))
                        {
                            strValue = (msgItem.DataRow[fieldKeyingNoBaseData] ?? "").ToString();

                            // Bill status fields map the raw stored value to its display name. The
                            // log locale is preferred, then the user locale, then the default
                            // name. The lookup uses First, so the stored value is expected to
                            // match one of the variable's status items.
                            if (msgVeriable.IsBillStatusField)
                            {
                                if (Context.LogLocale != null)
                                {
                                    strValue = msgVeriable.StatusItems.First(x => x.StatusValue == strValue).StatusName[Context.LogLocale.LCID];
                                }
                                else if (Context.UserLocale != null)
                                {
                                    strValue = msgVeriable.StatusItems.First(x => x.StatusValue == strValue).StatusName[Context.UserLocale.LCID];
                                }
                                else
                                {
                                    strValue = msgVeriable.StatusItems.First(x => x.StatusValue == strValue).StatusName;
                                }
                            }
                        }
                    }
                    // Every occurrence of the token is replaced, and a null value becomes an empty
                    // string.
                    mergeTitle = mergeTitle.Replace(groupByItem, strValue == null ? "" : strValue);
                }
            }

            return mergeTitle;
        }

        /// <summary>
        /// Computes a total for each sum token over all items of the bucket with SUMMergeTitle,
        /// then lets ArithmeticGoalString substitute those totals into the title text.
        /// </summary>
        private string ReplaceSUMField(WarnMessage warnMessage, List<WarnMessageItem> items, string strMergeTitle, GroupByMergeTitle gwmt, List<string> sumItems)
        {
            string mergeTitle = strMergeTitle;
            string strValue = string.Empty;
            SUMMergeTitle smt = new SUMMergeTitle();
            Dictionary<string, string> dictSUM = smt.DoIt(items, sumItems);
            ArithmeticGoalString ags = new ArithmeticGoalString();
            // The returned title is built from strMergeTitle, the text after group replacement,
            // and replaces mergeTitle as a whole.
            mergeTitle = ags.DoIt(warnMessage, strMergeTitle, dictSUM, null, true);
            return mergeTitle;
        }
        /// <summary>
        /// 获取MessageVeriable
        /// </summary>
        /// <param name="warnMessage"></param>
        /// <param name="strKey">{单据编号}或{单据编号.编号}这样的格式</param>
        /// <returns></returns>
        private WarnMessageVeriable GetMessageVeriable(WarnMessage warnMessage, string strKey)
        {
            //去除{ 和}
            strKey = strKey.Replace("{", "").Replace("}", "");
            // Stays null when no variable matches the stripped key.
            var msgVeriable = default(WarnMessageVeriable);
            string strMsg = string.Empty;
            // A variable with a non-null Key is matched on Key only; the "EntityKey.FiledName"
            // form is compared only for variables whose Key is null. For example,
            // "{FBillHead.FNumber}" becomes "FBillHead.FNumber" and matches a key-less variable
            // with EntityKey "FBillHead" and FiledName "FNumber". The first match wins.
            foreach (var var in warnMessage.MessageVariablies)
            {
                if (var.Key != null)
                {
                    if (var.Key == strKey)
                    {
                        msgVeriable = var;
                        break;
                    }
                    continue;
                }
                strMsg = $"{var.EntityKey}.{var.FiledName}";
                if (strMsg == strKey)
                {
                    msgVeriable = var;
                    break;
                }
            }
            return msgVeriable;
        }

        /// <summary>
        /// Returns the text of one DataRow column, looked up by field key.
        /// </summary>
        private string GetFieldValue(string strField, WarnMessageItem msgItem)
        {
            return msgItem.DataRow[strField].ToString();
        }

        // 获取最高级别（字符串类型）
        private string GetMergeWarnLevel(List<WarnMessageItem> items)
        {
            // Starts from Normal, so an empty list, or a list whose levels are all at or below
            // Normal, yields the number of Normal.
            var level = WarnLevel.Normal;
            foreach (var item in items)
            {
                // Compares the underlying integers, so items whose levels are numbered 1, 3 and 2
                // give "3"; on a tie the earlier level is kept.
                if ((int)item.Level > (int)level)
                {
                    level = item.Level;
                }
            }

            return ((int)level).ToString();
        }

        /// <summary>
        /// Saves one BAS_WARNINSIDEMESSAGE detail row per item, each pointing to its merged record
        /// through FMESSAGEID. It then hands the items and the built rows, in the same order, to
        /// RecordMobileWarnDetailMessage.
        /// </summary>
        private void RecordWarnDetailMessage(List<WarnMessageItem> messageEntitys)
        {
            var messageMeta = this.GetFormMetadata("BAS_WARNINSIDEMESSAGE").BusinessInfo;
            var detailMessageEntityList = new List<DynamicObject>();

            foreach (var message in messageEntitys)
            {
                var messageEntity = message.MessageEntity as MessageEntity;
                var detailMessageEntity = new DynamicObject(messageMeta.GetDynamicObjectType());

                detailMessageEntity["FTitle"] = messageEntity.Title;
                detailMessageEntity["FContent"] = messageEntity.Content;

                // A title longer than 200 characters is cut to 197 characters plus "...", so a
                // 250-character title is stored as exactly 200 characters.
                if (messageEntity.Title.Length > 200)
                {
                    detailMessageEntity["FTitle"] = messageEntity.Title.Substring(0, 197) + "...";
                }

                // Content uses the same rule at 500: 497 characters plus "...".
                if (messageEntity.Content.Length > 500)
                {
                    detailMessageEntity["FContent"] = messageEntity.Content.Substring(0, 497) + "...";
                }

                detailMessageEntity["FMESSAGEID"] = messageEntity.MessageId;
                // The private key-value string is first merged into the item's own DataKeyValues,
                // so FKEYVALUE contains both sets of pairs.
                MessageItemKeyValueUtils.AddkeyValueToJson(message.PrivateKeyValueString, message.DataKeyValues);
                detailMessageEntity["FKEYVALUE"] = MessageItemKeyValueUtils.ToJSONString(message.DataKeyValues, needSerializeKey: false);
                detailMessageEntity["FWARNLEVEL"] = ((int)message.Level).ToString();

                // New detail rows start with a process status of "0"; UpdateProcessStatus later
                // sets "1".
                detailMessageEntity["FProcessStatus"] = "0";

                detailMessageEntityList.Add(detailMessageEntity);
            }
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            saveService.Save(this.Context, messageMeta, detailMessageEntityList.ToArray(), null, "");
            // Runs after the save and receives messageEntitys and detailMessageEntityList aligned
            // by index.
            WarnHelper.RecordMobileWarnDetailMessage(this.Context, messageEntitys, detailMessageEntityList);
        }

        /// <summary>
        /// 增加KeyValue内容
        /// </summary>
        /// <param name="oldString"></param>
        /// <param name="newCollection"></param>
        /// <returns></returns>
        private string MergeKeyValueString(string oldString, Dictionary<string, string> newCollection)
        {
            // Merges new pairs into the dictionary deserialized from oldString and returns JSON; a
            // new value wins over an old one with the same key. For example, old {"a":"1","b":"2"}
            // with new {"b":"3"} gives {"a":"1","b":"3"}.
            var orginalDictionary = KDObjectConverter.DeserializeObject(oldString, typeof(Dictionary<string, string>)) as Dictionary<string, string>;
            var jsonObject = new JSONObject();
            foreach (var kv in orginalDictionary)
            {
                jsonObject.Add(kv.Key, kv.Value);
            }
            foreach (var item in newCollection)
            {
                // Removing the key before Add makes the new value replace the existing one instead
                // of being added beside it.
                if (jsonObject.ContainsKey(item.Key))
                {
                    jsonObject.Remove(item.Key);
                }
                jsonObject.Add(item.Key, item.Value);
            }

            return jsonObject.ToJSONString();
        }

        /// <summary>
        /// Builds one BAS_WarnExecuteResult header through form metadata and saves it with
        /// ISaveService. Detail entries are added only for a Succeed run that has message items,
        /// and receivers found in those items can downgrade the stored status.
        /// </summary>
        internal void RecordExecuteResult(WarnSchedule schedule, WarnMessage warnMessage, WarnScheduleExecuteTimeSpan timeSpan, Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteStatus exeCute, string executeMsg, ExecuteType executeType)
        {
            var executeResultMeta = this.GetFormMetadata("BAS_WarnExecuteResult").BusinessInfo;
            var executeResultEntity = new DynamicObject(executeResultMeta.GetDynamicObjectType());
            executeResultEntity["WarnObject_Id"] = schedule.WarnObject;
            executeResultEntity["EXECUTESTARTTIME"] = timeSpan.BeginTime;
            executeResultEntity["EXECUTEENDTIME"] = timeSpan.EndTime;
            // Only the Minutes and Seconds components are used, each padded to two digits: 1 h 2
            // min 5 s gives "02:05", and 75 s gives "01:15".
            executeResultEntity["TimeConsuming"] = string.Format("{0}:{1}", timeSpan.LastTimeSpan.Minutes.ToString().PadLeft(2, '0'), timeSpan.LastTimeSpan.Seconds.ToString().PadLeft(2, '0'));
            executeResultEntity["WARNID"] = schedule.WarnId;
            executeResultEntity["WarnBillNo"] = schedule.WarnBillNo;
            executeResultEntity["WarnNAME"] = schedule.WarnName;
            executeResultEntity["EXECUTETYPE"] = ((int)executeType).ToString();
            // Statuses whose integer is below 10 are stored as decimal digits; larger values go
            // through Convert.ToChar, so an underlying value of 65 would be stored as "A".
            string executeStatus = (int)exeCute < 10 ? ((int)exeCute).ToString() : Convert.ToChar(exeCute).ToString();
            executeResultEntity["EXECUTESTATUS"] = executeStatus;
            executeResultEntity["EXECUTEINFO"] = executeMsg;
            executeResultEntity["FWARNLEVEL"] = ((int)schedule.Level).ToString();

            // Any other status, or an empty message list, keeps the status and message that were
            // passed in, and the header is saved without entries.
            if (warnMessage != null && warnMessage.MessageEntityList != null && warnMessage.MessageEntityList.Count > 0 && (int)exeCute == (int)WarnEnums.ExecuteStatus.Succeed)
            {
                // 解析成功的情况下，记录执行明细
                // 记录消息成功、失败的个数，用以计算是否一个成功都没有发出，如果都没有发出，则执行状态记为执行失败
                int failTimes = 0;
                //记录执行明细
                var entryEntitys = executeResultEntity["WarnExecuteDetail"] as DynamicObjectCollection;
                // Entry rows are created with the type of entity index 1 and added to the
                // WarnExecuteDetail collection of the header.
                var entryDynamicObjectType = executeResultMeta.GetEntity(1).DynamicObjectType;

                // [2] 发送方式
                int sendMode0 = 1;
                var strSend0 = sendMode0.ToString();

                // [3] 发送状态0-发送成功,1-发送失败
                int sendSuccess = 0;
                var success = sendSuccess.ToString();

                int sendError = 1;
                var error = sendError.ToString();

                // [6] 发送类型0-系统预置,1-用户
                int sendType = 0;
                var strSendType0 = sendType.ToString();

                // Only items whose MessageEntity is a MessageEntity get an entry; the same filter
                // is applied to totalTimes below.
                foreach (var msgItem in warnMessage.MessageEntityList.Where(x => x.MessageEntity is MessageEntity))
                {
                    var nMsgEye = msgItem.MessageEntity as MessageEntity;
                    var entryEntity = new DynamicObject(entryDynamicObjectType);

                    //[1] 标题content1
                    entryEntity["FTitle"] = nMsgEye.Title;
                    entryEntity["FContent"] = nMsgEye.Content;

                    if (nMsgEye.Title.Length > 200)
                    {
                        entryEntity["FTitle"] = nMsgEye.Title.Substring(0, 197) + "...";
                    }

                    if (nMsgEye.Content.Length > 500)
                    {
                        entryEntity["FContent"] = nMsgEye.Content.Substring(0, 497) + "...";
                    }

                    entryEntity["FSendMode"] = strSend0;
                    entryEntity["FSendtype"] = strSendType0;

                    entryEntity["FReceiverId_Id"] = nMsgEye.ReceiverId.ToString();

                    // A receiver id of 0 counts as a failed send with an empty-receiver remark;
                    // any other id is recorded as sent.
                    if (nMsgEye.ReceiverId.ToString() == "0")
                    {
                        entryEntity["FSendStatus"] = error;
                        entryEntity["FREMARK"] = ResManager.LoadKDString("发送失败，接收人为空", "002002030022583", SubSystemType.BASE);
                        failTimes++;
                    }
                    else
                    {
                        entryEntity["FSendStatus"] = success;
                        entryEntity["FREMARK"] = ResManager.LoadKDString("发送成功", "002002030019633", SubSystemType.BASE);
                    }

                    // Keys are serialized with needSerializeKey false here, while
                    // RecordWarnExecuteResult passes true.
                    entryEntity["FKeyValue"] = MessageItemKeyValueUtils.ToJSONString(msgItem.DataKeyValues, needSerializeKey: false);
                    entryEntity["FObjectTypeId"] = nMsgEye.ObjectTypeId;
                    entryEntity["FWARNLEVEL"] = ((int)msgItem.Level).ToString();
                    entryEntity["FSenderAccount"] = nMsgEye.SenderId.ToString();
                    entryEntity["FRecveiverAccount"] = nMsgEye.ReceiverId.ToString();
                    entryEntitys.Add(entryEntity);
                }
                // totalTimes uses the same filter as the loop, so failTimes == totalTimes means no
                // entry was sent. With 3 entries and one receiver of 0 the run becomes
                // PartSucceed; with three zeros it becomes Failed. When no item passes the filter,
                // both counts are 0 and the run is marked Failed.
                int totalTimes = warnMessage.MessageEntityList.Where(x => x.MessageEntity is MessageEntity).Count();

                // 一个都没有发送出去，则执行状态置为发送失败
                if (failTimes == totalTimes)
                {
                    // The downgraded status is stored as its integer text, overwriting the value
                    // written before the loop.
                    exeCute = WarnEnums.ExecuteStatus.Failed;
                    executeResultEntity["EXECUTESTATUS"] = ((int)exeCute).ToString();
                    executeResultEntity["EXECUTEINFO"] = ResManager.LoadKDString("发送失败，解析数据中接收人为空", "002002030022584", SubSystemType.BASE);
                }
                else if(failTimes > 0)
                {
                    exeCute = WarnEnums.ExecuteStatus.PartSucceed;
                    executeResultEntity["EXECUTESTATUS"] = ((int)exeCute).ToString();
                    executeResultEntity["EXECUTEINFO"] = ResManager.LoadKDString("部分发送成功，详情请看记录明细", "002002030022582", SubSystemType.BASE);
                }
            }
            // The header and its entries are saved together in one call.
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            saveService.Save(this.Context, executeResultMeta, new[] { executeResultEntity }, null, "");
        }

        /// <summary>
        /// 删除无效方案
        /// </summary>
        internal void DeleteWarnSet(List<string> warnIds)
        {
            // Deletes message-setting rows that no plan references: the LEFT JOIN on FWARNMSGID
            // leaves S.FID null for rows that no row of T_BAS_WARNSOLUTION points to.
            var str = @"DELETE FROM T_BAS_WARNMESSAGESET WHERE FID IN (
                        SELECT TT.FID FROM T_BAS_WARNMESSAGESET TT
                        LEFT JOIN T_BAS_WARNSOLUTION S ON S.FWARNMSGID= TT.FID
                        WHERE S.FID IS NULL)";
            DBUtils.Execute(this.Context, str);
            //删除相关在无效方案下的无效消息设置
            var strL = @" DELETE FROM T_BAS_WARNMESSAGESET_L WHERE FID IN (
                        SELECT TT.FID FROM T_BAS_WARNMESSAGESET_L TT
                        LEFT JOIN T_BAS_WARNSOLUTION S ON S.FWARNMSGID= TT.FID
                        WHERE S.FID IS NULL)";
            // The localized table is cleaned with the same orphan test, applied to its own FID
            // column.
            DBUtils.Execute(this.Context, strL);
        }

        /// <summary>
        /// Loads form metadata by form id through IMetaDataService and casts it to FormMetadata;
        /// the load runs again on every call.
        /// </summary>
        private FormMetadata GetFormMetadata(string formid)
        {
            //加载元数据
            var dentMetaService = ServiceHelper.GetService<IMetaDataService>();
            return (FormMetadata)dentMetaService.Load(this.Context, formid, true);
        }

        /// <summary>
        /// 更新执行方案所在行的状态
        /// </summary>
        /// <param name="schedule"></param>
        internal void UpdateStatus(Schedule schedule)
        {
            // Writes only FSTATUS and leaves FEXECUTETIME as it is; a schedule that is not a
            // WarnSchedule is skipped without SQL.
            var warnSchedule = schedule as WarnSchedule;
            if (warnSchedule == null)
            {
                return;
            }
            var sql = "UPDATE T_BAS_WarnSolution SET FSTATUS=@FSTATUS  WHERE FID=@FID";
            var param = new List<SqlParam>
            {
                new SqlParam("@FSTATUS", DbType.Int64, (int)schedule.Status),
                new SqlParam("@FID", DbType.AnsiString, warnSchedule.WarnId)
            };
            DBUtils.Execute(Context, sql, param);
        }
        /// <summary>
        /// 执行状态判断
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        internal bool CheckScheduleIsReadyAndUpdateStatus(Schedule schedule)
        {
            // Casts directly, so a schedule that is not a WarnSchedule throws here.
            string fid = ((WarnSchedule)schedule).WarnId;
            var warnNo = ((WarnSchedule)schedule).WarnBillNo;
            WarnReader scheduleReader = new WarnReader(Context);
            // Reads the plan again from the database, so the decision uses the stored status and
            // execute time rather than the values held in memory.
            var db_schedule = scheduleReader.GetWarnScheduleList(default(bool?), ExecuteType.Schedule, fid).FirstOrDefault();
            // No stored plan of this id for schedule execution: skip it and log the machine name.
            if (db_schedule == null)
            {
                Logger.Debug("BAS", string.Format("skip warn execute id:{0},machine:{1}", fid, Environment.MachineName));
                return false;
            }
            // A plan can be claimed when its stored status is None, or when it is Fault and its
            // stored execute time is not later than the requested one.
            if (db_schedule.Status == ScheduleStatus.None || (db_schedule.Status == ScheduleStatus.Fault && db_schedule.ExecuteTime <= schedule.ExecuteTime))
            {
                var sql = new StringBuilder();
                // [2] 将状态直接置为2，即为执行状态
                var systemTime=DateTime.Now;
                // The WHERE clause repeats the status just read, so if another machine changed the
                // row in the meantime this update matches nothing. The FEXECUTETIME <= now test
                // also leaves rows whose execute time is still in the future unclaimed.
                sql.Append("UPDATE T_BAS_WarnSolution SET  FSTATUS=2  WHERE FID=@FID AND FSTATUS=@FSTATUS AND FEXECUTETIME <= @FEXECUTETIME");
                var paramAlready = new List<SqlParam>
                {
                    new SqlParam("@FID",KDDbType.STRING,fid),
                    new SqlParam("@FSTATUS", DbType.Int64, (int)db_schedule.Status),
                    new SqlParam("@FEXECUTETIME",KDDbType.DATETIME,systemTime)
                };
                var retCount = DBUtils.Execute(Context, sql.ToString(), paramAlready);
                // Exactly one affected row means this caller owns the run; zero means the row
                // changed first or is not yet due.
                if (retCount == 1)
                {
                    Logger.Debug("BAS", string.Format("warn schedule execute id:{0},machine:{1},warnNo:{2}", fid, Environment.MachineName, warnNo));
                    return true;
                }
                else
                {
                    Logger.Debug("BAS", string.Format("skip warn schedule execute id:{0},machine:{1},warnNo:{2}", fid, Environment.MachineName, warnNo));
                    return false;
                }
            }
            else if (db_schedule.Status == ScheduleStatus.Succeed)
            {
                // A plan that Succeeded runs again only when its stored execute time is at least
                // 24 hours before the requested one. Stored 08:00 with a request at 07:59 the next
                // day is skipped, while 08:00 the next day runs. This branch returns true without
                // setting status 2.
                if (db_schedule.ExecuteTime.AddHours(24) <= schedule.ExecuteTime)
                {
                    return true;
                }
            }

            // Every other stored status, and a success less than 24 hours old, ends here as a
            // skip.
            Logger.Debug("BAS", string.Format("warn schedule skip execute id:{0},machine:{1},warnNo:{2}", fid, Environment.MachineName, warnNo));
            return false;
        }
        /// <summary>
        /// 初始化所有状态为执行中的监控，置为待执行
        /// </summary>
        internal void InitScheduleStatus()
        {
            var sql = new StringBuilder();
            // Moves every plan that is at status 2 back to 0 in one statement, whatever its
            // execute time.
            sql.Append("UPDATE T_BAS_WarnSolution SET  FSTATUS=0  WHERE FSTATUS=@FSTATUS ");
            var paramAlready = new List<SqlParam>
                {
                   new SqlParam("@FSTATUS",DbType.Int64,2)
                };
            DBUtils.Execute(Context, sql.ToString(), paramAlready);
        }

        /// <summary>
        /// Archives all execution logs into the backup tables and deletes them from the live
        /// tables, inside one required transaction, once the number of result rows reaches a
        /// threshold. It returns Backuped false when the count is below the threshold.
        /// </summary>
        public BackupResult BackupExecuteResult(Context ctx)
        {
            // Backuped starts true and stays true both after a full backup and when the threshold
            // text cannot be parsed as a number; in the second case nothing is copied and Complete
            // is not called.
            BackupResult backupResult = new BackupResult() { Backuped = true };
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                var userParaSvr = ServiceHelper.GetService<IUserParameterService>();
                //备份条件：监控日志数超过上限，可备份。
                var strLogIndex = userParaSvr.Load(ctx, "BAS_WarnExecuteResult", base.Context.UserId, "OutOffNumber");
                // The threshold comes from the user parameter OutOffNumber; a blank value falls
                // back to "30". With "30", 29 rows return false and 30 rows go on to the backup.
                if (string.IsNullOrWhiteSpace(strLogIndex))
                {
                    //超出上限设备
                    strLogIndex = "30";
                }
                double logIndex;
                if (double.TryParse(strLogIndex, out logIndex))
                {                   
                    var strCount = "select count(FEXECUTERESULTID) as fcount from t_bas_warnexecuteresult";
                    using (var readerCount = DBUtils.ExecuteReader(ctx, strCount))
                    {
                        if (readerCount.Read())
                        {
                            var nCount = readerCount.GetValue<int>("fcount");
                            // Returning here leaves the scope without Complete, at a point where
                            // nothing has been written; if the count query yields no row, the
                            // backup goes ahead.
                            if (nCount < logIndex)
                            {
                                backupResult.Backuped = false;
                                readerCount.Close();
                                return backupResult;
                            }

                        }
                        readerCount.Close();
                    }

                    var operatorUserId = ctx.UserId;
                    if (operatorUserId <= 0)
                    {
                        operatorUserId = FormConst.AdministratorID;
                    }

                    var dbService = ServiceHelper.GetService<IDBService>();
                    //临时表
                    using (var sessionScope = new SessionScope())
                    {

                        // The session temp table records the ids of all result rows at this
                        // moment. Every copy and delete below joins on it, so rows added after
                        // this snapshot are neither copied nor deleted.
                        string tmpTable = DBUtils.CreateSessionTemplateTable(ctx, "TM_BAS_WARNEXECUTERESULT", "(FEXECUTERESULTID varchar(36)  COLLATE database_default)");

                        string sqlCopyPart = "insert into " + tmpTable + " select FEXECUTERESULTID from t_bas_warnexecuteresult";
                        DBUtils.Execute(ctx, sqlCopyPart);


                        //分片，各个业务对象的数据分批备份到其它表中
                        List<Kingdee.BOS.App.Data.SqlObject> sqlList = new List<Kingdee.BOS.App.Data.SqlObject>();

                        // Header rows are copied first, column by column, into
                        // T_BAS_WARNEXECUTERESULTBK.
                        sqlCopyPart = @"insert into T_BAS_WARNEXECUTERESULTBK
                                           (  FEXECUTERESULTID, 
                                          FWARNOBJECT, 
                                          FWARNID, 
                                          FWARNNAME, 
                                          FWARNBILLNO, 
                                          FEXECUTESTARTTIME, 
                                          FEXECUTEENDTIME, 
                                          FTIMECONSUMING, 
                                          FEXECUTESTATUS, 
                                          FEXECUTETYPE, 
                                          FEXECUTEINFO, 
                                          FWARNLEVEL) select T_BAS_WARNEXECUTERESULT.FEXECUTERESULTID, 
                                          T_BAS_WARNEXECUTERESULT.FWARNOBJECT, 
                                          T_BAS_WARNEXECUTERESULT.FWARNID, 
                                          T_BAS_WARNEXECUTERESULT.FWARNNAME, 
                                          T_BAS_WARNEXECUTERESULT.FWARNBILLNO, 
                                          T_BAS_WARNEXECUTERESULT.FEXECUTESTARTTIME, 
                                          T_BAS_WARNEXECUTERESULT.FEXECUTEENDTIME, 
                                          T_BAS_WARNEXECUTERESULT.FTIMECONSUMING, 
                                          T_BAS_WARNEXECUTERESULT.FEXECUTESTATUS, 
                                          T_BAS_WARNEXECUTERESULT.FEXECUTETYPE, 
                                          T_BAS_WARNEXECUTERESULT.FEXECUTEINFO, 
                                          FWARNLEVEL from T_BAS_WARNEXECUTERESULT ";
                        sqlCopyPart += " inner join " + tmpTable + " on " + tmpTable + ".FEXECUTERESULTID=T_BAS_WARNEXECUTERESULT.FEXECUTERESULTID";

                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlCopyPart, new List<SqlParam>()));


                        //分片，各个业务对象的数据分批备份到其它表中


                        sqlCopyPart = @" INSERT INTO T_BAS_WARNEXECUTERESULTBK_L(FPKID
,FEXECUTERESULTID
,FWARNNAME
,FEXECUTEINFO
,FLOCALEID
) SELECT  T_BAS_WARNEXECUTERESULT_L.FPKID
,T_BAS_WARNEXECUTERESULT_L.FEXECUTERESULTID
,T_BAS_WARNEXECUTERESULT_L.FWARNNAME 
,T_BAS_WARNEXECUTERESULT_L.FEXECUTEINFO 
,T_BAS_WARNEXECUTERESULT_L.FLOCALEID FROM T_BAS_WARNEXECUTERESULT_L ";

                        // Localized header rows are limited to snapshot ids through their own
                        // FEXECUTERESULTID.
                        sqlCopyPart += string.Format(" INNER JOIN {0} ON {0}.FEXECUTERESULTID=T_BAS_WARNEXECUTERESULT_L.FEXECUTERESULTID", tmpTable);
                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlCopyPart, new List<SqlParam>()));



                        //分片，各个业务对象的数据分批备份到其它表中


                        sqlCopyPart = @" insert into T_BAS_WARNEXECUTEDETAILBK
                                           ( FDETAILID, 
                                          FEXECUTERESULTID, 
                                          FKEYVALUE , 
                                          FTITLE , 
                                          FCONTENT , 
                                          FSENDMODE, 
                                          FOBJECTTYPEID, 
                                          FSENDTYPE, 
                                          FSENDERACCOUNT, 
                                          FRECVEIVERACCOUNT, 
                                          FRECEIVERID , 
                                          FSENDSTATUS, 
                                          FWARNLEVEL, 
                                          FREMARK) select  T_BAS_WARNEXECUTEDETAIL.FDETAILID, 
                                          T_BAS_WARNEXECUTEDETAIL.FEXECUTERESULTID, 
                                          T_BAS_WARNEXECUTEDETAIL.FKEYVALUE , 
                                          T_BAS_WARNEXECUTEDETAIL.FTITLE , 
                                          T_BAS_WARNEXECUTEDETAIL.FCONTENT , 
                                          T_BAS_WARNEXECUTEDETAIL.FSENDMODE, 
                                          T_BAS_WARNEXECUTEDETAIL.FOBJECTTYPEID, 
                                          T_BAS_WARNEXECUTEDETAIL.FSENDTYPE, 
                                          T_BAS_WARNEXECUTEDETAIL.FSENDERACCOUNT, 
                                          T_BAS_WARNEXECUTEDETAIL.FRECVEIVERACCOUNT, 
                                          T_BAS_WARNEXECUTEDETAIL.FRECEIVERID , 
                                          T_BAS_WARNEXECUTEDETAIL.FSENDSTATUS, 
                                          T_BAS_WARNEXECUTEDETAIL.FWARNLEVEL, 
                                          T_BAS_WARNEXECUTEDETAIL.FREMARK from T_BAS_WARNEXECUTEDETAIL ";
                        // Detail rows belong to a snapshot header through FEXECUTERESULTID.
                        sqlCopyPart += " inner join " + tmpTable + " on " + tmpTable + ".FEXECUTERESULTID=T_BAS_WARNEXECUTEDETAIL.FEXECUTERESULTID";

                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlCopyPart, new List<SqlParam>()));


                        //分片，各个业务对象的数据分批备份到其它表中


                        sqlCopyPart = @" INSERT INTO T_BAS_WARNEXECUTEDETAILBK_L(FPKID
,FDETAILID
,FTITLE
,FCONTENT
,FREMARK
,FLOCALEID
) SELECT  T_BAS_WARNEXECUTEDETAIL_L.FPKID
,T_BAS_WARNEXECUTEDETAIL_L.FDETAILID
,T_BAS_WARNEXECUTEDETAIL_L.FTITLE 
,T_BAS_WARNEXECUTEDETAIL_L.FCONTENT 
,T_BAS_WARNEXECUTEDETAIL_L.FREMARK  
,T_BAS_WARNEXECUTEDETAIL_L.FLOCALEID FROM T_BAS_WARNEXECUTEDETAIL_L 
INNER JOIN T_BAS_WARNEXECUTEDETAIL ON T_BAS_WARNEXECUTEDETAIL.FDETAILID= T_BAS_WARNEXECUTEDETAIL_L.FDETAILID";
                        // Localized detail rows carry only FDETAILID, so they reach the snapshot
                        // through T_BAS_WARNEXECUTEDETAIL.
                        sqlCopyPart += string.Format(" INNER JOIN {0} ON {0}.FEXECUTERESULTID=T_BAS_WARNEXECUTEDETAIL.FEXECUTERESULTID", tmpTable);
                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlCopyPart, new List<SqlParam>()));


                        // Deletes are queued after all four copies. Localized detail rows go
                        // before detail rows because this statement finds them through
                        // T_BAS_WARNEXECUTEDETAIL; once the detail rows were gone, it would match
                        // nothing.
                        string sqlDelete = @"
DELETE FROM T_BAS_WARNEXECUTEDETAIL_L WHERE EXISTS(SELECT 1 FROM
T_BAS_WARNEXECUTEDETAIL
INNER JOIN {0}  ON {0}.FEXECUTERESULTID=T_BAS_WARNEXECUTEDETAIL.FEXECUTERESULTID
WHERE T_BAS_WARNEXECUTEDETAIL.FDETAILID= T_BAS_WARNEXECUTEDETAIL_L.FDETAILID
) ";
                        sqlDelete = string.Format(sqlDelete, tmpTable);
                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlDelete, new List<SqlParam>()));

                        // Detail rows are removed next, matched directly on FEXECUTERESULTID
                        // against the snapshot.
                        sqlDelete = "delete from T_BAS_WARNEXECUTEDETAIL WHERE EXISTS(SELECT 1 FROM " + tmpTable + " WHERE " + tmpTable + ".FEXECUTERESULTID=T_BAS_WARNEXECUTEDETAIL.FEXECUTERESULTID)";
                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlDelete, new List<SqlParam>()));

                        // Localized header rows are found through T_BAS_WARNEXECUTERESULT, so they
                        // must also be deleted before the header rows.
                        sqlDelete = @"
DELETE FROM T_BAS_WARNEXECUTERESULT_L WHERE EXISTS(SELECT 1 FROM
T_BAS_WARNEXECUTERESULT
INNER JOIN {0}  ON {0}.FEXECUTERESULTID=T_BAS_WARNEXECUTERESULT.FEXECUTERESULTID
WHERE T_BAS_WARNEXECUTERESULT.FEXECUTERESULTID= T_BAS_WARNEXECUTERESULT_L.FEXECUTERESULTID
) ";
                        sqlDelete = string.Format(sqlDelete, tmpTable);
                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlDelete, new List<SqlParam>()));
                        // Header rows are deleted last, once nothing else depends on them for
                        // matching.
                        sqlDelete = "delete from t_bas_warnexecuteresult WHERE EXISTS(SELECT 1 FROM " + tmpTable + " WHERE " + tmpTable + ".FEXECUTERESULTID=t_bas_warnexecuteresult.FEXECUTERESULTID)";
                        sqlList.Add(new Kingdee.BOS.App.Data.SqlObject(sqlDelete, new List<SqlParam>()));
                        // The eight statements run in one batch, in list order, inside the
                        // transaction.
                        DBUtils.ExecuteBatch(ctx, sqlList);
                        DBUtils.DropSessionTemplateTable(ctx, tmpTable);
                    }
                    // Complete is reached only after the batch has run and the temp table has been
                    // dropped, so the copies and deletes are committed together.
                    scope.Complete();
                }
            }
            return backupResult;
        }
        /// <summary>
        /// Marks inside-message detail rows as processed ("1") by the context user. Each id is
        /// bound as its own parameter; an empty list becomes IN(''), which matches no rows.
        /// </summary>
        public void UpdateProcessStatus(Context ctx, List<string> ids)
        {
            var idParamNames = new List<string>();
            var parameters = new List<SqlParam>();
            for (int i = 0; i < ids.Count; i++)
            {
                idParamNames.Add("@FID" + i);
                parameters.Add(new SqlParam("@FID" + i, DbType.AnsiString, ids[i]));
            }
            var sql = "UPDATE T_BAS_WARNINSIDEMESSAGE SET FProcessPersonId={0},FProcessStatus='1' WHERE FID IN({1})";
            // The user id is formatted into the SQL text as a number, while the ids stay
            // parameters.
            sql = string.Format(sql, ctx.UserId, idParamNames.Count > 0 ? string.Join(",", idParamNames.ToArray()) : "''");
            DBUtils.Execute(ctx, sql, parameters);
        }

        /// <summary>
        /// Saves one title-only merged record per given user with no detail rows. The title goes to
        /// FMergeTitle_L as text for all languages, with the configured ResultMaxNum in it. An
        /// empty list returns before any metadata is loaded.
        /// </summary>
        internal void RecordWarnMessageWhenOutOff(List<UserMember> list, WarnMessage warnMessage, WarnSchedule warnSchedule)
        {
            if (list.Count == 0)
            {
                return;
            }
            var insideMessageEntityList = new List<DynamicObject>();
            var insideMessageMeta = this.GetFormMetadata("BAS_WARNMERGEMESSAGE").BusinessInfo;

            foreach (var userMember in list)
            {
                var insideMessageEntity = new DynamicObject(insideMessageMeta.GetDynamicObjectType());
                insideMessageEntity["ID"] = SequentialGuid.NewGuid().ToString();
                // FormatAllLanguageValue fills the multi-language title, placing ResultMaxNum at
                // {0}.
                insideMessageEntity["FMergeTitle_L"] = WarnParserHelper.FormatAllLanguageValue(Context, "监控记录数超出上限（{0}），请重新设置合理的监控条件。", "002002000006129", warnMessage.MessageSetting.SendMessageRule.ResultMaxNum);
                insideMessageEntity["FRECEIVERID"] = userMember.Id;
                var messageSetDO = warnMessage.MessageSetting.WarnMessageSetDataObject;
                // Sender_Id is parsed with int.Parse, as in the other notice writers, so text that
                // is not an integer throws before the save.
                insideMessageEntity["FSENDERID_Id"] = int.Parse(messageSetDO["Sender_Id"].ToString());
                insideMessageEntity["FCREATETIME"] = DateTime.Now;
                insideMessageEntity["FWARNID"] = warnSchedule.WarnId;
                insideMessageEntity["FWARNLEVEL"] = 0.ToString();
                insideMessageEntity["FSTATUS"] = "0";

                insideMessageEntityList.Add(insideMessageEntity);
            }
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            saveService.Save(this.Context, insideMessageMeta, insideMessageEntityList.ToArray(), null, "");
        }

        /// <summary>
        /// Same shape as RecordWarnMessageWhenOutOff, but the title concerns the total message
        /// count and uses TotalResultMaxNum.
        /// </summary>
        internal void RecordWarnMessageWhenOutOffTotal(List<UserMember> list, WarnMessage warnMessage, WarnSchedule warnSchedule)
        {
            if (list.Count == 0)
            {
                return;
            }
            var insideMessageEntityList = new List<DynamicObject>();
            var insideMessageMeta = this.GetFormMetadata("BAS_WARNMERGEMESSAGE").BusinessInfo;

            foreach (var userMember in list)
            {
                var insideMessageEntity = new DynamicObject(insideMessageMeta.GetDynamicObjectType());

                insideMessageEntity["ID"] = SequentialGuid.NewGuid().ToString();
                string str = string.Format(ResManager.LoadKDString("监控消息总条数超出了上限（{0}），请重新设置合理的监控条件或减少接收人。", "002002030033703", SubSystemType.BASE), warnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum);
                // Only the multi-language value is stored; the single-language string built just
                // above does not reach the record.
                insideMessageEntity["FMergeTitle_L"] = WarnParserHelper.FormatAllLanguageValue(Context, "监控消息总条数超出了上限（{0}），请重新设置合理的监控条件或减少接收人。", "002002030033703", warnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum);
                insideMessageEntity["FRECEIVERID"] = userMember.Id;
                var messageSetDO = warnMessage.MessageSetting.WarnMessageSetDataObject;
                insideMessageEntity["FSENDERID_Id"] = int.Parse(messageSetDO["Sender_Id"].ToString());
                insideMessageEntity["FCREATETIME"] = DateTime.Now;
                insideMessageEntity["FWARNID"] = warnSchedule.WarnId;
                insideMessageEntity["FWARNLEVEL"] = 0.ToString();
                insideMessageEntity["FSTATUS"] = "0";

                insideMessageEntityList.Add(insideMessageEntity);
            }
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            saveService.Save(this.Context, insideMessageMeta, insideMessageEntityList.ToArray(), null, "");
        }
            

        /// <summary>
        /// Repository-based variant of RecordExecuteResult. It writes the same header fields and
        /// the same receiver-0 downgrade rule, but does not truncate title or content, and it links
        /// each detail to the header through FEXECUTERESULTID.
        /// </summary>
        internal void RecordWarnExecuteResult(WarnSchedule schedule, WarnMessage warnMessage, WarnScheduleExecuteTimeSpan timeSpan, Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteStatus exeCute, string executeMsg, ExecuteType executeType)
        {
            var executeResultRepository = new WarnExecuteResultRepository(Context);
            var executeResultEntity = executeResultRepository.CreateNewRow();

            var detailRepository = new WarnExecuteResultDetialRepository(Context);

            executeResultEntity["FWARNOBJECT"] = schedule.WarnObject;
            executeResultEntity["FEXECUTESTARTTIME"] = timeSpan.BeginTime;
            executeResultEntity["FEXECUTEENDTIME"] = timeSpan.EndTime;
            executeResultEntity["FTIMECONSUMING"] = string.Format("{0}:{1}", timeSpan.LastTimeSpan.Minutes.ToString().PadLeft(2, '0'), timeSpan.LastTimeSpan.Seconds.ToString().PadLeft(2, '0'));
            executeResultEntity["FWARNID"] = schedule.WarnId;
            executeResultEntity["FWARNBILLNO"] = schedule.WarnBillNo;
            executeResultEntity["FWARNNAME"] = schedule.WarnName;
            executeResultEntity["FEXECUTETYPE"] = ((int)executeType).ToString();
            string executeStatus = (int)exeCute < 10 ? ((int)exeCute).ToString() : Convert.ToChar(exeCute).ToString();
            executeResultEntity["FEXECUTESTATUS"] = executeStatus;
            executeResultEntity["FEXECUTEINFO"] = executeMsg;
            executeResultEntity["FWARNLEVEL"] = ((int)schedule.Level).ToString();

            if (warnMessage != null && warnMessage.MessageEntityList != null && warnMessage.MessageEntityList.Count > 0 && (int)exeCute == (int)Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteStatus.Succeed)
            {
                // 解析成功的情况下，记录执行明细
                int failTimes = 0;

                // 发送方式
                int sendMode0 = 1;
                var strSend0 = sendMode0.ToString();

                // 发送状态0-发送成功,1-发送失败
                int sendSuccess = 0;
                var success = sendSuccess.ToString();

                int sendError = 1;
                var error = sendError.ToString();

                // 发送类型0-系统预置,1-用户
                int sendType = 0;
                var strSendType0 = sendType.ToString();

                // CreateCachePKIds receives the full item count, including items that the filter
                // below skips.
                detailRepository.CreateCachePKIds(warnMessage.MessageEntityList.Count);
                foreach (var msgItem in warnMessage.MessageEntityList.Where(x => x.MessageEntity is MessageEntity))
                {
                    var nMsgEye = msgItem.MessageEntity as MessageEntity;
                    // Nothing here collects the rows returned by CreateNewRow; storing them is
                    // left to the repository's Save call at the end.
                    var detailEntity = detailRepository.CreateNewRow();
                    //[1] 标题content1
                    detailEntity["FTITLE"] = nMsgEye.Title;
                    detailEntity["FCONTENT"] = nMsgEye.Content;
                    detailEntity["FSENDMODE"] = strSend0;
                    detailEntity["FSENDTYPE"] = strSendType0;
                    detailEntity["FRECEIVERID"] = nMsgEye.ReceiverId.ToString();
                    if (nMsgEye.ReceiverId.ToString() == "0")
                    {
                        detailEntity["FSENDSTATUS"] = error;
                        detailEntity["FREMARK"] = ResManager.LoadKDString("发送失败，接收人为空", "002002030022583", SubSystemType.BASE);
                        failTimes++;
                    }
                    else
                    {
                        detailEntity["FSENDSTATUS"] = success;
                        detailEntity["FREMARK"] = ResManager.LoadKDString("发送成功", "002002030019633", SubSystemType.BASE);
                    }
                    // Keys are serialized with needSerializeKey true here, unlike the other detail
                    // writers, which pass false.
                    detailEntity["FKEYVALUE"] = MessageItemKeyValueUtils.ToJSONString(msgItem.DataKeyValues, needSerializeKey: true);
                    detailEntity["FOBJECTTYPEID"] = nMsgEye.ObjectTypeId;
                    detailEntity["FWARNLEVEL"] = ((int)msgItem.Level).ToString();
                    detailEntity["FSENDERACCOUNT"] = nMsgEye.SenderId.ToString();
                    detailEntity["FRECVEIVERACCOUNT"] = nMsgEye.ReceiverId.ToString();
                    // Each detail takes the header's FEXECUTERESULTID, as filled in when the
                    // header repository created that row.
                    detailEntity["FEXECUTERESULTID"] = executeResultEntity["FEXECUTERESULTID"];
                }

                // Same rule as in RecordExecuteResult: all entries failed gives Failed, some
                // failed gives PartSucceed, none failed keeps Succeed.
                int totalTimes = warnMessage.MessageEntityList.Where(x => x.MessageEntity is MessageEntity).Count();

                // 一个都没有发送出去，则执行状态置为发送失败
                if (failTimes == totalTimes)
                {
                    exeCute = WarnEnums.ExecuteStatus.Failed;
                    executeResultEntity["FEXECUTESTATUS"] = ((int)exeCute).ToString();
                    executeResultEntity["FEXECUTEINFO"] = ResManager.LoadKDString("发送失败，解析数据中接收人为空", "002002030022584", SubSystemType.BASE);
                }
                else if (failTimes > 0)
                {
                    exeCute = WarnEnums.ExecuteStatus.PartSucceed;
                    executeResultEntity["FEXECUTESTATUS"] = ((int)exeCute).ToString();
                    executeResultEntity["FEXECUTEINFO"] = ResManager.LoadKDString("部分发送成功，详情请看记录明细", "002002030022582", SubSystemType.BASE);
                }
            }
            // Detail rows are saved before the header row.
            detailRepository.Save();
            executeResultRepository.Save();
        }

        /// <summary>
        /// Records one parse run: a header row, detail and localized detail rows through
        /// AddDetialResult, and one localized header row per system language with the final message
        /// and plan name. warnMessage must not be null, because its item list is read directly.
        /// </summary>
        internal void AddExecuteResult(WarnSchedule schedule, WarnMessage warnMessage, WarnParseRunResult warnParseRunResult)
        {
            var executeResultRepository = new WarnExecuteResultRepository(Context);
            var executeResult_LRepository = new WarnExecuteResult_LRepository(Context);
            var executeResultEntity = executeResultRepository.CreateNewRow();
            var result = warnParseRunResult.ExecuteStatus;
            var executeType = warnParseRunResult.ExecuteType;
            executeResultEntity["FWARNOBJECT"] = schedule.WarnObject;
            executeResultEntity["FEXECUTESTARTTIME"] = warnParseRunResult.TimeSpan.BeginTime;
            executeResultEntity["FEXECUTEENDTIME"] = warnParseRunResult.TimeSpan.EndTime;
            executeResultEntity["FTIMECONSUMING"] = string.Format("{0}:{1}", warnParseRunResult.TimeSpan.LastTimeSpan.Minutes.ToString().PadLeft(2, '0'), warnParseRunResult.TimeSpan.LastTimeSpan.Seconds.ToString().PadLeft(2, '0'));
            executeResultEntity["FWARNID"] = schedule.WarnId;
            executeResultEntity["FWARNBILLNO"] = schedule.WarnBillNo;
            executeResultEntity["FWARNNAME"] = schedule.WarnName;
            executeResultEntity["FEXECUTETYPE"] = ((int)executeType).ToString();
            // Uses the same digit-or-character encoding of the status as RecordExecuteResult.
            string executeStatus = (int)result < 10 ? ((int)result).ToString() : Convert.ToChar(result).ToString();
            executeResultEntity["FEXECUTESTATUS"] = executeStatus;
            executeResultEntity["FWARNLEVEL"] = ((int)schedule.Level).ToString();

            ResultInfo<WarnEnums.ExecuteStatus> detailResult = new ResultInfo<WarnEnums.ExecuteStatus>();
            // The detail rows are saved inside AddDetialResult, before any header row below is
            // saved.
            detailResult = AddDetialResult(warnMessage.MessageEntityList, executeResultEntity["FEXECUTERESULTID"].ToString());

            //对详细记录的执行状态进行调整
            if (warnParseRunResult.ExecuteStatus == WarnEnums.ExecuteStatus.WarnOut)
            {
                detailResult.Result = WarnEnums.ExecuteStatus.PartSucceed;
            }


            List<LanguageInfo> languageInfos = Context.SysLanguages;
            LocaleValue resultMessage = warnParseRunResult.Message_L;
            // The order of this chain sets precedence. WarnOut gives PartSucceed with the run's
            // message. Otherwise, all receivers empty gives Failed, some empty gives PartSucceed,
            // AlreadyExecute gives Failed, and AllFailExecute gives PartSucceed. Any other case
            // keeps the status and message of the run. For example, Succeed with 2 of 5 receivers
            // at 0 becomes PartSucceed with the localized partial-send text.
            if (warnParseRunResult.ExecuteStatus == WarnEnums.ExecuteStatus.WarnOut)
            {
                result = WarnEnums.ExecuteStatus.PartSucceed;
                executeResultEntity["FEXECUTESTATUS"] = ((int)result).ToString();
                resultMessage = warnParseRunResult.Message_L;
            }
            else if (detailResult.Result == WarnEnums.ExecuteStatus.Failed)
            {
                result = WarnEnums.ExecuteStatus.Failed;
                executeResultEntity["FEXECUTESTATUS"] = ((int)result).ToString();
                string msg = ResManager.LoadKDString("发送失败，解析数据中接收人为空", "002002030022584", SubSystemType.BASE);
                // The message is loaded for every system language, so each localized header row
                // gets its own text.
                resultMessage = MultiLangUtil.LoadLanguageValue(languageInfos, msg, "002002030022584", SubSystemType.BASE);
            }
            else if (detailResult.Result == WarnEnums.ExecuteStatus.PartSucceed)
            {
                result = WarnEnums.ExecuteStatus.PartSucceed;
                executeResultEntity["FEXECUTESTATUS"] = ((int)result).ToString();
                string msg = ResManager.LoadKDString("部分发送成功，详情请看记录明细", "002002030022582", SubSystemType.BASE);
                resultMessage = MultiLangUtil.LoadLanguageValue(languageInfos, msg, "002002030022582", SubSystemType.BASE);
            }
            else if (warnParseRunResult.ExecuteStatus == WarnEnums.ExecuteStatus.AlreadyExecute)
            {
                // A run reported as AlreadyExecute is stored as Failed, keeping the run's own
                // message.
                result = WarnEnums.ExecuteStatus.Failed;//执行失败


                executeResultEntity["FEXECUTESTATUS"] = ((int)result).ToString();
                resultMessage = warnParseRunResult.Message_L;
            }
            else if (warnParseRunResult.ExecuteStatus == WarnEnums.ExecuteStatus.AllFailExecute)
            {
                result = WarnEnums.ExecuteStatus.PartSucceed;
                executeResultEntity["FEXECUTESTATUS"] = ((int)result).ToString();
                resultMessage = warnParseRunResult.Message_L;
            }


            // One localized header row per system language; FEXECUTEINFO is written only in these
            // rows, never on the header row itself.
            foreach (var lg in languageInfos)
            {

                var WarnExecuteResult_LRowcQ = executeResult_LRepository.CreateNewRow();
                WarnExecuteResult_LRowcQ["FEXECUTERESULTID"] = executeResultEntity["FEXECUTERESULTID"];
                WarnExecuteResult_LRowcQ["FLOCALEID"] = lg.LocaleId;
                WarnExecuteResult_LRowcQ["FEXECUTEINFO"] = resultMessage[lg.LocaleId];
                // When the run carries no localized name, the plan's single WarnName is used for
                // every language.
                WarnExecuteResult_LRowcQ["FWARNNAME"] = warnParseRunResult.WarnName == null ? schedule.WarnName : warnParseRunResult.WarnName[lg.LocaleId];
            }
            // Localized header rows are saved before the header row.
            executeResult_LRepository.Save();
            executeResultRepository.Save();

        }

        /// <summary>
        /// Writes one detail row per item and one localized row per item and language. It reports
        /// None, PartSucceed or Failed depending on how many items have receiver 0. A null or empty
        /// list writes nothing and returns None with Successful true.
        /// </summary>
        private ResultInfo<Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteStatus> AddDetialResult(List<WarnMessageItem> messageItemList,string id)
        {
            if (messageItemList == null || messageItemList.Count < 1)
            {
                return new ResultInfo<WarnEnums.ExecuteStatus>()
                {
                    Result = WarnEnums.ExecuteStatus.None,
                    Successful = true,
                };
            }
            var languageInfos = this.Context.SysLanguages;
            var detailRepository = new WarnExecuteResultDetialRepository(Context);
            var detailRepository_L = new WarnExecuteResultDetial_LRepository(Context);
            var result = new ResultInfo<WarnEnums.ExecuteStatus>();
            result.Result = WarnEnums.ExecuteStatus.None;
            int failTimes = 0;
            // [2] 发送方式
            int sendMode0 = 1;
            var strSend0 = sendMode0.ToString();

            // [3] 发送状态0-发送成功,1-发送失败
            int sendSuccess = 0;
            var success = sendSuccess.ToString();

            int sendError = 1;
            var error = sendError.ToString();

            // [6] 发送类型0-系统预置,1-用户
            int sendType = 0;
            var strSendType0 = sendType.ToString();
            // Both repositories receive the item count before any row is created.
            detailRepository.CreateCachePKIds( messageItemList.Count);
            detailRepository_L.CreateCachePKIds(messageItemList.Count);
            foreach (var warnMsgItem in messageItemList)
            {
                var nMsgItem = warnMsgItem.MessageEntity as MessageEntity;
                // Items are cast without filtering, so each one is expected to carry a
                // MessageEntity; title and content go only to the localized rows.
                var detailEntity = detailRepository.CreateNewRow();
                //[1] 标题content1
                detailEntity["FSENDMODE"] = strSend0;
                detailEntity["FSENDTYPE"] = strSendType0;
                detailEntity["FRECEIVERID"] = nMsgItem.ReceiverId.ToString();
                detailEntity["FKEYVALUE"] = MessageItemKeyValueUtils.ToJSONString(warnMsgItem.DataKeyValues, needSerializeKey: false);
                detailEntity["FOBJECTTYPEID"] = nMsgItem.ObjectTypeId;
                detailEntity["FWARNLEVEL"] = ((int)warnMsgItem.Level).ToString();
                detailEntity["FSENDERACCOUNT"] = nMsgItem.SenderId.ToString();
                detailEntity["FRECVEIVERACCOUNT"] = nMsgItem.ReceiverId.ToString();

                detailEntity["FEXECUTERESULTID"] = id;
                var resultMessage = new LocaleValue();
                // A receiver of 0 is a failed send whose remark comes in every language; any other
                // receiver is recorded as sent.
                if (nMsgItem.ReceiverId.ToString() == "0")
                {
                    detailEntity["FSENDSTATUS"] = error;
                    resultMessage = MultiLangUtil.LoadLanguageValue(languageInfos, "发送失败，接收人为空", "002002030022583", SubSystemType.BASE);
                    failTimes++;
                }
                else
                {
                    detailEntity["FSENDSTATUS"] = success;
                    resultMessage = MultiLangUtil.LoadLanguageValue(languageInfos, "发送成功", "002002030019633", SubSystemType.BASE);
                }

                foreach (var l in languageInfos)
                {
                    var WarnExecuteResultDetail_LRow = detailRepository_L.CreateNewRow();

                    WarnExecuteResultDetail_LRow["FDETAILID"] = detailEntity["FDETAILID"];
                    WarnExecuteResultDetail_LRow["FLOCALEID"] = l.LocaleId;
                    // Title and content for each language come from MessageEntity_L when it
                    // exists; otherwise every language gets the same single-language text. Both
                    // paths truncate to 200 and 500 characters, ending in "...".
                    if (warnMsgItem.MessageEntity_L != null)
                    {
                        WarnExecuteResultDetail_LRow["FTITLE"] = warnMsgItem.MessageEntity_L.Title[l.LocaleId];
                        WarnExecuteResultDetail_LRow["FCONTENT"] = warnMsgItem.MessageEntity_L.Content[l.LocaleId];
                        if (warnMsgItem.MessageEntity_L.Title[l.LocaleId].Length > 200)
                        {
                            WarnExecuteResultDetail_LRow["FTITLE"] = warnMsgItem.MessageEntity_L.Title[l.LocaleId].Substring(0, 197) + "...";
                        }

                        if (warnMsgItem.MessageEntity_L.Content[l.LocaleId].Length > 500)
                        {
                            WarnExecuteResultDetail_LRow["FCONTENT"] = warnMsgItem.MessageEntity_L.Content[l.LocaleId].Substring(0, 497) + "...";
                        }
                    }
                    else
                    {
                        WarnExecuteResultDetail_LRow["FTITLE"] = nMsgItem.Title;
                        WarnExecuteResultDetail_LRow["FCONTENT"] = nMsgItem.Content;
                        if (nMsgItem.Title.Length > 200)
                        {
                            WarnExecuteResultDetail_LRow["FTITLE"] = nMsgItem.Title.Substring(0, 197) + "...";
                        }

                        if (nMsgItem.Content.Length > 500)
                        {
                            WarnExecuteResultDetail_LRow["FCONTENT"] = nMsgItem.Content.Substring(0, 497) + "...";
                        }
                    }
                    // The remark is picked per language from the values loaded for this item.
                    WarnExecuteResultDetail_LRow["FREMARK"] = resultMessage[l.LocaleId];
                }


            }
            // With 4 items, 4 empty receivers give Failed, 1 gives PartSucceed, and 0 leaves the
            // result at None.
            int totalTimes = messageItemList.Count();

            // 一个都没有发送出去，则执行状态置为发送失败
            if (failTimes == totalTimes)
            {
                result.Result = WarnEnums.ExecuteStatus.Failed;
            }
            else if (failTimes > 0)
            {
                result.Result = WarnEnums.ExecuteStatus.PartSucceed;
            }
            // Detail rows are saved before their localized rows.
            detailRepository.Save();
            detailRepository_L.Save();
            return result;
        }
    }
}
