/*
 * Builds warn messages so that each receiver only gets rows that fall inside that receiver's
 * permissions. CreateWarnMessageItemList resolves the solution's receivers, then adds every user
 * named by a receiver variable in any already-loaded result row, so those users also get a
 * permission check. For each user, CheckPermission decides access and returns a data rule, which
 * is ANDed onto the solution's base filter before the data source query or report is run again for
 * that user. Each row of that user's result becomes one message item, skipping rows whose receiver
 * variables do not name the user unless the user is a fixed receiver.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;

namespace Kingdee.BOS.App.Core.Warn.Parser
{

    /// <summary>
    /// replace withe <see cref="Builder.WarnMessagePermissionBuilder"/>
    /// </summary>
    [Obsolete("replace withe Kingdee.BOS.App.Core.Warn.Builder.WarnMessagePermissionBuilder")]
    internal class ObsoleteWarnMessagePermissionBuilder : ObsoleteWarnMessageBuilder
    {
        public ObsoleteWarnMessagePermissionBuilder(ParsingContext parsingContext) : base(parsingContext)
        {
        }

        /// <summary>
        /// RefreshMessageUserVariableMembers must run first, so that the receiver collection
        /// already holds the variable-resolved users when the per-user items are built.
        /// </summary>
        public override List<WarnMessageItem> CreateWarnMessageItemList()
        {
            //预警消息设置 项设置为
            this.WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;

            //查询预警用户数据
            UserMemberReceiverCollection userMemberReceivers = this.GetWarnSoluctionUserMemberReciverCollection(WarnMessage);

            userMemberReceivers = this.RefreshMessageUserVariableMembers(userMemberReceivers);

            List<WarnMessageItem> warnMessageItemList = CreateUserWarnMessageItemList(userMemberReceivers, this.ParsingContext.WarnDataFilterParameter);

            this.ParsingContext.WarnMessage.MessageEntityList = warnMessageItemList;

            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        /// <summary>
        /// 创建用户权限内的预警对象消息
        /// </summary>
        /// <param name="userMemberReceivers"></param>
        /// <param name="dataFilter"></param>
        /// <returns></returns>
        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserMemberReceiverCollection userMemberReceivers, WarnDataFilterParameter dataFilter)
        {
            // Chooses between a query data source and a report data source through
            // dataFilter.IsReport, and reloads the data once for each permitted user.
            List<WarnMessageItem> itemList = new List<WarnMessageItem>();
            string strFilter = string.Empty;

            // The base filter is read once before the loop, so each user's filter is this base
            // plus only that user's own rule, not the rules of earlier users.
            if (!dataFilter.IsReport)
            {
                strFilter = dataFilter.SqlBuilderParameter.FilterClauseWihtKey;
            }
            else
            {
                strFilter = dataFilter.ReportParameter.FilterParameter.FilterString;
            }

            foreach (UserMember userMember in userMemberReceivers.AllUserMembers)
            {
                string strUserDataRule = string.Empty;
                // A user who fails the function permission check gets no items at all.
                if (this.CheckPermission((userMember).Id, out strUserDataRule))
                {
                    string strNewFilter = this.GetFilterString(strFilter, strUserDataRule);

                    Kingdee.BOS.Core.Warn.Message.WarnObjectDataCollection objDatas = null;
                    if (!dataFilter.IsReport)
                    {
                        SqlBuilderParameter builderParameter = dataFilter.SqlBuilderParameter;
                        // Writes the combined filter into the filter parameter held by dataFilter
                        // before running the query for this user.
                        builderParameter.FilterClauseWihtKey = strNewFilter;
                        var data = Data.DBServiceHelper.LoadDynamicObjectData(
                            this.ParsingContext.Context,
                            this.ParsingContext.WarnDataSourceQueryInfo.QueryInfo,
                            builderParameter);
                        objDatas = new WarnDynamicObjectCollection(data);
                    }
                    else
                    {
                        RptParams _RptParams = dataFilter.ReportParameter;
                        // Same combination as strNewFilter, written into the report's filter
                        // string before the report is loaded.
                        _RptParams.FilterParameter.FilterString = this.GetFilterString(strFilter, strUserDataRule);
                        DataTable dataList = Data.DBServiceHelper.LoadReportData(
                            this.ParsingContext.Context,
                            this.ParsingContext.WarnDataSourceBusinessInfo,
                            _RptParams);

                        objDatas = new WarnDataTable(dataList);
                    }

                    if (objDatas != null)
                    {
                        // Users whose filtered data is empty get no items and no entries in
                        // UserWarnMessageCollection.
                        if (objDatas.Count != 0)
                        {
                            List<WarnMessageItem> userMessageItemList = CreateUserMessageItems(userMemberReceivers, objDatas, (userMember));
                            itemList.AddRange(userMessageItemList);
                            foreach (WarnMessageItem userMessageItem in userMessageItemList)
                            {
                                // Every item for this user is also indexed under the user's
                                // numeric id; a non-numeric id makes long.Parse throw.
                                this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(long.Parse(userMember.Id), userMessageItem);
                            }
                        }
                    }
                }
            }

            return itemList;
        }

        /// <summary>
        /// 创建预警用户的预警信息
        /// </summary>
        /// <param name="collection">预警对象的集合值</param>
        /// <param name="userMember">预警人员</param>
        /// <returns></returns>
        protected List<WarnMessageItem> CreateUserMessageItems(UserMemberReceiverCollection userMemberReceivers, WarnObjectDataCollection collection, UserMember userMember)
        {
            // Builds one item per row of the user's own filtered data, with the entity addressed
            // straight to that user and not cloned.
            List<WarnMessageItem> itemList = new List<WarnMessageItem>();

            //获取预警消息中与数据源相关的变量
            this.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();

            _ = this.WarnMessageVariableContianer.WarnSolutionVariables;

            WarnMessageReceiverService service = new WarnMessageReceiverService();

            foreach (WarnRowData dataRow in collection.GetRows())
            {
                // Throws if the member id is not numeric.
                long userid = long.Parse(userMember.Id);
                Dictionary<string, string> messageVariables = this.WarnMessageVariableContianer.GetDataSourceRowVariables(dataRow);

                // With no variable receivers, every row in the user's data becomes an item.
                if (userMemberReceivers.UserVariableMembers.Count > 0)
                {
                    List<UserMember> userMembers = service.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, messageVariables);

                    // A row is kept when its variables name this user or the user is a fixed
                    // receiver; otherwise the user sees the row but gets no message for it.
                    if (!userMembers.Any(c => (c).Id == (userMember).Id) && !userMemberReceivers.ContiansNomalUserId(userid))
                    {
                        continue;
                    }
                }

                // A new mobile template is made for each row, so styles added during substitution
                // stay with that row.
                WarnMobileMessage mobileMessage = null;
                if (WarnMessage.IsSendMobileMessage)
                {
                    mobileMessage = new WarnMobileMessage(this.WarnMessage.MobileStyles)
                    {
                        Title = WarnMessage.MobileTitle,
                        Content = WarnMessage.MobileContent,
                        IsMobileStyleByAppSelf = WarnMessage.IsMobileStyleByAppSelf
                    };
                }

                MessageEntity messageEntity = this.CreateMessageEntity(messageVariables, dataRow, mobileMessage);
                if (messageEntity != null)
                {
                    messageEntity.ReceiverId = userid;
                    messageEntity.ReceiversDisp = (userMember).Name;

                    WarnMessageItem warnMessageItem = new WarnMessageItem(dataRow, messageEntity)
                    {
                        Level = ParsingContext.WarnSchedule.Level,
                        MobileMessage = mobileMessage
                    };
                    itemList.Add(warnMessageItem);
                }
            }

            return itemList;
        }

        private string GetFilterString(string strFilter, string strAddFilter)
        {
            return StringUtils.JoinFilterString(strFilter, strAddFilter, "AND");
        }

        /// <summary>
        /// Returns whether the user may receive messages and, through strUserDataRule, the data
        /// rule filter to AND onto the query.
        /// </summary>
        protected virtual bool CheckPermission(string strUserId, out string strUserDataRule)
        {
            strUserDataRule = string.Empty;
            DataRuleFilterParamenter filterParamenter = new DataRuleFilterParamenter(this.ParsingContext.WarnDataSourceMetadata.Id);
            filterParamenter.BusinessInfo = this.ParsingContext.WarnDataSourceBusinessInfo;
            long userId = 0;
            // An id that fails to parse leaves userId at 0.
            long.TryParse(strUserId, out userId);
            filterParamenter.UserId = userId;
            IPermissionService service = ServiceFactory.GetService<IPermissionService>(this.ParsingContext.Context);

            BusinessObject subject = new BusinessObject()
            {
                Id = filterParamenter.BusinessInfo.GetForm().Id,
                pkId = "",
                PermissionControl = filterParamenter.BusinessInfo.GetForm().SupportPermissionControl,
                SubSystemId = filterParamenter.SubSystemId,
                UserId = filterParamenter.UserId
            };

            var permisionService = ServiceHelper.GetService<IPermissionService>();
            PermissionAuthResult result = permisionService.FuncPermissionAuth(this.ParsingContext.Context, subject, filterParamenter.PermissionItemId);

            // When the form is not under function permission control, the user passes with an
            // empty data rule and so sees the unfiltered data.
            if (!result.PermissionAuth)
            {
                return true;
            }
            // Under permission control without a pass, the user is excluded.
            if (!result.Passed)
            {
                return false;
            }

            // Only users who pass the check get their data rule loaded.
            DataRuleFilterObject filterObject = service.LoadDataRuleFilter(this.ParsingContext.Context, filterParamenter);
            strUserDataRule = filterObject.FilterString;
            return true;
        }

        /// <summary>
        /// Returns null when the business info has no root table or the root table has no entity.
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
            // Nothing to expand when no receiver is defined by a variable, or when no rows are
            // loaded to read variables from.
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return userMemberReceivers;
            }
            if (WarnMessage.WarnObjectDataCollection.Count < 1)
            {
                return userMemberReceivers;
            }

            string entryPKField = this.GetEntryPkFieldName(this.ParsingContext.WarnDataSourceBusinessInfo);

            WarnMessageReceiverService service = new WarnMessageReceiverService();
            foreach (WarnRowData rowData in WarnMessage.WarnObjectDataCollection.Rows)
            {
                Dictionary<string, string> messageVariables = this.WarnMessageVariableContianer.GetDataSourceRowVariables(rowData);
                List<UserMember> userMembers = service.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, messageVariables);
                // Users resolved from every loaded row are added to the same collection, so a user
                // named in any row is later checked and queried on their own.
                userMemberReceivers.AddVariableUserRange(userMembers);
            }

            return userMemberReceivers;
        }
    }
}
