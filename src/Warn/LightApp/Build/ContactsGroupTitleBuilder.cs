/*
 * Builds the extended header for one message group. The text of the first argument picks a
 * contacts provider, which lists the contacts for the group value. Each contact with a non-blank
 * phone becomes a name/phone text item under a localized caption. The result is null when no
 * provider matches, or when fetching the contacts throws; the second case is logged.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.Warn.LightApp.Build
{
    public class ContactsGroupTitleBuilder : IGroupExtendTitleBuilder
    {
        #region IGroupExtendTitleBuilder 成员

        /// <summary>
        /// 获取分组 头部扩位信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="groupValue"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public MessageGroupExtendInfo GetExtendInfo(Context ctx, object groupValue, object[] args)
        {
            // Runs outside the try block, so a null or empty args array, or a null first element,
            // throws to the caller instead of returning null.
            IContractsProvider contractsProvider = ContractsProviderFactory.Create(args[0].ToString());
            if (contractsProvider == null)
            {
                return null;
            }
            MessageGroupExtendInfo groupExtendTitle = new MessageGroupExtendInfo();
            groupExtendTitle.DisplayModel = 1;
            try
            {
                List<WarnContractsInfo> liContacts = contractsProvider.GetContractsList(ctx, groupValue);

                // The list is created before the null check, so a provider that returns no list
                // still yields a caption with an empty item list.
                groupExtendTitle.Items = new List<TextItem>();
                if (liContacts != null)
                {
                    foreach (WarnContractsInfo item in liContacts)
                    {
                        // Contacts with a null, empty or whitespace phone are left out, so the
                        // group can end up with a caption and no items.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.Tel))
                        {
                            groupExtendTitle.Items.Add(new TextItem()
                            {
                                Text = item.Name,
                                Value = item.Tel
                            });
                        }
                     
                    }
                }
                groupExtendTitle.Caption = ResManager.LoadKDString("联系人", "002002030034104", SubSystemType.WarnService); ;//"联系人";
                return groupExtendTitle;
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", "get warn lightapp group extend contracts info is error.", ex);
                return null;
            }
        }

        #endregion
    }
}
