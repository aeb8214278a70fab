/*
 * Builds warning messages for each user by checking function permission per organization and user
 * on every row of the warn data that is already loaded, without loading data again for each user.
 * For each row, the receivers are the fixed members plus the variable receivers resolved from that
 * row. For non-report sources, each receiver is checked against the row's organization through a
 * cached WarnPermissionContianer, and the rows that pass are grouped by user in
 * UserMemberWarnDataDictionary. Each user's rows are then turned into message items, which are
 * stored in MessageEntityList and indexed by user id in UserWarnMessageCollection.
 */
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Builder
{
    public class WarnMessagePermissionBuilderV2 : WarnMessageBuilder
    {
        public WarnMessagePermissionBuilderV2(ParsingContext parsingContext) : base(parsingContext)
        {

        }

        public override List<WarnMessageItem> CreateMessageItemList()
        {
            WarnMessage.MergeTileValue = WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
            UserMemberReceiverCollection userReceiverCollection = GetWarnSoluctionUserMemberReciverCollection(this.WarnMessage);
            var userMessageItemList = CreateUserWarnMessageItemList(userReceiverCollection, this.ParsingContext.WarnDataFilterParameter);
            ParsingContext.WarnMessage.MessageEntityList = userMessageItemList;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        private List<WarnMessageItem> CreateUserWarnMessageItemList(UserMemberReceiverCollection userMemberReceivers, WarnDataFilterParameter dataFilter)
        {
            var formId = this.ParsingContext.WarnDataSourceMetadata.Id;
            List<WarnMessageItem> userWarnMessageItemList = new List<WarnMessageItem>();
            WarnPermissionContianer permissionContianer = null;
            // The permission container exists only for non-report sources; CheckPermission is
            // reached only under the same condition, so it never gets a null container.
            if (!this.ParsingContext.IsReportDataSource )
            {
             permissionContianer = new WarnPermissionContianer(formId, this.ParsingContext.WarnDataSourceBusinessInfo.GetForm().SupportPermissionControl);
            }
            UserMemberWarnDataDictionary userWarnDatas = new UserMemberWarnDataDictionary();
            foreach (WarnRowData warnRowData in this.WarnMessage.WarnObjectDataCollection.Rows)
            {
                var userMembers = GetUserVariableMembers(userMemberReceivers, warnRowData);
                // The organization id stays 0 for report sources, and GetDefaultOrgId also returns
                // 0 when no value can be read.
                long orgId = 0;

                if (!this.ParsingContext.IsReportDataSource)
                {
                    orgId = GetDefaultOrgId(ParsingContext.WarnDataSourceBusinessInfo, warnRowData);
                }
                foreach (var item in userMembers)
                {
                    long userId = long.Parse(item.Id);
                    bool needAdd = false;
                    // Report sources skip the permission check, so every receiver resolved for the
                    // row gets that row.
                    if (!this.ParsingContext.IsReportDataSource)
                    {
                        if (CheckPermission(orgId, userId, permissionContianer))
                        {
                            needAdd = true;
                        }
                    }
                    else
                    {
                        needAdd = true;
                    }
                    if (needAdd)
                    {
                        userWarnDatas.Add(userId, item, warnRowData);
                    }
                }

            }
            // Grouping by user lets each user's rows be built in a single CreateUserMessageItems
            // call, with one index entry per resulting item.
            foreach (var item in userWarnDatas.GetValues())
            {
                UserMember userWarnDataGroup = item.UserMember;
                var rows = item.WarnDatas;
                var messageEntityList = this.CreateUserMessageItems(userMemberReceivers, rows, userWarnDataGroup);
                foreach (var entity in messageEntityList)
                {
                    userWarnMessageItemList.Add(entity);
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection.Add(item.UserId, entity);
                }
            }

            return userWarnMessageItemList;
        }



        protected List<WarnMessageItem> CreateUserMessageItems(UserMemberReceiverCollection userMemberReceivers, WarnObjectDataCollection collection, UserMember userMember)
        {
            return CreateUserMessageItems(userMemberReceivers, collection.GetRows(), userMember);
        }
        /// <summary>
        /// Builds one message item per row for a single user. When the solution has variable
        /// members, the row's receivers are resolved again, and the row is kept only if this user
        /// is among them or if ContiansNomalUserId reports the user id. Rows for which
        /// CreateMessageEntity returns null are skipped as well.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(UserMemberReceiverCollection userMemberReceivers, IEnumerable<WarnRowData> rowDatas, UserMember userMember)
        {
            List<WarnMessageItem> userMessageItems = new List<WarnMessageItem>();

            var variables = this.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource).ToArray();


            var notNeedQueryVariables = WarnMessageVariableContianer.WarnSolutionVariables;
            WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();

            foreach (var warnRowData in rowDatas)
            {

                var userId = long.Parse(userMember.Id);

                Dictionary<string, string> dataSourceVariables;
                dataSourceVariables = WarnMessageVariableContianer.GetDataSourceRowVariables(warnRowData);

                if (userMemberReceivers.UserVariableMembers.Count > 0)
                {

                    var receivers = warnMessageReceiverService.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, dataSourceVariables);

                    if (!receivers.Any(c => c.Id == userMember.Id) && !userMemberReceivers.ContiansNomalUserId(userId))
                    {
                        continue;
                    }
                }

                WarnMobileMessage mobileMessage = this.CreateMoblieMessage();
                MessageEntity entity = this.CreateMessageEntity(dataSourceVariables, warnRowData, mobileMessage, true);
                if (entity == null)
                {
                    continue;
                }

                entity.ReceiverId = userId;
                entity.ReceiversDisp = userMember.Name;
                WarnMessageItem warnMessageItem = this.CreateWarnMessageItem(warnRowData, entity, mobileMessage);
                userMessageItems.Add(warnMessageItem);
            }
            return userMessageItems;
        }

        /// <summary>
        /// Looks up the cache first. Both passing and failing results are stored under the
        /// organization and user pair, so the permission service is called once per pair for each
        /// container. Example: three rows with organization 1 and user 5 lead to one service call
        /// and two cache hits.
        /// </summary>
        protected virtual bool CheckPermission(long orgId, long userId, WarnPermissionContianer permissionContianer)
        {
            bool passed = false;

            if (permissionContianer.TryGetPassed(orgId, userId, out passed) == true)
            {
                return passed;
            }
            BusinessObject boj = new BusinessObject(orgId)
            {
                Id = permissionContianer.FormId,
                UserId = userId,
                PermissionControl = permissionContianer.SupportPermissionControl
            };
            PermissionAuthResult entFuncPermResult = ServiceFactory.GetPermissionService(this.ParsingContext.Context).FuncPermissionAuth(this.ParsingContext.Context, boj, "6e44119a58cb4a8e86f6c385e14a17ad");
            permissionContianer.AddOrSet(orgId, userId, entFuncPermResult.Passed);
            if (entFuncPermResult.Passed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ToList copies the fixed members, so adding variable receivers does not change the
        /// receiver collection. A variable receiver whose Id is already present is not added a
        /// second time.
        /// </summary>
        private List<UserMember> GetUserVariableMembers(UserMemberReceiverCollection userMemberReceivers, WarnRowData warnRowData)
        {
            var allUserMembers = userMemberReceivers.AllUserMembers.ToList();
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return allUserMembers;
            }
            WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
            Dictionary<string, string> dataSourceVariables;

            dataSourceVariables = WarnMessageVariableContianer.GetDataSourceRowVariables(warnRowData);
            var variableMembers = warnMessageReceiverService.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, dataSourceVariables);
            foreach (var item in variableMembers)
            {
                if (!allUserMembers.Any(c => c.Id == item.Id))
                {
                    allUserMembers.Add(item);
                }
            }
            return allUserMembers;
        }
        /// <summary>
        /// Reads the data source's organization field from the row through the variable value
        /// reader. It returns 0 when there is no organization field, when the read fails, or when
        /// the value is null. Otherwise the value's text is parsed with int.Parse and widened to
        /// long, so text that is not numeric throws an exception.
        /// </summary>
        protected long GetDefaultOrgId(BusinessInfo businessInfo, WarnRowData warnRowData)
        {
            var orgField = this.ParsingContext.DataSourceOrgField;

            if (this.ParsingContext.DataSourceOrgField == null)
            {
                return 0;
            }
            var variableReader = this.ParsingContext.VariableValueReader;
            object orgValue = null;
            // The organization field is wrapped as a variable field so that the variable value
            // reader can read its value from the row.
            WarnVariableField variable = new WarnVariableField(orgField.FieldName) { FormField = orgField };

            if (variableReader.TryGetValue(warnRowData, variable, out orgValue) == true)
            {
                if (orgValue != null)
                {
                    return int.Parse(orgValue.ToString());
                }

            }
            return 0;
        }


    }
}
