/*
 * Builds per-recipient warning messages in which each user receives only the rows that user's
 * permissions allow. It first maps every receiver to either all rows or a set of recorded row
 * primary keys, expanding variable receivers row by row. Then, for each user, it checks functional
 * permission, joins the user's data rule onto the data-source filter, reloads list or report data,
 * and builds one message item per remaining row. Items are returned and also registered in the
 * shared WarnMessage under the receiver's numeric id, while the base class supplies WarnMessage,
 * the variable container and CreateMessageEntity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    [Obsolete("replace withe Kingdee.BOS.App.Core.Warn.Builder.WarnMessagePermissionBuilderOld")]
    internal class ObsoleteWarnMessagePermissionBuilderOld : ObsoleteWarnMessageBuilder
    {
        /// <summary>
        /// Built once per builder from the parsing context and reused for every user's reload of
        /// list or report data.
        /// </summary>
        WarnHelper _warnHelper;
        public ObsoleteWarnMessagePermissionBuilderOld(ParsingContext parsingContext): base(parsingContext)
        {            
            _warnHelper = new WarnHelper(parsingContext.Context, parsingContext.WarnObjectBusinessInfo, parsingContext.WarnDataSourceMetadata, parsingContext.WarnSolutionBusinessInfo);
        }

        public override List<WarnMessageItem> CreateWarnMessageItemList()
        {
            this.WarnMessage.MergeTileValue = this.WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;

            // The receiver map must exist before items are created, because it records which rows
            // each variable receiver was resolved from.
            UserMemberReceiverCollection userMemberReceivers = GetWarnSoluctionUserMemberReciverCollection(WarnMessage);
            UserWarnDataPrimayValueCollection dictUserMemberDatas = GetMessageReceiverRowDataInfo(userMemberReceivers);
            List<WarnMessageItem> warnMessageItems = this.CreateUserWarnMessageItemList(dictUserMemberDatas, this.ParsingContext.WarnDataFilterParameter);
            // The returned list is the same instance stored on the message, so later changes to
            // one are seen through the other.
            this.ParsingContext.WarnMessage.MessageEntityList = warnMessageItems;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        /// <summary>
        /// Runs the permission check, the filtered reload and item creation once per entry of the
        /// receiver map; users with no visible rows add nothing.
        /// </summary>
        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserWarnDataPrimayValueCollection dictUserMemberDatas, WarnDataFilterParameter dataFilter)
        {
            List<WarnMessageItem> warnMessageItems = new List<WarnMessageItem>();

            // The base filter text is captured once, before the loop. Each user's filter is joined
            // onto this original text, so data rules written back into the shared parameter
            // objects do not pile up. With base "A" and users with rules "R1" and "R2", the loads
            // use "A AND R1", then "A AND R2".
            string strFilter = string.Empty;
            if (!dataFilter.IsReport)
            {
                strFilter = dataFilter.SqlBuilderParameter.FilterClauseWihtKey;
            }
            else
            {
                strFilter = dataFilter.ReportParameter.FilterParameter.FilterString;
            }

            foreach (var kv in dictUserMemberDatas)
            {
                UserMember userMember = kv.Value.UserMember;
                string strUserDataRule = string.Empty;
                // A user who fails the check is skipped and receives no message at all.
                bool isPassed = this.CheckPermission(userMember.Id, out strUserDataRule);
                if (!isPassed)
                {
                    continue;
                }

                string newFilterString = GetFilterString(strFilter, strUserDataRule);

                WarnObjectDataCollection collection = null;
                if (!dataFilter.IsReport)
                {
                    SqlBuilderParameter builderParameter = dataFilter.SqlBuilderParameter;
                    // builderParameter is the object held by dataFilter itself, so this assignment
                    // replaces its filter for this user's load and the next one.
                    builderParameter.FilterClauseWihtKey = newFilterString;

                    DynamicObject[] dynamicObjects = this._warnHelper.LoadDynamicObjectData(this.ParsingContext.WarnDataSourceQueryInfo.QueryInfo, builderParameter);
                    collection = new WarnDynamicObjectCollection(dynamicObjects);
                }
                else
                {
                    RptParams rptParameter = dataFilter.ReportParameter;
                    rptParameter.FilterParameter.FilterString = GetFilterString(strFilter, strUserDataRule);
                    DataTable dataTable = this._warnHelper.LoadReportData(this.ParsingContext.WarnDataSourceBusinessInfo, rptParameter);
                    collection = new WarnDataTable(dataTable);
                }
                // An empty load for this user means there is nothing to warn about, so no items
                // are built.
                if (collection == null || collection.Count == 0)
                {
                    continue;
                }
                // The user's map entry carries IsAllRowData and the recorded primary keys, so row
                // selection for this user can follow them.
                List<WarnMessageItem> items = this.CreateUserMessageItems(collection, userMember, new UserWarnDataCollectionFilter(kv.Value));

                foreach (var item in items)
                {
                    warnMessageItems.Add(item);
                    // long.Parse requires UserMember.Id to be a numeric string; otherwise it
                    // throws and the whole build stops.
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(long.Parse(userMember.Id), item);
                }
            }

            return warnMessageItems;
        }

        /// <summary>
        /// Turns rows into message items for one user. With a filter, rows come from
        /// filter.GetRows(collection); without one, every row of the collection is used.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(WarnObjectDataCollection collection, UserMember userMember, UserWarnDataCollectionFilter userWarnDataCollectionFilter = null)
        {
            List<WarnMessageItem> warnMessageItems = new List<WarnMessageItem>();

            var warnObjectVariables = this.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();


            var warnSoluctionVariables = this.WarnMessageVariableContianer.WarnSolutionVariables;

            IEnumerable<WarnRowData> warnRowDatas = null;
            if (userWarnDataCollectionFilter != null)
            { 
                warnRowDatas = userWarnDataCollectionFilter.GetRows(collection);
            }
            else
            {
                warnRowDatas = collection.GetRows();
            }

            foreach (var row in warnRowDatas)
            {
                long userId = long.Parse(userMember.Id);
                //变量集合中加入预警方案与对象的变量
                var dataSourceVariableDic = this.WarnMessageVariableContianer.GetDataSourceRowVariables(row);

                WarnMobileMessage mobileMessage = null;
                // A new mobile message is created for each row when mobile sending is on, so every
                // item carries its own instance, which CreateMessageEntity also receives.
                if (this.WarnMessage.IsSendMobileMessage)
                {
                    mobileMessage = new WarnMobileMessage(this.WarnMessage.MobileStyles)
                    {
                        Title = this.WarnMessage.MobileTitle,
                        Content = this.WarnMessage.MobileContent,
                        IsMobileStyleByAppSelf = this.WarnMessage.IsMobileStyleByAppSelf
                    };
                }

                MessageEntity messageEntity = this.CreateMessageEntity(dataSourceVariableDic, row, mobileMessage, true);
                // Rows for which CreateMessageEntity returns null produce no item; otherwise the
                // entity is stamped with this user as receiver.
                if (messageEntity != null)
                {
                    messageEntity.ReceiverId = userId;
                    messageEntity.ReceiversDisp = userMember.Name;
                    var warnMsg = new WarnMessageItem(row, messageEntity)
                    {
                        Level = this.ParsingContext.WarnSchedule.Level,
                        MobileMessage = mobileMessage
                    };
                    warnMessageItems.Add(warnMsg);
                }
            }
            return warnMessageItems;
        }

        /// <summary>
        /// Combines the base filter and the user's data rule through StringUtils.JoinFilterString
        /// with "AND" as the connector.
        /// </summary>
        string GetFilterString(string strFilter, string strAddFilter)
        {
            return StringUtils.JoinFilterString(strFilter, strAddFilter, "AND");
        }
        /// <summary>
        /// 获取预警接收人的行数据对应的主键记录
        /// </summary>
        /// <param name="userMemberReceivers"></param>
        /// <returns></returns>
        private UserWarnDataPrimayValueCollection GetMessageReceiverRowDataInfo(UserMemberReceiverCollection userMemberReceivers)
        {
            // Every fixed receiver in AllUserMembers is added first with IsAllRowData true, and a
            // repeated id keeps the first entry. Variable receivers are then resolved row by row
            // from that row's variables, and the row's primary key is recorded for each resolved
            // user.
            UserWarnDataPrimayValueCollection dictUserMemberDatas = new UserWarnDataPrimayValueCollection();

            foreach (UserMember userMemner in userMemberReceivers.AllUserMembers)
            {
                long userId = long.Parse(userMemner.Id);
                if (!dictUserMemberDatas.ContainsKey(userId))
                {
                    dictUserMemberDatas.Add(userId, new UserWarnDataPrimayValue
                    {
                        UserMember = userMemner,
                        IsAllRowData = true
                    });
                }
            }

            // With no variable receivers, or with no data rows, only the fixed receivers remain
            // and each of them covers all rows.
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return dictUserMemberDatas;
            }

            if (WarnMessage.WarnObjectDataCollection.Count < 1)
            {
                return dictUserMemberDatas;
            }

            // This is null when the root table or its entity is missing, and a null or blank name
            // cannot tell rows apart.
            string primaryKeyName = this.GetEntryPkFieldName(this.ParsingContext.WarnDataSourceBusinessInfo);

            WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
            foreach (var rowData in WarnMessage.WarnObjectDataCollection.Rows)
            {
                Dictionary<string, string> dictVariables = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);
                List<UserMember> variableMembers = warnMessageReceiverService.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, dictVariables);

                foreach (var userMenber in variableMembers)
                {
                    UserWarnDataPrimayValue dictUserRowPrimaryValue = null;
                    long userId = long.Parse(userMenber.Id);
                    // A user first reached through a variable receiver covers all rows only when
                    // no key name exists. A user already in the map keeps that entry, so a fixed
                    // receiver stays at IsAllRowData true even if matched again through a row.
                    if (!dictUserMemberDatas.ContainsKey(userId))
                    {
                        dictUserRowPrimaryValue = new UserWarnDataPrimayValue
                        {
                            IsAllRowData = ObjectUtils.IsNullOrEmptyOrWhiteSpace(primaryKeyName),
                            UserMember = userMenber,
                            PrimaryKey = primaryKeyName
                        };
                        dictUserMemberDatas.Add(userId, dictUserRowPrimaryValue);
                    }
                    else
                    {
                        dictUserRowPrimaryValue = dictUserMemberDatas[userId];
                    }

                    // Rows whose key value is null are not recorded. Example: user 7 resolved from
                    // rows with keys 10 and 12 ends with two RowDataPrimaryValue entries under id
                    // 7.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(primaryKeyName))
                    {
                        object objPrimaryValue = WarnParserHelper.TryGetRowDataValue(rowData, primaryKeyName);
                        if (objPrimaryValue != null)
                        {
                            dictUserRowPrimaryValue.TryAdd(new RowDataPrimaryValue(rowData, objPrimaryValue.ToString()));
                        }
                    }
                }
            }

            return dictUserMemberDatas;
        }

        /// <summary>
        /// Runs functional permission auth for the data-source form and this user. A non-numeric id
        /// parses to 0 through TryParse. If the form is not under permission auth (PermissionAuth
        /// false), the user passes with an empty rule. If auth applies and fails, the result is
        /// false. Otherwise the user's data rule filter string is loaded through the context-bound
        /// service and returned through strUserDataRule.
        /// </summary>
        protected virtual bool CheckPermission(string strUserId, out string strUserDataRule)
        {
            strUserDataRule = string.Empty;
            DataRuleFilterParamenter param = new DataRuleFilterParamenter(this.ParsingContext.WarnDataSourceMetadata.Id);
            param.BusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo;
            long iUserId;
            long.TryParse(strUserId, out iUserId);
            param.UserId = iUserId;
            IPermissionService permission = ServiceFactory.GetService<IPermissionService>(this.ParsingContext.Context);

            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            BusinessObject businessObjct = new BusinessObject();
            businessObjct.Id = param.BusinessInfo.GetForm().Id;
            businessObjct.pkId = "";
            businessObjct.PermissionControl = param.BusinessInfo.GetForm().SupportPermissionControl;
            businessObjct.SubSystemId = param.SubSystemId;
            businessObjct.UserId = param.UserId;
            PermissionAuthResult permissionAuthResult = service.FuncPermissionAuth(this.ParsingContext.Context, businessObjct, param.PermissionItemId);
            if (!permissionAuthResult.PermissionAuth)
            {
                return true;
            }

            if (!permissionAuthResult.Passed)
            {
                return false;
            }
            DataRuleFilterObject dataRuleFilterObject = permission.LoadDataRuleFilter(this.ParsingContext.Context, param);
            strUserDataRule = dataRuleFilterObject.FilterString;
            return true;
        }

        /// <summary>
        /// Returns the root entity's entry key field name, or null when the root table or its
        /// entity is absent.
        /// </summary>
        private string GetEntryPkFieldName(BusinessInfo businessInfo)
        {
            if (businessInfo.RootTable != null
                && businessInfo.RootTable.Entity != null)
            {
                return businessInfo.RootTable.Entity.EntryPkFieldName;
            }
            return null;
        }
    }
}
