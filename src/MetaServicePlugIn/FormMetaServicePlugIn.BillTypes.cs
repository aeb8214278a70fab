/*
 * Prepares runtime form metadata before use. In a single-organization context it hides and locks
 * organization fields, then applies per-field visibility masks read from a database table. It
 * fills the bill-type and downstream-bill option lists on fields. Both lists are read from the
 * metadata cache by form id, are accepted only when the stored metadata version matches, and on a
 * miss are reloaded and cached for three hours. It also copies view, model and controller class
 * names onto the form, and maps menu click actions to operation ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 加载元数据运行信息
    /// </summary>
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /* 为了尽可能减少代码改造的影响。这个函数的内部处理还是主要针对FormMetadata的。
         * 所以先传入了一个FormMetadat的对象，只是单据格式、业务对象只有flexgrid和treeview格式
         * 的还是应该兼容。
         * 为了性能的考虑，可能同时需要调用DataEntityMetadata的这个函数，让DataEntityMetadata在
         * 性能影响较小的情况下可以切换到单组织。这样设计并不是十分的合适，后续如果有更好的设计，也
         * 可以考虑重构
         */
        private void SingleOrgContext(FormMetadata formMetadata)
        {
            // 是否为运行时元数据
            if (!formMetadata.RunTime)
                return;
            // Everything below runs only when the context is not multi-organization.
            if (this.Context.IsMultiOrg)//单组织设置情况下运行
                return;
            // Clears one visibility bit. A value of -1 is first widened to Int32.MaxValue, all 31
            // low bits set, so the bit can be subtracted. Examples: (6, 2) gives 4; (4, 2) stays 4
            // because bit 2 is absent; (-1, 2) gives Int32.MaxValue - 2.
            Func<int, int, int> funcChangeAppearance = (appVisible, visible) =>
            {
                if (appVisible == -1) appVisible = Int32.MaxValue;
                if ((appVisible & visible) == visible)
                    return appVisible - visible;
                return appVisible;
            };
            // Every OrgField in the business info is treated alike; fields without a layout
            // appearance are skipped in the loop.
            List<Field> orgFields = formMetadata.BusinessInfo.GetFieldList().Where(p => p is OrgField).ToList();
            
            foreach(Field orgField in orgFields)
            {
                Appearance appearance = formMetadata.GetLayoutInfo().GetFieldAppearance(orgField.Key);
                if(appearance != null)
                {
                    // Each of the bits 2, 256, 512 and 1024 is cleared in turn. Bits already clear
                    // are left alone, so applying this twice gives the same result.
                    appearance.Visible = funcChangeAppearance(appearance.Visible, 2);
                    appearance.Visible = funcChangeAppearance(appearance.Visible, 256);
                    appearance.Visible = funcChangeAppearance(appearance.Visible, 512);
                    appearance.Visible = funcChangeAppearance(appearance.Visible, 1024);
                    // Bits 1 and 2 of Locked are set; bits already set are left unchanged.
                    if ((appearance.Locked & 2) != 2)
                        appearance.Locked |= 2;
                    if ((appearance.Locked & 1) != 1)
                        appearance.Locked |= 1;
                }
            } 
   
            {
                // Each row gives a field key and a NotVisible bitmask for the current form. Keys
                // with no appearance in the layout are skipped in the loop.
                var sql = string.Format("SELECT FFieldKey,FNotVisible FROM {0} WHERE FFormId=@FFormId", "T_META_SINGLEORGVISIBLE");
                // The Select projection is deferred and only runs when the loop over ret
                // enumerates it.
                var ret = DBUtils.ExecuteEnumerable(this.Context, sql, CommandType.Text, new SqlParam("@FFormId", KDDbType.String, formMetadata.Id))
                    .AsEnumerable().Select(p => new { FieldKey = DBReaderUtils.GetValue<string>(p, "FFieldKey"), NotVisible = DBReaderUtils.GetValue<int>(p, "FNotVisible") });
                // Clears bit visible from appVisible only when the stored mask contains that bit.
                // Example: mask 3, appearance 7; flag 2 gives 5, while flag 4 leaves 7 because the
                // mask lacks bit 4.
                Func<int, int, int, int> funcVisible = (value, visible, appVisible) =>
                {
                    if ((value & visible) != visible)
                        return appVisible;
                    else
                        return funcChangeAppearance(appVisible, visible);
                };
                List<int> flags = new List<int>();
                // The flags to test are taken by reflection from every public int field of
                // FieldAppearance whose name starts with "VIS_". A new VIS_ constant therefore
                // joins the loop without code changes here.
                Type type = typeof(FieldAppearance);
                foreach (var field in type.GetFields())
                {
                    if (field.Name.StartsWith("VIS_") && field.FieldType == typeof(int))
                        flags.Add((int)field.GetValue(field));
                }

                foreach (var item in ret)
                {
                    // GetAppearance is used here rather than GetFieldAppearance, so the stored
                    // keys may name any layout appearance, not only fields.
                    var appearance = formMetadata.GetLayoutInfo().GetAppearance(item.FieldKey);
                    if (appearance != null)
                    {
                        foreach (var flag in flags)
                        {
                            appearance.Visible = funcVisible(item.NotVisible, flag, appearance.Visible);
                        }
                    }
                }
            }    
                        
        }

        /// <summary>
        /// Gives each downstream-bill field the list of push conversion targets for this form. The
        /// list is loaded once and then filtered per field by its excluded form ids. An empty field
        /// list returns before any cache or service access.
        /// </summary>
        private void CreateSourceBillType(FormMetadata formMetadata, List<SourceBillTypeField> sourceBillTypeFields) 
        {
            if (sourceBillTypeFields.Count == 0)
                return;

            BusinessInfo businessInfo = formMetadata.BusinessInfo;

            Form form = businessInfo.GetForm();
            List<ConvertBillElement> listBillItem = null;
            // 最先尝试从缓存里取得元数据版本的下游单据类型
            listBillItem = GetSourceBillTypeFromCache(formMetadata.MainVersion, formMetadata.Id);
            if (listBillItem == null)
            {
                Kingdee.BOS.App.Core.Convertible.ConvertMetaDataService convertMetaDataService;
                convertMetaDataService = new Kingdee.BOS.App.Core.Convertible.ConvertMetaDataService(this.Context);
                listBillItem = convertMetaDataService.GetConvertBills(FormOperationEnum.Push, form.Id, false);

                // 相关信息保存到缓存
                SetSourceBillTypeToCache(formMetadata.MainVersion, formMetadata.Id, listBillItem);
            }

            foreach (SourceBillTypeField sourceBillTypeField in sourceBillTypeFields)
            {
                if (string.IsNullOrWhiteSpace(sourceBillTypeField.InvisibleFormIds))
                {
                    // With no exclusions, all such fields share the same list instance.
                    sourceBillTypeField.ListBillItem = listBillItem;
                }
                else
                {
                    // Matching is case-insensitive but entries are not trimmed. Example: "A,b"
                    // excludes form ids "a" and "B", while "A, b" compares " b" and so excludes
                    // nothing for "b".
                    string[] formIds = sourceBillTypeField.InvisibleFormIds.ToLowerInvariant().Split(',');
                    sourceBillTypeField.ListBillItem = listBillItem.Where(t => !formIds.Contains(t.FormID.ToLowerInvariant())).ToList();
                }
            }            
        }

        /// <summary>
        /// 从缓存中取下游单据转换选项集合
        /// </summary>
        /// <param name="metaVer"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        private List<ConvertBillElement> GetSourceBillTypeFromCache(string metaVer, string formId)
        {
            // The cache entry is a List<object> holding the version at index 0 and the list at
            // index 1, the layout written by SetSourceBillTypeToCache. Example: stored "v1" and
            // asked for "v2" gives null, so the caller reloads.
            List<object> objList = null;
            List<ConvertBillElement> lstConvertInfo = null;
            string lastMeta = string.Empty;
            string key = formId + ".SourceBillType";
            IKCacheManager cacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(this.Context);
            if (cacheManager != null)
            {
                try
                {
                    // An entry of another type yields null from the as-cast and counts as a miss.
                    objList = cacheManager.Get(key) as List<object>;
                    if (objList != null)
                    {
                        lastMeta = (string)objList[0];
                        lstConvertInfo = (List<ConvertBillElement>)objList[1];
                    }
                }
                catch
                {
                    // Cast or index failures, such as an entry written in another layout, are
                    // treated as a miss rather than propagated.
                    lstConvertInfo = null;
                    // 发生异常，说明存入的对象不一样
                }
                // 如果缓存命中，并且元数据版本一致
                if ((lstConvertInfo != null) && string.Equals(metaVer, lastMeta))
                {
                    // An empty but non-null cached list counts as a hit.
                    return lstConvertInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// 保存下游单据类型信息到缓存中
        /// </summary>
        /// <param name="metaVer"></param>
        /// <param name="formId"></param>
        /// <param name="billTypeInfo"></param>
        private void SetSourceBillTypeToCache(string metaVer, string formId, List<ConvertBillElement> billTypeInfo)
        {
            // The order of items added must match the indexes read in GetSourceBillTypeFromCache.
            List<object> objList = null;
            string key = formId + ".SourceBillType";
            IKCacheManager cacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(this.Context);
            if (cacheManager != null)
            {
                objList = new List<object>();
                objList.Add(metaVer);
                objList.Add(billTypeInfo);
                // Entries expire after three hours; a version change replaces them earlier through
                // the version check on read.
                cacheManager.Put(key, objList, TimeSpan.FromHours(3), null);
            }
        }

        
        #region 设置运行时元数据信息
        /// <summary>
        /// Lazily resolves DomainModelSub from this.DomainModel by this.Metadata.ModelTypeSubId,
        /// not from the domainModel argument. It then copies the argument's class names onto the
        /// form. When the model type and sub type differ, each non-blank value of the sub-model
        /// overrides the matching one. Example: the sub-model sets only ViewClass, so the form gets
        /// that view with the base model class.
        /// </summary>
        private void InitRunTimeClassInfo(FormMetadata formMetadata, DomainModel domainModel)
        {
            // Once found, the sub-model stays in the field; if none matches it stays null and the
            // lookup repeats on the next call.
            if (DomainModelSub == null)
                DomainModelSub = this.DomainModel.DomainModelSubs.Where(model => model.Id == this.Metadata.ModelTypeSubId).FirstOrDefault();
            Form form = formMetadata.BusinessInfo.GetForm();
            form.ViewClass = domainModel.ViewClass;//setView
            form.ViewEventProxy = domainModel.ViewEventProxy;
            form.ModelClass = domainModel.ModelClass;//model
            form.ModelEventProxy = domainModel.ModelEventProxy;
            form.Controller = domainModel.Controller;
            if (formMetadata.ModelTypeId != formMetadata.ModelTypeSubId)
            {//子类型分录
                if (DomainModelSub != null && !string.IsNullOrWhiteSpace(DomainModelSub.ModelClass))
                    form.ModelClass = DomainModelSub.ModelClass;

                if (DomainModelSub != null && !string.IsNullOrWhiteSpace(DomainModelSub.ViewClass))
                    form.ViewClass = DomainModelSub.ViewClass;

                if (DomainModelSub != null && !string.IsNullOrWhiteSpace(DomainModelSub.Controller))
                    form.Controller = DomainModelSub.Controller;

                if (DomainModelSub != null && !string.IsNullOrWhiteSpace(DomainModelSub.ModelEventProxy))
                    form.ModelEventProxy = DomainModelSub.ModelEventProxy;

                if (DomainModelSub != null && !string.IsNullOrWhiteSpace(DomainModelSub.ViewEventProxy))
                    form.ViewEventProxy = DomainModelSub.ViewEventProxy;

            }
        }
        #endregion

        #region 创建单据类型选项集合
        /// <summary>
        /// 创建单据类型选项集合
        /// </summary>
        /// <param name="metaVer">元数据版本</param>
        /// <param name="businessInfo"></param>
        /// <param name="billTypeFiled"></param>
        private void CreateBillType(string metaVer, BusinessInfo businessInfo, BillTypeField billTypeFiled)
        {
            // A form without a bill-type field does nothing.
            if (billTypeFiled == null)
                return;
            // 首先在缓存里取单据类型选项
            DefaultValue defValue;
            // On a hit both the option list and the default value come from the same cache entry.
            var billTypeInfo = GetBillTypeFromCache(metaVer, businessInfo.GetForm().Id, out defValue);
            if (billTypeInfo != null)
            {
                billTypeFiled.BillTypeInfo = billTypeInfo;
                billTypeFiled.DefValue = defValue;
            }
            else
            {
                BusinessDataReader reader = new BusinessDataReader(this.Context);
                OQLFilter filter = new OQLFilter();
                // Single quotes in the form id are doubled so they cannot end the SQL literal; a
                // null id becomes an empty string.
                filter.Add(new OQLFilterHeadEntityItem()
                {
                    EntityKey = "FBillTypeID",
                    FilterString = String.Format("FBILLFORMID='{0}' ",
                    (businessInfo.GetForm().Id ?? string.Empty).Replace("'", "''"))
                });
                var ret = reader.LoadWithCache("BOS_BillType", null, filter);
                DynamicObject defaultBillTypeInfo = null;
                if (ret != null && ret.Length > 0)
                {
                    // The first record whose IsDefault converts to true becomes the default.
                    defaultBillTypeInfo = ret.FirstOrDefault(p => Convert.ToBoolean(p["IsDefault"]));
                }
                // Without a default record the field keeps its existing DefValue, and that value
                // is what gets cached.
                if (defaultBillTypeInfo != null)
                {
                    var val = new DefaultValue();
                    val.Value = defaultBillTypeInfo["Id"].ToString();
                    billTypeFiled.DefValue = val;
                }
                // A null load is stored as an empty list, so the cached entry is non-null and
                // later reads count it as a hit.
                billTypeFiled.BillTypeInfo = ret != null ? ret.ToList() : new List<DynamicObject>();
                SetBillTypeToCache(metaVer, businessInfo.GetForm().Id, billTypeFiled.BillTypeInfo, billTypeFiled.DefValue);
            }
        }

        /// <summary>
        /// 从缓存中取单据类型选项集合
        /// </summary>
        /// <param name="metaVer"></param>
        /// <param name="formId"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        private List<DynamicObject> GetBillTypeFromCache(string metaVer, string formId, out DefaultValue defValue)
        {
            // The entry layout is version at index 0, option list at index 1 and default value at
            // index 2, matching SetBillTypeToCache. On a version mismatch defValue may still be
            // filled, but the caller ignores it because the list is null.
            List<object> objList = null;
            List<DynamicObject> billTypeInfo = null;
            string lastMeta = string.Empty;
            string key = formId + ".BillType";
            defValue = null;

            IKCacheManager cacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(this.Context);
            if (cacheManager != null)
            {
                try
                {
                    objList = cacheManager.Get(key) as List<object>;
                    if (objList != null)
                    {
                        lastMeta = (string)objList[0];
                        billTypeInfo = (List<DynamicObject>)objList[1];
                        defValue = (DefaultValue)objList[2];
                    }
                }
                catch
                {
                    // Any cast or index failure makes the read a miss; defValue remains whatever
                    // was assigned before the failure.
                    billTypeInfo = null;
                    // 发生异常，说明存入的对象不一样
                }
                // 如果缓存命中，并且元数据版本一致
                if ((billTypeInfo != null) && string.Equals(metaVer, lastMeta))
                {
                    return billTypeInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// 保存单据类型信息到缓存中
        /// </summary>
        /// <param name="metaVer"></param>
        /// <param name="formId"></param>
        /// <param name="billTypeInfo"></param>
        /// <param name="defValue"></param>
        private void SetBillTypeToCache(string metaVer, string formId, List<DynamicObject> billTypeInfo, DefaultValue defValue)
        {
            // Three items in fixed order; GetBillTypeFromCache reads them by index.
            List<object> objList = null;
            string key = formId + ".BillType";
            IKCacheManager cacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(this.Context);
            if (cacheManager != null)
            {
                objList = new List<object>();
                objList.Add(metaVer);
                objList.Add(billTypeInfo);
                objList.Add(defValue);
                cacheManager.Put(key, objList, TimeSpan.FromHours(3), null);
            }
        }
        #endregion

        #region 按钮菜单适配
        /// <summary>
        /// Updates OperationId on top-level items of the form menu, each entry-entity menu and the
        /// list menu, using the form's operations. Returning when the form menu is missing also
        /// skips the entry and list menus.
        /// </summary>
        private void UpdateMenuButtonOperation(FormMetadata formMetadata)
        {
            BusinessInfo businessInfo = formMetadata.BusinessInfo;
            List<FormOperation> operationList = businessInfo.GetForm().FormOperations;
            if (operationList == null || operationList.Count == 0)
                return;
            LayoutInfo layoutInfo = formMetadata.GetLayoutInfo();
            FormAppearance appearance = layoutInfo.GetFormAppearance();
            if (appearance.Menu == null || appearance.Menu.BarItems == null) return;
            List<BarItem> barItems = appearance.Menu.BarItems;
            foreach (BarItem item in barItems)
            {
                //功能菜单
                UpdatMenuOperationId(item, operationList);
            }
            var entityAppearances = layoutInfo.GetEntityAppearances();
            foreach (var entityAppearance in entityAppearances)
            {
                var entryEntityAppearance = entityAppearance as EntryEntityAppearance;
                if (entryEntityAppearance != null && entryEntityAppearance.Menu != null)
                {
                    foreach (BarItem item in entryEntityAppearance.Menu.BarItems)
                    {
                        //分录菜单
                        UpdatMenuOperationId(item, operationList);
                    }
                }
            }
            // The list menu is optional and is checked separately from the form menu.
            if (appearance.ListMenu != null && appearance.ListMenu.BarItems != null)
            {
                List<BarItem> listItems = appearance.ListMenu.BarItems;
                foreach (BarItem item in listItems)
                {
                    //列表菜单
                    UpdatMenuOperationId(item, operationList);
                }
            }
        }

        /// <summary>
        /// Only click actions with ActionId 23 and at least one parameter are used. The first
        /// parameter is matched against FormOperation.Id, and the match's OperationId is copied to
        /// the item. When several actions match, the last one wins; with no match the item keeps
        /// its OperationId.
        /// </summary>
        private void UpdatMenuOperationId(BarItem item, List<FormOperation> operationList)
        {
            List<FormBusinessService> clickActions = item.ClickActions;
            if (clickActions != null && clickActions.Count > 0)
            {
                    //通过关联表单的方式转换成动态表单 只修改了执行操作的菜单就行
                    foreach (FormBusinessService act in item.ClickActions)
                        
                    {
                            if (act.ActionId == 23 && act.GetParameters().Length > 0)
                            {
                                string opeationId = act.GetParameters()[0];
                                // Ids are compared exactly, so case differences do not match.
                                FormOperation fomoperation = operationList.FirstOrDefault(f => f.Id == opeationId);
                                
                                if (fomoperation != null)
                                {
                                    item.OperationId = fomoperation.OperationId;
                                }
                               
                            }
                        }
                   }
                
            }
        #endregion
        
    }
}
