/*
 * Builds the title for a supplier group: loads BD_SUPPLIER for the group value and reads its
 * SupplierContact entries. It returns a caption with the contact name plus the mobile number, or
 * the telephone when the mobile is blank. SetContext must be called before GetTitleInfo.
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
    /// <summary>
    /// 供应商联系人取数策略
    /// </summary>
    public class SupplierTitleProvider : ILightAppTitleProvider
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

            BusinessInfo BusinessInfo = (ServiceFactory.GetMetaDataService(Context).Load(Context, "BD_SUPPLIER") as FormMetadata).BusinessInfo;
            DynamicObject AppInfoDynamicObject = ServiceFactory.GetViewService(Context).LoadSingle(Context, groupValue, BusinessInfo);
            if (AppInfoDynamicObject != null)
            {
                DynamicObjectCollection dynamicObjectCollection = AppInfoDynamicObject["SupplierContact"] as DynamicObjectCollection;
                if (dynamicObjectCollection != null)
                {
                    /*
                    联系人:
                    电话:
                    */
                    string contact = string.Empty;
                    string tel = string.Empty;
                    string mobile = string.Empty;
                    // Values are overwritten on each pass, and the loop stops at the first default
                    // contact. Contacts A (not default) then B (default) give B, and two
                    // non-default contacts A and B also give B, the last one.
                    foreach (DynamicObject dynamicObject in dynamicObjectCollection)
                    {

                        // The explicit bool cast requires IsDefault to hold a boolean; a null or
                        // other type throws.
                        bool isDefault = (bool)dynamicObject["IsDefault"];
                        contact = dynamicObject["Contact"].ToString();
                        tel     = Convert.ToString(dynamicObject["Tel"]);
                        mobile  = Convert.ToString(dynamicObject["Mobile"]);
                        //找默认值
                        if (isDefault)
                        {
                            break;
                        }

                    }
                    MessageGroupTitleInfo messageGroupTitleInfo = new MessageGroupTitleInfo();
                    messageGroupTitleInfo.FisrtColCaptiaon = string.Format(ResManager.LoadKDString("联系人:{0}", "002002030033795", SubSystemType.BASE), contact);
                    // The mobile number is preferred; a blank or whitespace-only mobile falls back
                    // to Tel.
                    if (!Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(mobile))
                    {
                        messageGroupTitleInfo.SecondColCaptiaon=mobile;
                    }
                    else
                    {
                        messageGroupTitleInfo.SecondColCaptiaon=tel;
                    }
                    
                    return messageGroupTitleInfo;
                }

            }
            return null;
        }
    }
}
