/*
 * Builds warning message items for each receiving user, limiting the warning data to what that
 * user may see. CreateMessageItemList first resolves the receivers and adds the users produced by
 * row variables from the warning rows already loaded. It then checks function permission for each
 * user and joins that user's data rule to the base filter with AND. It runs the data source query
 * again (a bill query or a report), and each returned row that CreateUserMessageItems keeps
 * becomes a message item. Each item also gets a display record and a card record with the same
 * JSON field data, and it is registered under the user in the shared WarnMessage.
 */
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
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
using System.Text;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
    public class MessageItemPermissionBuilder : MessageItemBuilder
    {
        public MessageItemPermissionBuilder(ParsingContext parsingContext) : base(parsingContext)
        {
        }

        public override List<WarnMessageItem> CreateMessageItemList()
        {
            // The send rule's merge-title setting is copied onto the message before any item is
            // built.
            WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            UserMemberReceiverCollection userMemberReceiverCollection = GetWarnSoluctionUserMemberReciverCollection(WarnMessage);           
            // Variable receivers come from every warning row already loaded, so users found only
            // through row values still get their own permission-filtered query below.
            userMemberReceiverCollection = RefreshMessageUserVariableMembers(userMemberReceiverCollection);
            var messageEntityList = CreateUserWarnMessageItemList(userMemberReceiverCollection, this.ParsingContext.WarnDataFilterParameter);
            // The list is stored on the shared WarnMessage and returned from there, so the caller
            // and the message hold the same list.
            this.ParsingContext.WarnMessage.MessageEntityList = messageEntityList;            
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }
        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserMemberReceiverCollection userMemberReceivers, WarnDataFilterParameter dataFilter)
        {

            List<WarnMessageItem> msgItemsList = new List<WarnMessageItem>();


            // The base filter is read once, before the loop, because the same parameter objects
            // are overwritten for each user. Each user's filter is then the base filter AND that
            // user's own rule, and rules from earlier users do not pile up.
            string filter = string.Empty;
            if (!dataFilter.IsReport)
            {
                filter = dataFilter.SqlBuilderParameter.FilterClauseWihtKey;
            }
            else
            {
                filter = dataFilter.ReportParameter.FilterParameter.FilterString;
            }

            string userDataRule;
            string dataFilterAdd;

            WarnObjectDataCollection objFinalData = null;  //转换后的最终数据


            foreach (UserMember user in userMemberReceivers.AllUserMembers)
            {
                userDataRule = string.Empty;

                // A user who fails the check gets no query and no messages.
                if (!CheckPermission(user.Id, out userDataRule))
                {
                    continue;
                }
                // For example, a base filter A and a user rule B become one filter string joining
                // A and B with AND.
                dataFilterAdd = GetFilterString(filter, userDataRule);

                objFinalData = null;
                
                if (!dataFilter.IsReport)
                {
                    SqlBuilderParameter sqlParam = dataFilter.SqlBuilderParameter;
                    // The shared parameter is changed in place, so after the loop it holds the
                    // filter of the last user who passed the check.
                    sqlParam.FilterClauseWihtKey = dataFilterAdd;
                    DynamicObject[] objs = DBServiceHelper.LoadDynamicObjectData(this.ParsingContext.Context,
                      this.ParsingContext.WarnDataSourceQueryInfo.QueryInfo,
                      sqlParam);                    
                    objFinalData = new WarnDynamicObjectCollection(objs);

                }
                else
                {
                    RptParams param = dataFilter.ReportParameter;
                    // The report path joins the same filter again and turns a null result into an
                    // empty string.
                    param.FilterParameter.FilterString = GetFilterString(filter, userDataRule) ?? string.Empty;
                    DataTable datas = DBServiceHelper.LoadReportData(this.ParsingContext.Context,
                        this.ParsingContext.WarnDataSourceBusinessInfo,
                        param);
                    objFinalData = new WarnDataTable(datas);
                }

                // A user whose filtered query returns no rows gets no messages.
                if (objFinalData == null || objFinalData.Count == 0)
                {
                    continue;
                }
                // The system time is read once per user and stamped as FCreateTime on every
                // display and card record for that user.
                DateTime systemTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(this.ParsingContext.Context);
                // Rows can be dropped inside CreateUserMessageItems, so there can be fewer items
                // than returned rows.
                var items = CreateUserMessageItems(userMemberReceivers, objFinalData, user);
                foreach (var item in items)
                {
                    msgItemsList.Add(item);
                    // The variables are read again from the item's own row, so the display and
                    // card data match the exact row behind the item.
                    var dataRowValues = WarnMessageVariableContianer.GetDataSourceRowVariables(item.WarnRowData);

                    //添加到展示消息
                    SendDisplayWarnMessage sendDisplayWarnMessage = new SendDisplayWarnMessage(DisplayMessageBusinessInfo.GetDynamicObjectType());
                    // The display record holds the field values picked for this warning id,
                    // serialized to JSON. They are kept both as an object and as the FData string,
                    // and FidMsgID links the record to the item's detail key.
                    Dictionary<string, object> showcardDictionary = WarnDetailDisplayHelper.GetDisplayFieldKeyValue(dataRowValues, this.ParsingContext.Context, ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId));
                    JSONObject detailData = JSONObject.Parse(KDObjectConverter.SerializeObject(showcardDictionary));
                    sendDisplayWarnMessage.Data = detailData;
                    sendDisplayWarnMessage.WarnMessageItem = item;
                    sendDisplayWarnMessage["FData"] = detailData.ToJSONString();
                    sendDisplayWarnMessage["FidMsgID"] = item.MessageDetialPKId;
                    sendDisplayWarnMessage["FUserID"] = user.Id;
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
                    sendWarnCardMessage["FUserID"] = user.Id;
                    sendWarnCardMessage["FCreateTime"] = systemTime;
                    sendWarnCardMessage["FWarnId"] = ObjectUtils.GetString(this.ParsingContext.WarnSchedule.WarnId);
                    WarnMessage.SendWarnCardMessageCollection.Add(sendWarnCardMessage);

                    // long.Parse throws if a user id is not numeric.
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(long.Parse(user.Id), item);
                }                
            }
            return msgItemsList;
        }


        /// <summary>
        /// Turns each row into a message item addressed to one user. When the receivers include
        /// variable members, a row is kept only if its variables resolve to this user or the user
        /// is a normal receiver. Rows whose message entity cannot be built are skipped.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(
           UserMemberReceiverCollection userMemberReceivers, 
           WarnObjectDataCollection collection,
           UserMember userMember)
        {
            List<WarnMessageItem> msgItemsList = new List<WarnMessageItem>();

            //获取一下消息变量中的预警数据源Field变量

            var dataSourceVaribles = WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();
            var valueDic = WarnMessageVariableContianer.WarnSolutionVariables;
            var warnDataread = new WarnMessageReceiverService();

            foreach (WarnRowData rowData in collection.GetRows())
            {
                long receiverId = long.Parse(userMember.Id);

                VariableValueDictionary variableDic = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);

                //如果存在非常用人的系统默认变量
                if (userMemberReceivers.UserVariableMembers.Count > 0)
                {
                    // The receivers are resolved separately for each row from that row's variable
                    // key and string values.
                    var variableMemsers = warnDataread.GetVariablesReceivers(this.ParsingContext.Context,
                        userMemberReceivers.UserVariableMembers,
                        variableDic.GetKeyStringValues());

                    if (!variableMemsers.Any(c => c.Id == userMember.Id) &&
                        !userMemberReceivers.ContiansNomalUserId(receiverId))
                    {
                        continue;
                    }
                }


                // The mobile message is created first so CreateMessageEntity can fill it and
                // CreateWarnMessageItem can carry it into the item.
                var mobileMessage = CreateMoblieMessage();
                MessageEntityExt messageExt = CreateMessageEntity(variableDic, rowData, mobileMessage);
                var messageEntity = messageExt?.MessageEntity;
                if (messageExt == null || messageEntity == null)
                {
                    continue;
                }
                // The entity is addressed to this user by numeric id and display name, whoever the
                // message settings name.
                messageEntity.ReceiverId = receiverId;
                messageEntity.ReceiversDisp = userMember.Name;
                var messageEntity_L = messageExt.GetMessageEntity_L();
                var warnMessageItem = CreateWarnMessageItem(rowData, messageEntity, messageEntity_L, mobileMessage);
                msgItemsList.Add(warnMessageItem);
            }

            return msgItemsList;
        }

        private string GetFilterString(string strFilter, string strAddFilter)
        {
            return StringUtils.JoinFilterString(strFilter, strAddFilter, "AND");
        }

        /// <summary>
        /// 校验权限
        /// </summary>
        /// <param name="strUserId"></param>
        /// <param name="strUserDataRule"></param>
        /// <returns></returns>
        protected virtual bool CheckPermission(string strUserId, out string strUserDataRule)
        {
            // The result is false only when the check applies and fails. If FuncPermissionAuth
            // reports that the check does not apply, the user passes with an empty data rule.
            // Otherwise the user's data rule filter string is passed out.
            strUserDataRule = string.Empty;
            DataRuleFilterParamenter filterParameter = new DataRuleFilterParamenter(this.ParsingContext.WarnDataSourceMetadata.Id)
            {
                BusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo
            };
            long lUserId;
            // The TryParse result is ignored, so a non-numeric id is checked as user 0.
            long.TryParse(strUserId, out lUserId);
            filterParameter.UserId = lUserId;
            IPermissionService service = ServiceFactory.GetService<IPermissionService>(ParsingContext.Context);
            var permissionService = ServiceHelper.GetService<IPermissionService>();
            // The business object carries the form id, an empty pkId, the form's
            // permission-control flag and the user.
            var businessObject = new BusinessObject()
            {
                Id = filterParameter.BusinessInfo.GetForm().Id,
                pkId = "",
                PermissionControl = filterParameter.BusinessInfo.GetForm().SupportPermissionControl,
                SubSystemId = filterParameter.SubSystemId,
                UserId = filterParameter.UserId
            };
            // 过滤查看权限
            var watchResult = permissionService.FuncPermissionAuth(ParsingContext.Context, businessObject, filterParameter.PermissionItemId);
            // A check that does not apply counts as allowed, with no extra filter.
            if (!watchResult.PermissionAuth)
            {
                return true;
            }
            if (watchResult.Passed == false)
            {
                return false;
            }
            // The data rule is loaded for the data source form and this user; the caller joins its
            // filter string to the base filter with AND.
            var dataRuleFilter = service.LoadDataRuleFilter(ParsingContext.Context, filterParameter);
            strUserDataRule = dataRuleFilter.FilterString;
            return true;
        }



        /// <summary>
        /// Returns null when the root table or its entity is missing.
        /// </summary>
        private string GetEntryPkFieldName(BusinessInfo businessInfo)
        {
            if (businessInfo.RootTable != null && businessInfo.RootTable.Entity != null)
            {
                return businessInfo.RootTable.Entity.EntryPkFieldName;
            }
            return null;
        }


        /// <summary>
        /// 当变量中包含数据源单据字段时，刷新接收用户集合
        /// </summary>
        /// <param name="userMemberReceivers"></param>
        /// <returns></returns>
        private UserMemberReceiverCollection RefreshMessageUserVariableMembers(UserMemberReceiverCollection userMemberReceivers)
        {
            // With no variable members there is nothing to resolve, and the collection comes back
            // unchanged.
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return userMemberReceivers;
            }
            //如果预警数据集合没有对应的数据，那么不需要刷新
            if (WarnMessage.WarnObjectDataCollection.Count < 1)
            {
                // With no warning rows there are no values to resolve variables from.
                return userMemberReceivers;
            }
            var entryKey = GetEntryPkFieldName(ParsingContext.WarnDataSourceBusinessInfo);
            var warnDataread = new WarnMessageReceiverService();
            foreach (var rowData in WarnMessage.WarnObjectDataCollection.Rows)
            {
                var variableDic = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);
                var variableMemsers = warnDataread.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, variableDic.GetKeyStringValues());
                // The users resolved from each row are added to the same collection, which is
                // changed in place and returned.
                userMemberReceivers.AddVariableUserRange(variableMemsers);

            }
            return userMemberReceivers;
        }



    }
}
