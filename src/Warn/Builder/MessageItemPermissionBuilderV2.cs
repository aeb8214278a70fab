/*
 * Builds warning message items for each user from the warning rows already loaded, without
 * querying them again. For each row it gathers the receivers (the fixed users plus the users
 * resolved from that row's variables) and reads the row's organization id. For bill data sources
 * it checks the user's function permission for each organization and user pair, and caches the
 * result in a WarnPermissionContianer so each pair reaches the permission service once. Report
 * sources skip the check. Rows that pass are grouped per user, and then each user's rows become
 * message items, each with a display record, a card record and an entry under the user id in the
 * shared WarnMessage.
 */
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
    public class MessageItemPermissionBuilderV2 : MessageItemBuilder
    {
        public MessageItemPermissionBuilderV2(ParsingContext parsingContext) : base(parsingContext)
        {
        }

        public override List<WarnMessageItem> CreateMessageItemList()
        {
            // The send rule's merge-title setting is copied onto the message before any item is
            // built.
            WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            UserMemberReceiverCollection userMemberReceiverCollection = GetWarnSoluctionUserMemberReciverCollection(WarnMessage);
            var messageEntityList = CreateUserWarnMessageItemList(userMemberReceiverCollection, this.ParsingContext.WarnDataFilterParameter);
            this.ParsingContext.WarnMessage.MessageEntityList = messageEntityList;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserMemberReceiverCollection userMemberReceivers, WarnDataFilterParameter dataFilter)
        {
            var formId = this.ParsingContext.WarnDataSourceMetadata.Id;

            var msgItemsList = new List<WarnMessageItem>();


            WarnPermissionContianer permissionContianer = null;
            if (!this.ParsingContext.IsReportDataSource)
            {
                // The container exists only for bill sources; report sources never reach
                // CheckPermission, so the null container is never used.
                permissionContianer = new WarnPermissionContianer(formId, this.ParsingContext.WarnDataSourceBusinessInfo.GetForm().SupportPermissionControl);
            }

            // Collects the rows that pass for each user, so each user's items are built together
            // in the second loop.
            UserMemberWarnDataDictionary userWarnDatas = new UserMemberWarnDataDictionary();

            foreach (var rowData in WarnMessage.WarnObjectDataCollection.Rows)
            {
                // The receivers are worked out per row, so a variable user gets only the rows that
                // resolve to them.
                var userMembers = GetUserVariableMembers(userMemberReceivers, rowData);

                // The org id stays 0 for report sources, and also when the row has no organization
                // value.
                long orgId = 0;
                if (!this.ParsingContext.IsReportDataSource)
                {
                    orgId = GetDefaultOrgId(this.ParsingContext.WarnDataSourceBusinessInfo, rowData);
                }
                foreach (var user in userMembers)
                {
                    var userId = long.Parse(user.Id);

                    var testPassed = false;
                    if (!this.ParsingContext.IsReportDataSource)
                    {
                        // Each row is checked against its own organization, so a user can pass for
                        // some rows and fail for others.
                        if (CheckPermission(orgId, userId, permissionContianer))
                        {
                            testPassed = true;
                        }
                    }
                    //移动端报表不验证权限
                    else
                    {
                        testPassed = true;
                    }
                    if (testPassed)
                    {
                        // Only passing pairs are recorded; a user with no passing rows gets no
                        // messages.
                        userWarnDatas.Add(userId, user, rowData);
                    }
                }
            }


            foreach (var u in userWarnDatas.GetValues())
            {
                var userMember = u.UserMember;
                var warnRowDatas = u.WarnDatas;
                // The system time is read once per user and stamped as FCreateTime on that user's
                // records.
                DateTime systemTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(this.ParsingContext.Context);
                // Uses the row-enumerable overload with the user's grouped rows.
                var items = CreateUserMessageItems(userMemberReceivers, warnRowDatas, userMember);
                foreach (var item in items)
                {
                    msgItemsList.Add(item);
                    // The variables are read again from the item's own row, so the display and
                    // card data match that row.
                    var dataRowValues = WarnMessageVariableContianer.GetDataSourceRowVariables(item.WarnRowData);


                    //添加到展示消息
                    SendDisplayWarnMessage sendDisplayWarnMessage = new SendDisplayWarnMessage(DisplayMessageBusinessInfo.GetDynamicObjectType());
                    Dictionary<string, object> showcardDictionary = WarnDetailDisplayHelper.GetDisplayFieldKeyValue(dataRowValues, this.ParsingContext.Context, ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId));
                    // The display field values for this warning id are serialized to JSON and kept
                    // both as an object and as the FData string.
                    JSONObject detailData = JSONObject.Parse(KDObjectConverter.SerializeObject(showcardDictionary));
                    sendDisplayWarnMessage.Data = detailData;
                    sendDisplayWarnMessage.WarnMessageItem = item;
                    sendDisplayWarnMessage["FData"] = detailData.ToJSONString();
                    sendDisplayWarnMessage["FidMsgID"] = item.MessageDetialPKId;
                    sendDisplayWarnMessage["FUserID"] = u.UserId;
                    sendDisplayWarnMessage["FCreateTime"] = systemTime;
                    WarnMessage.SendDisplayWarnMessageCollection.Add(sendDisplayWarnMessage);

                    //添加到展示卡片消息
                    SendWarnCardMessage sendWarnCardMessage = new SendWarnCardMessage(WarnCardMessageBusinessInfo.GetDynamicObjectType());
                    // The card record is built like the display record but uses the card field
                    // settings, and it also stores FWarnId.
                    Dictionary<string, object> showCardDictionary = WarnCardSetHelper.GetWarnCardFieldKeyValue(dataRowValues, this.ParsingContext.Context, ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId));
                    JSONObject detailData1 = JSONObject.Parse(KDObjectConverter.SerializeObject(showCardDictionary));
                    sendWarnCardMessage.Data = detailData1;
                    sendWarnCardMessage.WarnMessageItem = item;
                    sendWarnCardMessage["FData"] = detailData1.ToJSONString();
                    sendWarnCardMessage["FidMsgID"] = item.MessageDetialPKId;
                    sendWarnCardMessage["FUserID"] = u.UserId;
                    sendWarnCardMessage["FCreateTime"] = systemTime;
                    sendWarnCardMessage["FWarnId"] = ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId);
                    WarnMessage.SendWarnCardMessageCollection.Add(sendWarnCardMessage);

                    // The item is registered under the numeric user id kept in the group, so no
                    // further parsing is needed here.
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(u.UserId, item);
                }

            }


            return msgItemsList;
        }


        /// <summary>
        /// Adapts a whole data collection to its rows for the overload below.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(
           UserMemberReceiverCollection userMemberReceivers,
           WarnObjectDataCollection collection,
           UserMember userMember)
        {
            return CreateUserMessageItems(userMemberReceivers, collection.GetRows(), userMember);
        }




        /// <summary>
        /// For each row it applies the same variable-receiver rule: when variable members exist, a
        /// row is kept only if it resolves to this user or the user is a normal receiver. Rows
        /// whose message entity cannot be built are skipped, and the rest are addressed to the
        /// user.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(
            UserMemberReceiverCollection userMemberReceivers,
            IEnumerable<WarnRowData> rowDatas,
            UserMember userMember)
        {
            List<WarnMessageItem> msgItemsList = new List<WarnMessageItem>();

            //获取一下消息变量中的预警数据源Field变量

            var dataSourceVaribles = WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();
            var valueDic = WarnMessageVariableContianer.WarnSolutionVariables;
            var warnDataread = new WarnMessageReceiverService();

            foreach (WarnRowData rowData in rowDatas)
            {
                long receiverId = long.Parse(userMember.Id);

                VariableValueDictionary variableDic = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);

                //如果存在非常用人的系统默认变量
                if (userMemberReceivers.UserVariableMembers.Count > 0)
                {
                    // The receivers are resolved again from this row's variable values, separately
                    // from the grouping step.
                    var variableMemsers = warnDataread.GetVariablesReceivers(this.ParsingContext.Context,
                        userMemberReceivers.UserVariableMembers,
                        variableDic.GetKeyStringValues());

                    if (!variableMemsers.Any(c => c.Id == userMember.Id) &&
                        !userMemberReceivers.ContiansNomalUserId(receiverId))
                    {
                        continue;
                    }
                }


                // The mobile message is created first so it can be filled by CreateMessageEntity
                // and carried into the item.
                var mobileMessage = CreateMoblieMessage();
                MessageEntityExt messageExt = CreateMessageEntity(variableDic, rowData, mobileMessage);
                var messageEntity = messageExt?.MessageEntity;
                if (messageExt == null || messageEntity == null)
                {
                    continue;
                }
                messageEntity.ReceiverId = receiverId;
                messageEntity.ReceiversDisp = userMember.Name;
                var messageEntity_L = messageExt.GetMessageEntity_L();
                var warnMessageItem = CreateWarnMessageItem(rowData, messageEntity, messageEntity_L, mobileMessage);
                msgItemsList.Add(warnMessageItem);
            }

            return msgItemsList;
        }



        /// <summary>
        /// A cached result is returned without calling the service. Otherwise the form-level
        /// function permission is checked for this organization and user, and the result is cached
        /// whether it passed or failed. For example, two rows with org 100 for user 7 lead to one
        /// service call, and the second row reads the cache.
        /// </summary>
        protected virtual bool CheckPermission(long orgId, long userId, WarnPermissionContianer permissionContianer)
        {
            var passed = false;
            if (permissionContianer.TryGetPassed(orgId, userId, out passed))
            {
                return passed;
            }
            // The business object is scoped to the organization given to the constructor, together
            // with the form, the user and the permission-control flag.
            BusinessObject businessObject = new BusinessObject(orgId)
            {
                Id = permissionContianer.FormId,
                UserId = userId,
                PermissionControl = permissionContianer.SupportPermissionControl
            };
            var watchResult = ServiceFactory.GetPermissionService(this.ParsingContext.Context)
                .FuncPermissionAuth(this.ParsingContext.Context, businessObject, "6e44119a58cb4a8e86f6c385e14a17ad");
            // Caching before returning means later rows with the same organization and user skip
            // the service call.
            permissionContianer.AddOrSet(orgId, userId, watchResult.Passed);
            if (watchResult.Passed)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 获取消息接收者
        /// </summary>
        /// <param name="userMemberReceivers"></param>
        /// <param name="warnRowData"></param>
        /// <returns></returns>
        private List<UserMember> GetUserVariableMembers(UserMemberReceiverCollection userMemberReceivers, WarnRowData warnRowData)
        {
            // ToList gives a new list, so adding variable users below does not change the receiver
            // collection.
            var items = userMemberReceivers.AllUserMembers.ToList();
            //没有变量人员，则返回
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return items;
            }

            //获取当前预警行数据的接收人
            var warnDataread = new WarnMessageReceiverService();
            // The row's variable values decide which variable members resolve to real users.
            VariableValueDictionary variableDic = WarnMessageVariableContianer.GetDataSourceRowVariables(warnRowData);
            var variableMemsers = warnDataread.GetVariablesReceivers(this.ParsingContext.Context,
                userMemberReceivers.UserVariableMembers,
                variableDic.GetKeyStringValues());

            //合并人员
            foreach (var user in variableMemsers)
            {
                // Users are matched by Id, so a variable user who is already a fixed receiver is
                // not added twice.
                if (!items.Any(c => c.Id == user.Id))
                {
                    items.Add(user);
                }
            }
            return items;
        }

        /// <summary>
        /// Returns 0 when no organization field is configured or the row value is missing or null.
        /// Otherwise the value's text goes through int.Parse and is widened to long, so a value of
        /// "100" gives 100.
        /// </summary>
        protected long GetDefaultOrgId(BusinessInfo businessInfo, WarnRowData warnRowData)
        {
            var orgField = this.ParsingContext.DataSourceOrgField;
            if (this.ParsingContext.DataSourceOrgField == null)
            {
                return 0;
            }
            var variableReader = this.ParsingContext.VariableValueReader;
            object value = null;
            // Wraps the organization field as a variable field so the shared VariableValueReader
            // can read it from the row.
            var variableField = new WarnVariableField(orgField.FieldName)
            {
                FormField = orgField
            };
            if (variableReader.TryGetValue(warnRowData, variableField, out value)
                && value != null)
            {
                return int.Parse(value.ToString());
            }
            return 0;
        }
    }
}
