/*
 * Builds warning messages for each receiving user and limits each user's rows with that user's
 * data permission rule. CreateMessageItemList first collects the warn solution's receivers. It
 * then maps each user id either to all rows or to the primary-key values of the rows whose
 * variable receivers name that user. For each user who passes the function permission check, the
 * data source (a query or a report) is loaded again with the base filter joined by AND to the
 * user's data rule, and one message item is built per row that the user's row filter keeps. The
 * items are stored on WarnMessage.MessageEntityList and indexed by user id in
 * UserWarnMessageCollection.
 */
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;


namespace Kingdee.BOS.App.Core.Warn.Builder
{

    /// <summary>
    /// надх╠Т╩б╚Т╕х╫┬╪║
    /// </summary>
    [Obsolete("н╙╔ь╚Уоц,надЙй╓УнН╫кьЙн╪Ёх©┴ж╠╬ж╨б╟", false)]
    public class WarnMessagePermissionBuilderOld : WarnMessageBuilder
    {
        /// <summary>
        /// Built once in the constructor from the parsing context, and used to load the query or
        /// report data again for each user.
        /// </summary>
        private WarnHelper _warnHelper;

        public WarnMessagePermissionBuilderOld(ParsingContext parsingContext) : base(parsingContext)
        {
            _warnHelper = new WarnHelper(parsingContext.Context, parsingContext.WarnObjectBusinessInfo, parsingContext.WarnDataSourceMetadata, parsingContext.WarnSolutionBusinessInfo);
        }

        public override List<WarnMessageItem> CreateMessageItemList()
        {
            WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            UserMemberReceiverCollection userReceiverCollection = GetWarnSoluctionUserMemberReciverCollection(this.WarnMessage);
            // Receivers must be mapped to their rows before any per-user load, because each user's
            // map entry becomes that user's row filter later on.
            UserWarnDataPrimayValueCollection dictMembersData = GetMessageReceiverRowDataInfo(userReceiverCollection);
            List<WarnMessageItem> userWarnMessageItemList = CreateUserWarnMessageItemList(dictMembersData, this.ParsingContext.WarnDataFilterParameter);
            ParsingContext.WarnMessage.MessageEntityList = userWarnMessageItemList;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserWarnDataPrimayValueCollection dictUserMemberDatas, WarnDataFilterParameter dataFilter)
        {
            List<WarnMessageItem> userWarnMessageItemList = new List<WarnMessageItem>();
            String filterString = string.Empty;
            // The base filter is read once, before the loop, so each user's filter is the original
            // filter plus only that user's rule; reading it inside the loop would pile up the
            // rules of earlier users.
            if (!dataFilter.IsReport)
            {
                filterString = dataFilter.SqlBuilderParameter.FilterClauseWihtKey;
            }
            else
            {
                filterString = dataFilter.ReportParameter.FilterParameter.FilterString;
            }

            foreach (var item in dictUserMemberDatas)
            {
                var userMember = item.Value.UserMember;
                string userDataRule = string.Empty;
                // Users who fail the check get no messages at all; users who pass get a data rule
                // string, which may be empty.
                if (!this.CheckPermission(userMember.Id, out userDataRule))
                {
                    continue;
                }
                string strDataFilter = this.GetFilterString(filterString, userDataRule);
                WarnObjectDataCollection collections = null;
                if (!dataFilter.IsReport)
                {
                    SqlBuilderParameter sqlParam = dataFilter.SqlBuilderParameter;
                    // The SqlBuilderParameter object from the filter parameter is written in
                    // place, so this load runs with the current user's combined filter.
                    sqlParam.FilterClauseWihtKey = strDataFilter;
                    DynamicObject[] datas = this._warnHelper.LoadDynamicObjectData(this.ParsingContext.WarnDataSourceQueryInfo.QueryInfo, sqlParam);
                        collections = new WarnDynamicObjectCollection(datas);
                }
                else
                {
                    RptParams rptParam = dataFilter.ReportParameter;
                    rptParam.FilterParameter.FilterString = GetFilterString(filterString, userDataRule);
                    DataTable dt = this._warnHelper.LoadReportData(this.ParsingContext.WarnDataSourceBusinessInfo, rptParam);
                    collections = new WarnDataTable(dt);
                }
                // A user whose rule leaves no rows gets no message items.
                if (collections == null || collections.Count == 0)
                {
                    continue;
                }
                var messageEntityList = this.CreateUserMessageItems(collections, userMember, new UserWarnDataCollectionFilter(item.Value));
                foreach (var entity in messageEntityList)
                {
                    userWarnMessageItemList.Add(entity);
                    // User ids are parsed from strings with long.Parse, so a non-numeric Id throws
                    // a FormatException here.
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(long.Parse(userMember.Id), entity);
                }
            }
            return userWarnMessageItemList;
        }

