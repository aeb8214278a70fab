/*
 * Builds warning messages per user, limited by each user's permissions. Variable receivers are
 * first collected from every row of the original data. Each candidate user then goes through a
 * function-permission check. The user's data rule is ANDed with the base filter, and the data
 * source, either a list query or a report, is queried again with that filter. Each row returned
 * becomes one item for that user, stored on the shared WarnMessage. The filter parameter objects
 * are changed in place for each user, so only the base filter captured before the loop keeps
 * users' rules from piling up.
 */
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.App.Core.Warn.MessageLink;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
    public class WarnMessagePermissionBuilder : WarnMessageBuilder
    {
        public WarnMessagePermissionBuilder(ParsingContext parsingContext)
            : base(parsingContext)
        {

        }

        /// <summary>
        /// 创建消息实体列表
        /// </summary>
        /// <returns></returns>
        public override List<WarnMessageItem> CreateMessageItemList()
        {
            this.ParsingContext.WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            // Variable receivers are expanded from all original rows before the per-user loop, so
            // users reached only through row variables are also included.
            var userMemberReceivers = GetWarnSoluctionUserMemberReciverCollection(WarnMessage);

            // 刷新变量用户列表
            userMemberReceivers = RefreshMessageUserVariableMembers(userMemberReceivers);

            // 根据用户集合查找用户数据
            var warnMessageItemList = CreateUserWarnMessageItemList(userMemberReceivers, this.ParsingContext.WarnDataFilterParameter);

            this.ParsingContext.WarnMessage.MessageEntityList = warnMessageItemList;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        /// <summary>
        /// 创建用户消息项
        /// </summary>
        /// <param name="userMemberReceivers"></param>
        /// <param name="dataFilter"></param>
        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserMemberReceiverCollection userMemberReceivers, WarnDataFilterParameter dataFilter)
        {
            var warnMessageItemList = new List<WarnMessageItem>();
            // The base filter is read once before the loop; each user's filter is built from this
            // copy, not from the parameter already changed for the previous user.
            var strFilterClause = string.Empty;
            if (!dataFilter.IsReport)
            {
                strFilterClause = dataFilter.SqlBuilderParameter.FilterClauseWihtKey;
            }
            else
            {
                strFilterClause = dataFilter.ReportParameter.FilterParameter.FilterString;
            }

            foreach (var userMember in userMemberReceivers.AllUserMembers)
            {
                // 判断用户用户权限规则返回用户规则数据
                var userDataFilter = string.Empty;
                // Users who fail the function permission check get no items; users who pass get
                // back a data rule filter, which may be empty.
                if (!this.CheckPermission(userMember.Id, out userDataFilter))
                {
                    continue;
                }

                // 合并数据筛选与用户规则筛选
                var unionFilter = GetFilterString(strFilterClause, userDataFilter);
                WarnObjectDataCollection collection = null;
                if (!dataFilter.IsReport)
                {
                    var sqlBuilderParameter = dataFilter.SqlBuilderParameter;
                    // The shared SqlBuilderParameter is overwritten with this user's combined
                    // filter before loading the rows.
                    sqlBuilderParameter.FilterClauseWihtKey = unionFilter;
                    var rows = DBServiceHelper.LoadDynamicObjectData(this.ParsingContext.Context, this.ParsingContext.WarnDataSourceQueryInfo.QueryInfo, sqlBuilderParameter);
                    collection = new WarnDynamicObjectCollection(rows);
                }
                else
                {
                    var rptParameter = dataFilter.ReportParameter;
                    rptParameter.FilterParameter.FilterString = GetFilterString(strFilterClause, userDataFilter) ?? string.Empty;
                    var collectionRaw = DBServiceHelper.LoadReportData(this.ParsingContext.Context, this.ParsingContext.WarnDataSourceBusinessInfo, rptParameter);
                    collection = new WarnDataTable(collectionRaw);
                }

                // Users who see no rows under their combined filter are skipped, so they get no
                // empty message.
                if (collection == null || collection.Count == 0)
                {
                    continue;
                }

                // 创建用户消息项
                var userMessageItems = CreateUserMessageItems(userMemberReceivers, collection, userMember);
                foreach (var userMsgItem in userMessageItems)
                {
                    warnMessageItemList.Add(userMsgItem);
                    // Items are also stored by user id, the same way the base builder stores them
                    // for each receiver.
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(long.Parse(userMember.Id), userMsgItem);
                }
            }

            return warnMessageItemList;
        }

        /// <summary>
        /// Builds this user's items from their filtered rows. When user variables exist, a row is
        /// kept only if its variables resolve to this user or the user is a fixed receiver. For
        /// example, a user named only through a row's employee variable receives only the rows that
        /// name them.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(UserMemberReceiverCollection userMemberReceivers, WarnObjectDataCollection collection, UserMember userMember)
        {
            var warnMessageItemList = new List<WarnMessageItem>();
            var filterMessageVariables = WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();
            var variables = WarnMessageVariableContianer.WarnSolutionVariables;
            var service = new WarnMessageReceiverService();
            foreach (var rowData in collection.GetRows())
            {
                //仅处理当前用户消息
                var userId = long.Parse(userMember.Id);

                var rowVariables = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);
                if (userMemberReceivers.UserVariableMembers.Count > 0)
                {
                    var rowVariableMembers = service.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, rowVariables);

                    // variableMembers 必须是userMember的子集
                    // 并且，未包含在已指定人员列表里
                    if (!rowVariableMembers.Any(x => x.Id == userMember.Id)
                        && !userMemberReceivers.ContiansNomalUserId(userId))
                    {
                        continue;
                    }
                }

                // A fresh mobile message per row, as in the base builder, keeps styles from one
                // row out of another.
                var moblieMessage = CreateMoblieMessage();
                var warnMessageEntity = this.CreateMessageEntity(rowVariables, rowData, moblieMessage, true);
                if (warnMessageEntity == null)
                {
                    continue;
                }

                // No clone is needed here because each entity already belongs to one user.
                warnMessageEntity.ReceiverId = userId;
                warnMessageEntity.ReceiversDisp = userMember.Name;
                var warnMessageItem = CreateWarnMessageItem(rowData, warnMessageEntity, moblieMessage);
                warnMessageItemList.Add(warnMessageItem);
            }

            return warnMessageItemList;
        }

        private string GetFilterString(string strFilter, string strAddFilter)
        {
            // Joins the two filters with AND.
            return StringUtils.JoinFilterString(strFilter, strAddFilter, "AND");
        }

        /// <summary>
        /// Returns true with an empty rule when the form reports no function-permission auth, and
        /// false when auth applies but fails. Otherwise it returns true with the user's data-rule
        /// filter string.
        /// </summary>
        protected virtual bool CheckPermission(string strUserId, out string strUserDataRule)
        {
            strUserDataRule = string.Empty;
            var filter = new DataRuleFilterParamenter(this.ParsingContext.WarnDataSourceMetadata.Id);
            filter.BusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo;

            long userId;
            // An id that does not parse leaves userId at 0, and the permission check then runs for
            // user 0.
            long.TryParse(strUserId, out userId);

            filter.UserId = userId;
            var ruleService = Kingdee.BOS.Contracts.ServiceFactory.GetService<IPermissionService>(this.ParsingContext.Context);
            var iPermissionService = ServiceHelper.GetService<IPermissionService>();
            var businessObject = new BusinessObject()
                            {
                                Id = filter.BusinessInfo.GetForm().Id,
                                pkId = string.Empty,
                                PermissionControl = filter.BusinessInfo.GetForm().SupportPermissionControl,
                                SubSystemId = filter.SubSystemId,
                                UserId = filter.UserId
                            };
            var result = iPermissionService.FuncPermissionAuth(this.ParsingContext.Context, businessObject, filter.PermissionItemId);
            if (!result.PermissionAuth)
            {
                return true;
            }

            if (!result.Passed)
            {
                return false;
            }

            // Data rules are loaded only for users who passed the function check.
            var ruleCollection = ruleService.LoadDataRuleFilter(this.ParsingContext.Context, filter);

            strUserDataRule = ruleCollection.FilterString;
            return true;
        }

        /// <summary>
        /// Returns the entry primary key field of the root table, or null when there is no root
        /// table or entity.
        /// </summary>
        private string GetEntryPkFieldName(BusinessInfo businessInfo)
        {
            if (businessInfo.RootTable != null && businessInfo.RootTable.Entity != null)
            {
                return businessInfo.RootTable.Entity.EntryPkFieldName;
            }

            return null;
        }

        private UserMemberReceiverCollection RefreshMessageUserVariableMembers(UserMemberReceiverCollection userMemberReceivers)
        {
            // With no user variables, or no original rows to resolve them from, the collection is
            // returned unchanged.
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return userMemberReceivers;
            }

            if (WarnMessage.WarnObjectDataCollection.Count < 1)
            {
                return userMemberReceivers;
            }

            var pkFieldName = GetEntryPkFieldName(this.ParsingContext.WarnDataSourceBusinessInfo);

            var service = new WarnMessageReceiverService();
            foreach (var rowData in WarnMessage.WarnObjectDataCollection.Rows)
            {
                var variables = WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);
                var variaberMembers = service.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, variables);
                // Adds each row's resolved variable users to the passed collection, which is
                // changed in place and also returned.
                userMemberReceivers.AddVariableUserRange(variaberMembers);
            }

            return userMemberReceivers;
        }
    }
}
