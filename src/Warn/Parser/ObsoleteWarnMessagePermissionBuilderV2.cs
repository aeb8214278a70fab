/*
 * Builds per-recipient warning messages from rows already loaded in WarnObjectDataCollection, with
 * no reload and no data-rule filter. For each row it resolves the receivers, meaning the fixed
 * users plus the variable users matched by that row. For list sources it checks functional
 * permission per organization and user, and it groups the rows that pass under each user. It then
 * builds message items per user from the grouped rows, checks each row's receiver match again, and
 * registers items both in the returned list and in UserWarnMessageCollection. Permission results
 * are cached in a WarnPermissionContianer that lives for a single build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.WorkflowMember;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    [Obsolete("replace withe Kingdee.BOS.App.Core.Warn.Builder.WarnMessagePermissionBuilderV2")]
    internal class ObsoleteWarnMessagePermissionBuilderV2 : ObsoleteWarnMessageBuilder
    {
        public ObsoleteWarnMessagePermissionBuilderV2(ParsingContext parsingContext)
            : base(parsingContext)
        {
        }

        public override List<WarnMessageItem> CreateWarnMessageItemList()
        {
            this.WarnMessage.MergeTileValue =
                this.WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;

            UserMemberReceiverCollection userMemberReceivers =
                this.GetWarnSoluctionUserMemberReciverCollection(this.WarnMessage);
            var warnMessageItems = this.CreateUserWarnMessageItemList(
                userMemberReceivers,
                this.ParsingContext.WarnDataFilterParameter);
            this.ParsingContext.WarnMessage.MessageEntityList = warnMessageItems;
            return this.ParsingContext.WarnMessage.MessageEntityList;
        }

        private List<WarnMessageItem> CreateUserWarnMessageItemList(
            UserMemberReceiverCollection userMemberReceivers,
            WarnDataFilterParameter dataFilter)
        {
            string formId =
                this.ParsingContext.WarnDataSourceMetadata.Id;
            var list = new List<WarnMessageItem>();
            // Stays null for report sources, which is harmless because CheckPermission is only
            // reached for list sources.
            WarnPermissionContianer warnPermissionContianer = null;
            if (!this.ParsingContext.IsReportDataSource)
            {
                warnPermissionContianer =
                    new WarnPermissionContianer(
                        formId,
                        this.ParsingContext.WarnDataSourceBusinessInfo
                            .GetForm().SupportPermissionControl);
            }

            var userMemberWarnDataDictionary = new UserMemberWarnDataDictionary();
            foreach (var warnRowData in this.WarnMessage.WarnObjectDataCollection.Rows)
            {
                List<UserMember> userVariableMembers =
                    this.GetUserVariableMembers(userMemberReceivers, warnRowData);
                // The organization id stays 0 for report sources, and also when the row gives no
                // organization value.
                long dataDefaultOrgId = 0;
                if (!this.ParsingContext.IsReportDataSource)
                {
                    dataDefaultOrgId =
                        this.GetDefaultOrgId(this.ParsingContext.WarnDataSourceBusinessInfo, warnRowData);
                }

                foreach (var userMember in userVariableMembers)
                {
                    var userId = long.Parse(userMember.Id);

                    var isPassed = false;

                    // Report sources skip the permission check, so every receiver of a report row
                    // is accepted.
                    if (!this.ParsingContext.IsReportDataSource)
                    {
                        if (this.CheckPermission(dataDefaultOrgId, userId, warnPermissionContianer))
                        {
                            isPassed = true;
                        }
                    }
                    else
                    {
                        isPassed = true;
                    }

                    if (isPassed)
                    {
                        // Collects rows per user; a user matched on several rows ends up with all
                        // of those rows under one entry.
                        userMemberWarnDataDictionary.Add(userId, userMember, warnRowData);
                    }
                }
            }

            // Second phase: one pass per collected user, building that user's items from that
            // user's rows only.
            foreach (var keyValue in userMemberWarnDataDictionary.GetValues())
            {
                var userMember = keyValue.UserMember;
                var rowDatas = keyValue.WarnDatas;
                var items = this.CreateUserMessageItems(
                    userMemberReceivers,
                    rowDatas,
                    userMember);

                foreach (var item in items)
                {
                    list.Add(item);
                    this.ParsingContext.WarnMessage.UserWarnMessageCollection
                        .Add(keyValue.UserId, item);
                }
            }

            return list;
        }

        /// <summary>
        /// Convenience overload that feeds every row of a collection into the row-based overload.
        /// </summary>
        protected List<WarnMessageItem> CreateUserMessageItems(
            UserMemberReceiverCollection userMemberReceivers,
            WarnObjectDataCollection collection,
            UserMember userMember)
        {
            return this.CreateUserMessageItems(userMemberReceivers, collection.GetRows(), userMember);
        }

        protected List<WarnMessageItem> CreateUserMessageItems(
            UserMemberReceiverCollection userMemberReceivers,
            IEnumerable<WarnRowData> rowDatas,
            UserMember userMember)
        {
            var list = new List<WarnMessageItem>();
            var warnObjectVariables =
                this.WarnMessage.MessageVariablies.Where(x => x.IsBelongToWarnDataSource)
                    .ToArray();
            var warnSoluctionVariables =
                this.WarnMessageVariableContianer.WarnSolutionVariables;
            var warnMessageReceiverService =
                new WarnMessageReceiverService();
            foreach (var warnRowData in rowDatas)
            {
                var userId = long.Parse(userMember.Id);
                var dataSourceVariableDic =
                    this.WarnMessageVariableContianer.GetDataSourceRowVariables(warnRowData);
                // Only when variable receivers exist, a row is kept for this user if that user is
                // resolved from the row's variables or is a fixed receiver. Otherwise the row is
                // skipped without creating a message entity.
                if (userMemberReceivers.UserVariableMembers.Count > 0)
                {
                    var users = warnMessageReceiverService.GetVariablesReceivers(
                        this.ParsingContext.Context, userMemberReceivers.UserVariableMembers,
                        dataSourceVariableDic);
                    if (
                        !users.Any(c => c.Id == userMember.Id) &&
                        !userMemberReceivers.ContiansNomalUserId(userId)
                    )
                    {
                        continue;
                    }
                }

                WarnMobileMessage mobileMessage = null;
                // A fresh mobile message is built for each row when mobile sending is on, so no
                // two items share one instance.
                if (this.WarnMessage.IsSendMobileMessage)
                {
                    mobileMessage =
                        new WarnMobileMessage(this.WarnMessage.MobileStyles)
                            {
                                Title = this.WarnMessage.MobileTitle,
                                Content = this.WarnMessage.MobileContent,
                                IsMobileStyleByAppSelf = this.WarnMessage.IsMobileStyleByAppSelf
                            };
                }

                var messageEntity = this.CreateMessageEntity(dataSourceVariableDic, warnRowData, mobileMessage, true);
                // A null entity yields no item; otherwise the entity is stamped with this user as
                // receiver and display name.
                if (messageEntity != null)
                {
                    messageEntity.ReceiverId = userId;
                    messageEntity.ReceiversDisp = userMember.Name;
                    var warnMsg =
                        new WarnMessageItem(warnRowData, messageEntity)
                            {
                                Level = this.ParsingContext.WarnSchedule.Level,
                                MobileMessage = mobileMessage
                            };
                    list.Add(warnMsg);
                }
            }

            return list;
        }

        /// <summary>
        /// Results are cached per pair of organization and user, so 50 rows of organization 1
        /// checked for user 7 call the permission service once. The cache stores Passed as
        /// returned, failures included, and the check uses the container's form id with a fixed
        /// item argument.
        /// </summary>
        protected virtual bool CheckPermission(long orgId, long userId, WarnPermissionContianer permissionContianer)
        {
            bool isPassed = false;
            if (permissionContianer.TryGetPassed(orgId, userId, out isPassed))
            {
                return isPassed;
            }

            var businessObject =
                new BusinessObject(orgId)
                    {
                        Id = permissionContianer.FormId,
                        UserId = userId,
                        PermissionControl =
                            permissionContianer.SupportPermissionControl
                    };
            var permissionAuthResult =
                ServiceFactory.GetPermissionService(
                        this.ParsingContext.Context)
                    .FuncPermissionAuth(
                        this.ParsingContext.Context, businessObject,
                        "6e44119a58cb4a8e86f6c385e14a17ad");
            permissionContianer.AddOrSet(orgId, userId, permissionAuthResult.Passed);
            if (permissionAuthResult.Passed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the fixed receivers followed by the variable receivers resolved from this row,
        /// with duplicates removed by comparing Id strings; fixed entries come first and are kept.
        /// </summary>
        private List<UserMember> GetUserVariableMembers(UserMemberReceiverCollection userMemberReceivers, WarnRowData warnRowData)
        {
            var list =
                userMemberReceivers.AllUserMembers.ToList();
            if (userMemberReceivers.UserVariableMembers.Count < 1)
            {
                return list;
            }

            var warnMessageReceiverService = new WarnMessageReceiverService();
            var dataSourceVariableDic =
                this.WarnMessageVariableContianer.GetDataSourceRowVariables(warnRowData);
            var users =
                warnMessageReceiverService.GetVariablesReceivers(this.ParsingContext.Context, userMemberReceivers.UserVariableMembers, dataSourceVariableDic);
            foreach (var userMember in users)
            {
                if (!list.Any(c => c.Id == userMember.Id))
                {
                    list.Add(userMember);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads the row's value of the data-source organization field through the context's
        /// variable reader and parses it as an int. The result is 0 when no organization field is
        /// configured, when the read fails, or when the value is null.
        /// </summary>
        protected long GetDefaultOrgId(BusinessInfo businessInfo, WarnRowData warnRowData)
        {
            Field dataSourceOrgField =
                this.ParsingContext.DataSourceOrgField;
            if (this.ParsingContext.DataSourceOrgField == null)
            {
                return 0;
            }
            IVariableValueReader variableValueReader =
                this.ParsingContext.VariableValueReader;
            object returnObj = null;
            var warnVariableField =
                new WarnVariableField(dataSourceOrgField.FieldName)
                    {
                        FormField = dataSourceOrgField
                    };
            if (variableValueReader.TryGetValue(warnRowData, warnVariableField, out returnObj)
                && returnObj != null)
            {
                return int.Parse(returnObj.ToString());
            }

            return 0;
        }
    }
}
