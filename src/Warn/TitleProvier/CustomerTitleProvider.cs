/*
 * Builds the two-column title for a customer group in a light-app message. It loads the
 * BD_CUSTOMER record for the group value and scans its location entries for a contact. The first
 * column shows the contact's name, and the second shows the mobile number, or the office phone
 * when the mobile is blank. SetContext must be called before GetTitleInfo, because both loads use
 * Context.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core.Warn.TitleProvier
{
    public class CustomerTitleProvider : ILightAppTitleProvider
    {
        public Context Context { get; private set; }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="ctx"></param>
        public void SetContext(Context ctx)
        {
            Context = ctx;
        }

        /// <summary>
        /// 已知信息表，分组表，获取分组表信息值
        /// </summary>
        /// <param name="groupValue"></param>
        /// <returns></returns>
        public MessageGroupTitleInfo GetTitleInfo(object groupValue)
        {
            if (groupValue == null)
            {
                throw new ArgumentNullException("groupValue");
            }
            OQLFilter Filter = new OQLFilter();

            BusinessInfo BusinessInfo = (ServiceFactory.GetMetaDataService(Context).Load(Context, "BD_CUSTOMER") as FormMetadata).BusinessInfo;
            DynamicObject AppInfoDynamicObject = ServiceFactory.GetViewService(Context).LoadSingle(Context, groupValue, BusinessInfo);
            if (AppInfoDynamicObject != null)
            {
                DynamicObjectCollection dynamicObjectCollection = AppInfoDynamicObject["BD_CUSTLOCATION"] as DynamicObjectCollection;
                if (dynamicObjectCollection != null)
                {
                    /*
                    联系人:
                    电话:
                    */
                    string contact = string.Empty;
                    string tel = string.Empty;
                    string mobile = string.Empty;
                    // Each entry overwrites all three values, so the loop stops at the first
                    // default entry; with no default the last entry's values are used, and an
                    // empty collection leaves all three empty.
                    foreach (DynamicObject dynamicObject in dynamicObjectCollection)
                    {

                        // The cast throws if the default flag is null; null text fields become empty.
                        bool isDefault = (bool)dynamicObject["ISDEFAULT"];
                        contact = Convert.ToString(dynamicObject["CONTACT"]);
                        tel = Convert.ToString(dynamicObject["OFFICEPHONE"]);
                        mobile = Convert.ToString(dynamicObject["MOBILEPHONE"]);
                        //找默认值
                        if (isDefault)
                        {
                            break;
                        }
                    }
                    MessageGroupTitleInfo messageGroupTitleInfo = new MessageGroupTitleInfo();
                    // The caption is a localized resource string with a {0} slot for the contact
                    // name.
                    messageGroupTitleInfo.FisrtColCaptiaon = string.Format(ResManager.LoadKDString("联系人:{0}", "002002030033795", SubSystemType.BASE), contact);
                    // A whitespace-only mobile counts as blank and falls back to the office phone,
                    // which may itself be empty.
                    if (!Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(mobile))
                    {
                        messageGroupTitleInfo.SecondColCaptiaon = mobile;
                    }
                    else
                    {
                        messageGroupTitleInfo.SecondColCaptiaon = tel;
                    }

                    return messageGroupTitleInfo;
                }

            }
            return null;
        }
    }
}
