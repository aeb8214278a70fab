/*
 * Adjusts form metadata in place and handles the metadata save and delete events. Several private
 * steps each take the metadata and return early when their preconditions fail, most often when it
 * is not a runtime copy. These steps are CVP field binding, hiding organization fields in the
 * standard edition, linking column pagers, clearing the bill number's must-input flag, attaching
 * the value-added entry and adding the tree level field. BeforeSave first adds function interfaces
 * that plug-ins require, then lets bound interfaces veto the save, then copies control field keys
 * onto disassembly quantity fields. AfterDelete removes bill type and bill code rule rows for the
 * form id, then calls FuncInterfaceDoAfterDelete.
 */
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cvp;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        #region CVP
        /// <summary>
        /// Binds fields to CVP providers for each entity that has a table name. Entities with no
        /// CVP table for either the base table or its _L table are skipped. Every named field with
        /// CVP info gets a provider and a provider id made of the database id and the CVP id; for
        /// example, database "D1" and CVP id 7 give "D1_7". The relation table names are written
        /// back only when at least one field matched, so entities without CVP fields are left
        /// unchanged.
        /// </summary>
        private void SetCvpFieldInfo(FormMetadata formMetadata)
        {
            // Design-time metadata is left untouched; only runtime metadata gets provider
            // bindings.
            if (!formMetadata.RunTime)
            {
                return;
            }

            try
            {
                foreach (var businessInfo in formMetadata.BusinessInfo.Entrys)
                {
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(businessInfo.TableName))
                    {
                        var service = new CvpService();
                        var tableName = service.GetCvpTableName(base.Context, businessInfo.TableName);
                        var tableNameL = service.GetCvpTableName(base.Context, $"{businessInfo.TableName}_L");
                        // The entity is skipped only when both lookups come back empty, so an
                        // entity with just one mapped table still proceeds.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableName) && ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableNameL))
                        {
                            continue;
                        }

                        var hasCvpField = false;
                        // Fields without a column name have nothing to map, so they are never
                        // passed to GetCvpInfoByField.
                        var fields = businessInfo.Fields.Where(a => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(a.FieldName));
                        foreach (var field in fields)
                        {
                            var cvpInfo = service.GetCvpInfoByField(base.Context, field);
                            if (cvpInfo != null)
                            {
                                CvpProviderFactory.Instance.CreateProvider(base.Context, cvpInfo);
                                // The id joins the database id and the CVP info id with an
                                // underscore, which keeps ids from different databases distinct.
                                field.CvpProviderId = $"{base.Context.DBId}_{cvpInfo.ID}";
                                hasCvpField = true;
                            }
                        }

                        if (!hasCvpField)
                        {
                            continue;
                        }

                        // Both names are assigned even when one of them is empty, because the skip
                        // above requires only one of the two.
                        businessInfo.CvpRelationTable = tableName;
                        businessInfo.CvpRelationTableL = tableNameL;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SetCvpFieldInfo", "SetCvpFieldInfo设置异常", ex);
            }
        }
        #endregion CVP

        #region SetOrgFieldVisibleAndEnable 设置组织相关字段为不可见且不可编辑
        /// <summary>
        /// 设置组织相关字段为不可见且不可编辑
        /// </summary>
        /// <param name="formMetadata"></param>
        private void SetOrgFieldVisibleAndEnable(FormMetadata formMetadata)
        {
            // Four guards apply in turn: runtime only, standard edition only, at least one layout,
            // and one of three model type ids.
            if (!formMetadata.RunTime)
            {
                return;
            }

            // 仅标准版
            if (!this.Context.IsStandardEdition())
            {
                return;
            }

            if (ListUtils.IsEmpty(formMetadata.LayoutInfos))
            {
                return;
            }

            // 单据，基础资料，动态表单
            if (formMetadata.ModelTypeId != ModelType.ModelType_Bill && formMetadata.ModelTypeId != ModelType.ModelType_BasicData && formMetadata.ModelTypeId != 500)
            {
                return;
            }

            // Keys are compared without regard to case. The set gathers every organization-related
            // field key so the proxy and base-property passes below can find fields controlled by
            // them.
            HashSet<string> hsOrgFieldKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 用户类型组织字段
            OrgField[] orgFieldList = formMetadata.BusinessInfo.GetFieldList().OfType<OrgField>().ToArray();
            if (!ListUtils.IsEmpty(orgFieldList))
            {
                foreach (OrgField field in orgFieldList)
                {
                    hsOrgFieldKeys.Add(field.Key);
                    // Only the layout returned by GetLayoutInfo is changed. A field with no
                    // ControlAppearance there is still added to the key set.
                    ControlAppearance fieldApp = formMetadata.GetLayoutInfo().GetAppearance(field.Key) as ControlAppearance;
                    if (fieldApp != null)
                    {
                        this.SetOrgFieldVisibleAndEnableForSE(fieldApp);
                    }
                }
            }

            // 用查找引用组织类型的基础资料类型组织字段
            BaseDataField[] baseDataFieldList = formMetadata.BusinessInfo.GetFieldList().OfType<BaseDataField>().Where(o => (o.LookUpObject != null && StringUtils.EqualsIgnoreCase(o.LookUpObject.FormId, "ORG_Organizations")) || StringUtils.EqualsIgnoreCase(o.LookUpObjectID, "3f8da3f4-fe84-4456-9548-7c2c38b7c57f")).ToArray();
            // A base data field counts as organization-typed if its lookup object has the form id
            // ORG_Organizations, or if its lookup object id equals the fixed id above; either
            // condition is enough.
            if (!ListUtils.IsEmpty(baseDataFieldList))
            {
                foreach (BaseDataField field in baseDataFieldList)
                {
                    hsOrgFieldKeys.Add(field.Key);
                    ControlAppearance baseDataFieldApp = formMetadata.GetLayoutInfo().GetAppearance(field.Key) as ControlAppearance;
                    if (baseDataFieldApp != null)
                    {
                        this.SetOrgFieldVisibleAndEnableForSE(baseDataFieldApp);
                    }
                }
            }

            // With no organization fields collected, no proxy or property field can match, so the
            // two later passes are skipped.
            if (hsOrgFieldKeys.Count == 0)
            {
                return;
            }

            // 控制字段为组织类型的隐藏域
            ProxyField[] proxyCustelemList = formMetadata.BusinessInfo.GetFieldList().OfType<ProxyField>().Where(o => hsOrgFieldKeys.Contains(o.ControlFieldKey)).ToArray();
            // Hidden proxy fields whose ControlFieldKey names a collected organization field are
            // hidden and locked the same way.
            if (!ListUtils.IsEmpty(proxyCustelemList))
            {
                foreach (ProxyField fieldProxy in proxyCustelemList)
                {
                    ControlAppearance proxyFieldApp = formMetadata.GetLayoutInfo().GetAppearance(fieldProxy.Key) as ControlAppearance;
                    if (proxyFieldApp != null)
                    {
                        this.SetOrgFieldVisibleAndEnableForSE(proxyFieldApp);
                    }
                }
            }

            // Base property fields controlled by an organization field get the same treatment, so
            // values derived from a hidden field are hidden as well.
            BasePropertyField[] proCustelemList = formMetadata.BusinessInfo.GetFieldList().OfType<BasePropertyField>().Where(o => hsOrgFieldKeys.Contains(o.ControlFieldKey)).ToArray();
            if (!ListUtils.IsEmpty(proCustelemList))
            {
                foreach (BasePropertyField fieldPro in proCustelemList)
                {
                    ControlAppearance basePropertyFieldApp = formMetadata.GetLayoutInfo().GetAppearance(fieldPro.Key) as ControlAppearance;
                    if (basePropertyFieldApp != null)
                    {
                        this.SetOrgFieldVisibleAndEnableForSE(basePropertyFieldApp);
                    }
                }
            }
        }

        /// <summary>
        /// 设置单据组织字段为隐藏：仅标准版
        /// </summary>
        /// <param name="fieldApp"></param>
        private void SetOrgFieldVisibleAndEnableForSE(ControlAppearance fieldApp)
        {
            // Visible is a packed value. It is unpacked into ElementVisible, two flags are
            // cleared, and it is packed back, so the other visibility bits are kept.
            ElementVisible vis = new ElementVisible(fieldApp.Visible);
            // 查询过滤隐藏,
            vis.IsFilterListVis = false;
            // 排序隐藏,
            vis.IsSortListVis = false;
            fieldApp.Visible = ElementVisible.GetVisibleValue(vis);
            // Clears the extended visibility flag at index Vis_IsPluginNotUseVis as well.
            fieldApp.SetVisibleExtValue(BOSEnums.Enu_VisibleExtIndex.Vis_IsPluginNotUseVis, false);
            fieldApp.Locked = 11; // 列表界面锁定，action控制为不可编辑
            fieldApp.LockedExt = "1"; // 移动端锁定
            // Only base data appearances carry LableHyperlink, so other control types skip this
            // step.
            if (fieldApp is BaseDataFieldAppearance)
            {
                (fieldApp as BaseDataFieldAppearance).LableHyperlink = false; // 暂定字段标签文本字段为不可点击
            }
        }
        #endregion

        /// <summary>
        /// In every layout, each column pager with a CtrlEntityKey is linked to the entry entity
        /// appearance with that key. The entry gets the pager key and the page column count. Pagers
        /// whose key matches no entry are ignored. If two pagers target the same entry, the last
        /// one in Controls order wins. Unlike the other steps, this one does not check RunTime.
        /// </summary>
        private void ColPagerhandle(FormMetadata formMetadata) {
            foreach (LayoutInfo layout in formMetadata.LayoutInfos)
            {
                var colPages = layout.Controls.Where(t => t is ColPagerAppearance);
                foreach (var item in colPages)
                {
                    var colPageElement = (ColPagerAppearance)item;
                    if (!string.IsNullOrWhiteSpace(colPageElement.CtrlEntityKey))
                    {
                        var entryEntity = layout.GetEntryEntityAppearance(colPageElement.CtrlEntityKey);
                        if (entryEntity != null)
                        {
                            entryEntity.ColPagerKey = colPageElement.Key;
                            entryEntity.PageCols = colPageElement.PageCols;
                            // 单据上设置子单据体是多列多分页就设置为允许多列多分页(自动生成的,默认可以不设置)
                            entryEntity.AllowSplitPageCol = 1;
                        }
                    }
                }
            }
        }

        #region 编号类型的字段单据头设置数据库必录属性为必录
        /// <summary>
        /// Clears the bill number field's must-input flag when the form has a default bill code
        /// rule. Without a bill number field, or without a default rule, MustInput keeps its
        /// current value.
        /// </summary>
        private void SetBillNoMustInputPropertie(BusinessInfo businessInfo)
        {
            var field = businessInfo.GetBillNoField();
            if (field == null)
            {
                return;
            }

            var codeRuleService = new BillCodeRuleService(base.Context);
            if (codeRuleService.HasDefaultBillCodeRule(businessInfo.GetForm().Id))
            {
                field.MustInput = 0;
            }
        }
        #endregion

        #region 为单据元数据动态添加单据增值信息分录
        /// <summary>
        /// Attaches a copy of the value-added entry from BAS_BillVchInfo to runtime bill metadata.
        /// The entry is stored on the form together with its layout appearance. Before attaching,
        /// its table is pointed at the bill's value-added table and any field whose column is
        /// missing from that table is dropped.
        /// </summary>
        private void AddVchFieldInfo(FormMetadata formMetadata)
        {
            if (formMetadata.ModelTypeId != ModelType.ModelType_Bill)
            {
                return;
            }

            if (!formMetadata.RunTime)
            {
                return;
            }

            var service = new MetaDataService();

            // 判断有没有单据增值
            var metadataKey = "BAS_BillVchInfo.Metadata";
            bool hasBillVch = false;
            // Whether BAS_BillVchInfo exists is cached per database under this plug-in's runtime
            // type name and stored as a boxed bool. The metadata query therefore runs only on a
            // cache miss.
            var metadataCache = CacheUtil.GetCache(base.Context.DBId, base.GetType().FullName, metadataKey);
            if (metadataCache == null)
            {
                hasBillVch = service.IsExistMetaObjectType(base.Context, "BAS_BillVchInfo");
                CacheUtil.SetCache(base.Context.DBId, base.GetType().FullName, metadataKey, hasBillVch);
            }
            else
            {
                hasBillVch = (bool)metadataCache;
            }

            if (!hasBillVch)
            {
                return;
            }

            // 找基础表(单据单据头的表)—vch基础表
            // 不能用_base取vch基础表,子单据体的主表也不是_base.表
            string baseTableName = AlertTableUtil.GetVchInfoTable(base.Context, formMetadata.BusinessInfo.GetForm().Id);
            // A form with no value-added table gets no entry.
            if (StringUtils.IsEmpty(baseTableName))
            {
                return;
            }

            // *****加载增值元数据*****
            FormMetadata frmInfoSource = service.Load(base.Context, "BAS_BillVchInfo", true) as FormMetadata;
            // Later edits to the table name, Seq and fields are made on this copy, not on the
            // object Load returned.
            FormMetadata vchFormInfo = ObjectUtils.CreateCopy(frmInfoSource) as FormMetadata;

            // 变更分录表
            Entity vchEntityCopy = vchFormInfo.BusinessInfo.GetEntity("FEntity_VchInfo");
            if (vchEntityCopy == null)
            {
                return;
            }

            // 增值元数据，分录表名和主表相同
            vchEntityCopy.TableName = baseTableName;
            // Places the entry after the existing ones; for example, 3 entries give a Seq of 25.
            vchEntityCopy.Seq = formMetadata.BusinessInfo.Entrys.Count + 22;

            // 获取当前单据最大taborder
            var fieldList = formMetadata.BusinessInfo.GetFieldList();
            // maxTab starts at 0, so when every ListTabIndex is zero or negative no offset is
            // added.
            int maxTab = 0;
            foreach (Field field in fieldList)
            {
                if (maxTab < field.ListTabIndex)
                {
                    maxTab = field.ListTabIndex;
                }
            }

            // 1.根据KSQL取业务库加载数据，判断表是否存在该字段，不存在删除元数据字段
            // 2.单据进过version改造,如果增值的字段被version去掉了,meta上也应该去掉.否则会导致更新按钮不显示
            for (int index = vchEntityCopy.Fields.Count - 1; index >= 0; index--)
            {
                // The loop runs backwards so that RemoveAt does not shift unvisited items. Each
                // field costs one column-existence query against the database.
                if (!DBUtils.IsExistTableField(base.Context, vchEntityCopy.TableName, vchEntityCopy.Fields[index].FieldName))
                {
                    vchEntityCopy.Fields.RemoveAt(index);
                }
                else
                {
                    // 最大值加上去
                    vchEntityCopy.Fields[index].ListTabIndex = vchEntityCopy.Fields[index].ListTabIndex + maxTab;
                }
            }

            // 把增值的变更分录信息set到单据元数据中
            formMetadata.BusinessInfo.GetForm().VchEntity = vchEntityCopy;

            // The appearance comes from the copied layout, which stays intact even after fields
            // are removed from the entity.
            var vchEntity = vchFormInfo.GetLayoutInfo().GetEntryEntityAppearance("FEntity_VchInfo");
            formMetadata.BusinessInfo.GetForm().VchEntityAppearance = vchEntity;
        }

        #endregion

        #region 加载元数据对象时关联对象
        /// <summary>
        /// 加载元数据对象时关联对象
        /// </summary>
        /// <param name="e"></param>
        public override void OnLoadEmbedRefObject(AfterReadArgs e)
        {
            // 执行方案生成的构建前事件生成动态表单元数据时不会触发，这里处理未有字段查找引用对象，会导致生成错误的动态类型
            FormMetadata fmObj = (FormMetadata)base.Metadata;
            // Must run before GetDynamicObjectType, so the reference properties are present when
            // the dynamic type is obtained; that call's return value is not used.
            CreateFieldRefProperties(fmObj);
            fmObj.BusinessInfo.GetDynamicObjectType();
        }

        /// <summary>
        /// 创建树形结构所需字段
        /// </summary>
        /// <param name="formMetadata"></param>
        private void CreateTVRelationFieldProperties(FormMetadata formMetadata)
        {
            // Adds the FLevel integer field, bound to column FLEVEL, on the first entity, but only
            // for tree-model forms without an existing FLevel field. Repeated calls therefore add
            // no duplicates. The display name is a resource string in the user's locale.
            if (formMetadata.BusinessInfo.GetForm().UseTreeModel)
            {
                // 级次
                if (formMetadata.BusinessInfo.GetField("FLevel") == null)
                {
                    IntegerField field = new IntegerField("FLevel");
                    field.FieldName = "FLEVEL";
                    field.Id = "FLevel";
                    field.Key = "FLevel";
                    field.PropertyName = "FLEVEL";
                    field.Name = new LocaleValue(ResManager.LoadKDString("级次", "002002030001984", SubSystemType.BOS), base.Context.UserLocale.LCID);
                    field.EntityKey = formMetadata.BusinessInfo.GetEntity(0).Key;
                    field.ConditionType = "0";
                    formMetadata.BusinessInfo.Add(field);
                }
            }
        }
        #endregion

        /// <summary>
        /// 删除后服务端事件
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterDelete(EventArgs eventArgs)
        {
            // Runs three steps in order: bill types first, then code rules, then the function
            // interface hook. Each delete method submits its own batch.
            DeleteBillType();
            DeleteBillCodeRule();
            FuncInterfaceDoAfterDelete();
        }

        /// <summary>
        /// 删除单据编码规则
        /// </summary>
        private void DeleteBillCodeRule()
        {
            string formId = this.Metadata.Id;
            if (!string.IsNullOrWhiteSpace(formId))
            {
                // Child tables are cleared first, each found by a subquery on T_BAS_BILLCODERULE.
                // The rule rows go last, because those subqueries need them to resolve FRULEID. An
                // empty or whitespace form id deletes nothing.
                List<SqlObject> sbDel = new List<SqlObject>();
                SqlParam param = new SqlParam("@BillFormID", System.Data.DbType.String, formId);
                sbDel.Add(new SqlObject("DELETE T_BAS_BILLCODES WHERE FRULEID IN (SELECT FRULEID FROM T_BAS_BILLCODERULE WHERE FBILLFORMID=@BillFormID)", param));
                sbDel.Add(new SqlObject("DELETE T_BAS_BILLCODERULEENTRY WHERE FRULEID IN (SELECT FRULEID FROM T_BAS_BILLCODERULE WHERE FBILLFORMID=@BillFormID)", param));
                sbDel.Add(new SqlObject("DELETE T_BAS_BILLCODERULE_L WHERE FRULEID IN (SELECT FRULEID FROM T_BAS_BILLCODERULE WHERE FBILLFORMID=@BillFormID)", param));
                sbDel.Add(new SqlObject("DELETE T_BAS_BILLCODERULE WHERE FBILLFORMID=@BillFormID", param));
                DBUtils.ExecuteBatch(this.Context, sbDel);
            }
        }

        /// <summary>
        /// 删除单据类型
        /// </summary>
        private void DeleteBillType()
        {
            string formId = this.Metadata.Id;
            if (!string.IsNullOrWhiteSpace(formId))
            {
                // The delete order runs from the leaf tables to T_BAS_BILLTYPE. Both the nested
                // EXISTS on the field control localized table and the IN subqueries read bill type
                // rows, so those rows are removed last. One parameter object is shared by every
                // statement.
                List<SqlObject> sbDel = new List<SqlObject>();
                SqlParam param = new SqlParam("@BillFormID", System.Data.DbType.String, formId);
                sbDel.Add(new SqlObject("DELETE FROM T_META_NEEDTYPEBILL_L WHERE FBILLFORMID=@BillFormID", param));
                sbDel.Add(new SqlObject("DELETE FROM T_META_NEEDTYPEBILL WHERE FBILLFORMID=@BillFormID", param));
                sbDel.Add(new SqlObject("DELETE FROM T_META_NEEDTYPEBILLNAMEEX_L WHERE FENTRYID=@BillFormID", param));
                sbDel.Add(new SqlObject("DELETE FROM T_META_NEEDTYPEBILLNAMEEX WHERE FBILLFORMID=@BillFormID", param));
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("DELETE T_BAS_BILLTYPEFLDCTL_L WHERE EXISTS(SELECT 1 FROM ");
                sbSql.Append("T_BAS_BILLTYPEFLDCTL WHERE T_BAS_BILLTYPEFLDCTL_L.FENTRYID=T_BAS_BILLTYPEFLDCTL.FENTRYID");
                sbSql.Append(" AND EXISTS(SELECT 1 FROM T_BAS_BILLTYPE WHERE T_BAS_BILLTYPEFLDCTL.FBILLTYPEID =T_BAS_BILLTYPE.FBILLTYPEID");
                sbSql.Append(" AND T_BAS_BILLTYPE.FBILLFORMID=@BillFormID))");
                sbDel.Add(new SqlObject(sbSql.ToString(), param));
                sbDel.Add(new SqlObject("DELETE FROM T_BAS_BILLTYPEFLDCTL WHERE FBILLTYPEID IN (SELECT FBILLTYPEID FROM T_BAS_BILLTYPE WHERE FBILLFORMID=@BillFormID)", param));
                sbDel.Add(new SqlObject("DELETE FROM T_BAS_BILLTYPE_L WHERE FBILLTYPEID IN (SELECT FBILLTYPEID FROM T_BAS_BILLTYPE WHERE FBILLFORMID=@BillFormID)", param));
                sbDel.Add(new SqlObject("DELETE FROM T_BAS_BILLTYPE WHERE FBILLFORMID=@BillFormID", param));
                DBUtils.ExecuteBatch(this.Context, sbDel);
            }
        }

        /// <summary>
        /// 保存前事件
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void BeforeSave(BeforeSaveMetadataArgs eventArgs)
        {
            // Forced interfaces are added before the check so that the check covers them. The
            // disassembly step runs even when the check has set Cancel.
            ForceImplementFuncInterface(eventArgs);
            CheckFuncInterface(eventArgs);
            ForceDisaFieldControlFieldKey();
        }

        /// <summary>
        /// 强制拆数据字段的控制字段
        /// </summary>
        private void ForceDisaFieldControlFieldKey()
        {
            // Metadata that is not a FormMetadata is left unchanged.
            if (this.Metadata is FormMetadata)
            {
                FormMetadata formMetadata = this.Metadata as FormMetadata;

                // Fields of element type 41 are read through the DisassemblyQtyField cast below,
                // which relies on each of them being that type.
                List<Field> disaFieldList = formMetadata.BusinessInfo.GetFieldList().Where(p => p.ElementType == 41).ToList();
                if (disaFieldList != null && disaFieldList.Count > 0)
                {
                    foreach (Field f in disaFieldList)
                    {
                        DisassemblyQtyField qtyField = f as DisassemblyQtyField;
                        // DisassemblyControlFieldAction holds a field key. The quantity field
                        // takes that field's ControlFieldKey, and only a non-empty key is copied,
                        // so otherwise the existing key is kept.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(qtyField.DisassemblyControlFieldAction))
                        {
                            Field controlField = formMetadata.BusinessInfo.GetField(qtyField.DisassemblyControlFieldAction);
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(controlField.ControlFieldKey))
                            {
                                f.ControlFieldKey = controlField.ControlFieldKey;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 强制实现功能接口
        /// </summary>
        /// <param name="e"></param>
        private void ForceImplementFuncInterface(Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.BeforeSaveMetadataArgs e)
        {
            // When the form has no FuncInterfaces collection, nothing can be added.
            ObjectFuncInterfaces mFuncs = ((FormMetadata)this.Metadata).BusinessInfo.GetForm().FuncInterfaces;
            if (mFuncs == null)
            {
                return;
            }

            Dictionary<long, FuncInterface> services = ReadFuncInterfaceElements();
            foreach (long id in services.Keys)
            {
                FuncInterface elem = services[id];
                // An interface is added only if it is not already present and its plug-in reports
                // that this metadata must implement it. Interfaces without a plug-in are never
                // forced.
                if (!mFuncs.Exists(elem) && elem.PlugInInstance != null && elem.PlugInInstance.MustImplementFuncInterface(this.Metadata, e))
                {
                    mFuncs.AddItem(elem);
                }
            }
        }

        /// <summary>
        /// 检查功能接口
        /// </summary>
        /// <param name="e"></param>
        private void CheckFuncInterface(BeforeSaveMetadataArgs e)
        {
            // Each bound item with a referenced interface and a plug-in is checked in item order.
            // Every passing check sets Cancel to false; the first failing check sets Cancel to
            // true and stops the loop. Items whose FuncId has no definition are skipped.
            Dictionary<long, FuncInterface> services = ReadFuncInterfaceElements();
            ObjectFuncInterfaces mFuncs = ((FormMetadata)this.Metadata).BusinessInfo.GetForm().FuncInterfaces;
            if (mFuncs != null && mFuncs.Items.Count > 0)
            {
                foreach (ObjectFuncInterfaceItem item in mFuncs.Items)
                {
                    FuncInterface funcFace = null;
                    services.TryGetValue(item.FuncId, out funcFace);
                    if (item.RefFuncInterface != null && funcFace != null && funcFace.PlugInInstance != null)
                    {
                        e.Cancel = !funcFace.PlugInInstance.Check(this.Metadata, e);
                        if (e.Cancel)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取功能接口定义对象
        /// </summary>
        /// <returns></returns>
        private Dictionary<long, FuncInterface> ReadFuncInterfaceElements()
        {
            // 当前使用的服务集合, key为id
            string key = "FuncInterfaceElements";
            // The definitions are cached per plug-in type name and database id. A failed or
            // mismatched cache read counts as a miss and triggers a reload.
            Dictionary<long, FuncInterface> elements = null;
            IKCacheManager cacheMgr = null;
            cacheMgr = KCacheManagerFactory.Instance.GetCacheManager(this.GetType().FullName, this.Context.DBId);
            if (cacheMgr != null)
            {
                try
                {
                    elements = cacheMgr.Get(key) as Dictionary<long, FuncInterface>;
                }
                catch
                {
                    elements = null;
                }
            }
            if (elements != null)
            {
                return elements;
            }
            elements = new Dictionary<long, FuncInterface>();
            ViewService viewServ = new ViewService();
            // Loads every BOS_FuncInterface object without a filter or a field selection.
            DynamicObject[] objs = viewServ.Load(this.Context, FormIdConst.BOS_FuncInterface, (List<SelectorItemInfo>)null, (OQLFilter)null);
            if (objs != null)
            {
                for (int i = 0; i < objs.Length; i++)
                {
                    FuncInterface elem = new FuncInterface(objs[i]);
                    // Ids are dictionary keys, so a duplicate Id makes Add throw, and nothing is
                    // cached for that call.
                    elements.Add(elem.Id, elem);
                    if (!string.IsNullOrWhiteSpace(elem.MetaCheckClass))
                    {
                        // The class name is resolved to a type and created through its
                        // parameterless constructor. If the name does not resolve, PlugInInstance
                        // stays null, and callers skip such definitions.
                        Type calcType = TypesContainer.GetOrRegister(elem.MetaCheckClass);
                        if (calcType != null)
                        {
                            IFuncInterfacePlugIn operBase = (IFuncInterfacePlugIn)Activator.CreateInstance(calcType);
                            elem.PlugInInstance = operBase;
                        }
                    }
                }
            }
            if (cacheMgr != null)
            {
                // The plug-in instances are cached along with the dictionary, so later calls for
                // the same database share them.
                cacheMgr.Put(key, elements, null);
            }
            return elements;
        }

        /// <summary>
        /// 元数据保存后执行功能接口插件类的AfterSave方法
        /// </summary>
        private void FuncInterfaceDoAfterSave()
        {
            // AfterSave is called on every defined interface that has a plug-in, not only on those
            // bound to this form. Each call gets a new args object holding this metadata and
            // context.
            Dictionary<long, FuncInterface> services = ReadFuncInterfaceElements();
            if (services == null || services.Count == 0)
            {
                return;
            }
            foreach (long id in services.Keys)
            {
                FuncInterface elem = services[id];
                if (elem.PlugInInstance != null)
                {
                    elem.PlugInInstance.AfterSave(new AfterSaveMetadataArgs()
                    {
                        Metadata = this.Metadata,
                        Context = this.Context
                    });
                }
            }
        }
    }
}