        /// <summary>
        /// Builds one message item per row. When a row filter is given, only the rows it returns
        /// are used; otherwise every row in the collection is used. Rows for which
        /// CreateMessageEntity returns null are skipped, and each kept entity gets this user's id
        /// and name as its receiver.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(WarnObjectDataCollection collection, UserMember userMember, UserWarnDataCollectionFilter userWarnDataCollectionFilter = null)
        {
            List<WarnMessageItem> userMessageItems = new List<WarnMessageItem>();

            var variables = this.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();


            var notNeedQueryVariables = WarnMessageVariableContianer.WarnSolutionVariables;


            IEnumerable<WarnRowData> userRows = null;
            if (userWarnDataCollectionFilter != null)
            {
                userRows = userWarnDataCollectionFilter.GetRows(collection);
            }
            else
            {
                userRows = collection.GetRows();

            }
            foreach (var userRow in userRows)
            {
                long userId = long.Parse(userMember.Id);

                Dictionary<string, string> dataSourceVariables;
                dataSourceVariables = WarnMessageVariableContianer.GetDataSourceRowVariables(userRow);

                WarnMobileMessage mobileMessage = this.CreateMoblieMessage();

                MessageEntity entity = this.CreateMessageEntity(dataSourceVariables, userRow, mobileMessage, true);
                if (entity == null)
                {
                    continue;
                }

                entity.ReceiverId = userId;
                entity.ReceiversDisp = userMember.Name;
                WarnMessageItem warnMessageItem = this.CreateWarnMessageItem(userRow, entity, mobileMessage);
                userMessageItems.Add(warnMessageItem);
            }
            return userMessageItems;
        }

        private String GetFilterString(String strFilter, String strAddFilter)
        {
            return Kingdee.BOS.Util.StringUtils.JoinFilterString(strFilter, strAddFilter, "AND");
        }

        /// <summary>
        /// Maps user ids to row information. Receivers in AllUserMembers are added first with
        /// IsAllRowData set; if an id repeats, the first entry is kept. Variable receivers are then
        /// resolved for each row of the loaded warn data. Example: user 100 is a fixed receiver,
        /// and row A resolves to users 100 and 200. User 100 keeps its all-rows entry and has row
        /// A's key passed to TryAdd. User 200 gets a new entry with PrimaryKey set to the entry key
        /// field name, and then row A's key.
        /// </summary>
        private UserWarnDataPrimayValueCollection GetMessageReceiverRowDataInfo(UserMemberReceiverCollection userMemberReceivers)
        {
            UserWarnDataPrimayValueCollection dataValues = new UserWarnDataPrimayValueCollection();
            foreach (UserMember userMember in userMemberReceivers.AllUserMembers)
            {
                long userId = long.Parse(userMember.Id);
                if (!dataValues.ContainsKey(userId))
                {
                    dataValues.Add(userId, new UserWarnDataPrimayValue() { UserMember = userMember, IsAllRowData = true });
                }
            }
            // With no variable members, or with no loaded rows, only the fixed receivers' all-rows
            // entries are returned.
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return dataValues;
            }
            if (this.WarnMessage.WarnObjectDataCollection.Count < 1)
            {
                return dataValues;
            }
            // When the root entity has no entry key field name, new variable receivers are marked
            // IsAllRowData and no key values are collected.
            var primaryFieldName = GetEntryPkFieldName(ParsingContext.WarnDataSourceBusinessInfo);
            Dictionary<string, string> dataSourceVariables;

            WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
            foreach (WarnRowData warnRowData in this.WarnMessage.WarnObjectDataCollection.Rows)
            {
                dataSourceVariables = WarnMessageVariableContianer.GetDataSourceRowVariables(warnRowData);
                List<UserMember> receivers = warnMessageReceiverService.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, dataSourceVariables);
                foreach (var userMember in receivers)
                {
                    UserWarnDataPrimayValue userDataProperty = null;
                    long userId = long.Parse(userMember.Id);
                    if (!dataValues.ContainsKey(userId))
                    {
                        userDataProperty = new UserWarnDataPrimayValue()
                        {
                            IsAllRowData = ObjectUtils.IsNullOrEmptyOrWhiteSpace(primaryFieldName),
                            UserMember = userMember,
                            PrimaryKey = primaryFieldName,
                        };
                        dataValues.Add(userId, userDataProperty);
                    }
                    else
                    {
                        userDataProperty = dataValues[userId];
                    }
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(primaryFieldName))
                    {
                        object keys = WarnParserHelper.TryGetRowDataValue(warnRowData, primaryFieldName);
                        // Rows whose key value reads as null add nothing to the user's entry.
                        if (keys != null)
                        {
                            userDataProperty.TryAdd(new RowDataPrimaryValue(warnRowData, keys.ToString()));
                        }
                    }
                }
            }
            return dataValues;
        }

        /// <summary>
        /// Checks function permission on the data source form, and on success loads the user's data
        /// rule filter string. If the auth result reports that PermissionAuth is false, the user
        /// passes with an empty rule. If the check ran and Passed is false, the method returns
        /// false. A user id that does not parse falls back to 0 through TryParse.
        /// </summary>
        protected virtual bool CheckPermission(string strUserId, out string strUserDataRule)
        {
            strUserDataRule = string.Empty;
            DataRuleFilterParamenter dataRuleFilterParam = new DataRuleFilterParamenter(this.ParsingContext.WarnDataSourceMetadata.Id);
            dataRuleFilterParam.BusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo;
            long userId;
            long.TryParse(strUserId, out userId);
            dataRuleFilterParam.UserId = userId;
            IPermissionService permissionService = ServiceFactory.GetService<IPermissionService>(this.ParsingContext.Context);
            // Two service handles are used: the one from ServiceFactory, bound to the context,
            // loads the data rule, and the one from ServiceHelper runs the function permission
            // check.
            IPermissionService serviceClient = ServiceHelper.GetService<IPermissionService>();
            BusinessObject boj = new BusinessObject {
                Id = dataRuleFilterParam.BusinessInfo.GetForm().Id,
                pkId = "",
                PermissionControl = dataRuleFilterParam.BusinessInfo.GetForm().SupportPermissionControl,
                SubSystemId = dataRuleFilterParam.SubSystemId,
                UserId = dataRuleFilterParam.UserId
            };
            PermissionAuthResult entFuncPermResult = serviceClient.FuncPermissionAuth(this.ParsingContext.Context, boj, dataRuleFilterParam.PermissionItemId);
            if (!entFuncPermResult.PermissionAuth)
            {
                return true;
            }
            if (!entFuncPermResult.Passed)
            {
                return false;
            }
            DataRuleFilterObject dataRuleFilter = permissionService.LoadDataRuleFilter(ParsingContext.Context, dataRuleFilterParam);
            strUserDataRule = dataRuleFilter.FilterString;
            return true;
        }


        /// <summary>
        /// Returns null when the root table or its entity is missing, which callers treat as having
        /// no row key.
        /// </summary>
        private string GetEntryPkFieldName(BusinessInfo businessInfo)
        {
            if (businessInfo.RootTable != null && businessInfo.RootTable.Entity != null)
            {
                return businessInfo.RootTable.Entity.EntryPkFieldName;
            }
            return null;
        }
    }
}
