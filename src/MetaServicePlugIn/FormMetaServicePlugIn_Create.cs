/*
 * Builds a multi-level approval tab and attaches it to a bill or basic-data form's metadata as an
 * extra entry entity with its own layout. CreateMultiApprovalEntity first screens the form, then
 * finds its approval table name in T_WF_MultiApprovalDesc. That map, plus two per-table maps
 * recording which columns were already added, sit in a cache region keyed by the database id. It
 * then makes sure the receiver and process-state columns exist, and builds one receiver text
 * field, one process-state combo field, fifteen approver user fields and fifteen approval-time
 * fields. Captions come from the BOS_MultiApprovalSetting template via GetFormMetaFieldName and
 * are overridden per locale by GetMultiApprovalTitleTimeFields.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 表单元数据参数生成
    /// </summary>
    public partial class FormMetaServicePlugIn
        : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// Returns without touching formMetadata whenever a guard fails; on success it sets
        /// form.MultiApprovalEntity and its appearance rather than adding the entity to the form's
        /// entry list.
        /// </summary>
        private void CreateMultiApprovalEntity(FormMetadata formMetadata)
        {
            // 只有单据与基础资料需要增加多级审批页签
            if (formMetadata.ModelTypeId != ModelType.ModelType_Bill && formMetadata.ModelTypeId != ModelType.ModelType_BasicData)
            {
                return;
            }
            // The approval entry form itself is excluded, as are the two forms checked next, so
            // none of them gets the tab.
            if (formMetadata.Id.Equals("BOS_MultiApprovalEntry", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (formMetadata.Id.Equals("WF_SystemParameter", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (formMetadata.Id.Equals("Sec_User", StringComparison.OrdinalIgnoreCase))  // 编码统一
            {
                return;
            }
            // When multi-level approval is off, nothing below runs, including the database column
            // checks.
            if (!IsMultiApprovalLevel())
            {
                return;
            }

            #region 判断表单元数据是否需要加载多级审批页签
            // 获取所有需要加载多级审批的表单ID
            ConcurrentDictionary<string, string> dictMATableName = null;
            // Maps form id to approval table name; it is read from the cache region first so the
            // description table is queried only on a cache miss.
            string keyMATableName = "WF_MultiApproval_Table";
            var cacheManager = Kingdee.BOS.Cache.KCacheManagerFactory.Instance.GetCacheManager("BOS_FormMetaRegion", this.Context.DBId);
            if (cacheManager != null)
            {
                var cacheObj = cacheManager.Get(keyMATableName);
                if (cacheObj != null)
                {
                    dictMATableName = cacheObj as ConcurrentDictionary<string, string>;
                }
            }
            if (dictMATableName == null)
            {
                dictMATableName = new ConcurrentDictionary<string, string>();
                string sql = "select FFormId, FMATabName from T_WF_MultiApprovalDesc";
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql))
                {
                    while (reader.Read())
                    {
                        string formId = Convert.ToString(reader["FFormId"]);
                        string fm = Convert.ToString(reader["FMATabName"]);
                        // TryAdd keeps the first table name when a form id appears in more than
                        // one row.
                        dictMATableName.TryAdd(formId, fm);
                    }
                }
                if (dictMATableName != null && cacheManager != null)
                {
                    // Put runs only after the whole reader has been consumed, so the cache never
                    // receives a partly filled map from this path.
                    cacheManager.Put(keyMATableName, dictMATableName, null);
                }
            }

            string tabName = string.Empty;
            // TryGetValue leaves tabName null for an unknown form id, which the whitespace check
            // below treats the same as an empty name.
            dictMATableName.TryGetValue(formMetadata.Id, out tabName);
            // 没有需要加载的多级审批数据
            if (string.IsNullOrWhiteSpace(tabName))
            {
                return;
            }

            // 判断多级审批数据记忆表中的多级审批记录是否已注入过多级审批接收人字段 
            ConcurrentDictionary<string, bool> dictMAReceiverField = null;
            // Records, per table name, whether the receiver column has already been created, so
            // the schema call runs once per table while the cached map lives.
            string keyMAReceiverField = "WF_MultiApproval_ReceiverField";
            if (cacheManager != null)
            {
                var varDict = cacheManager.Get(keyMAReceiverField);
                if (varDict != null)
                {
                    dictMAReceiverField = varDict as ConcurrentDictionary<string, bool>;
                }
            }
            if (dictMAReceiverField == null)
            {
                dictMAReceiverField = new ConcurrentDictionary<string, bool>();
                if (cacheManager != null)
                {
                    // The empty map is cached before any entry exists; entries are added to this
                    // same instance further down.
                    cacheManager.Put(keyMAReceiverField, dictMAReceiverField, null);
                }
            }
            bool hasFindReceiver = false;
            dictMAReceiverField.TryGetValue(tabName, out hasFindReceiver);
            // A missing key reads as false, so a table not yet recorded is checked against the
            // database.
            if (!hasFindReceiver)
            {
                // 没有该表，直接返回
                if (!FormDBUtils.IsExistsMultiApprovalTable(this.Context, tabName))
                {
                    // The table is not marked here, so a later call checks the database again once
                    // the table exists.
                    return ;
                }

                // The flag is set only after the column call returns; if it throws, the table
                // stays unmarked and is retried on the next call.
                FormDBUtils.CreateMultiApprovalReceiver(this.Context, tabName);
                dictMAReceiverField[tabName] = true;
            }

            // 判断多级审批数据记忆表中的多级审批记录是否已注入过流程处理状态字段
            ConcurrentDictionary<string, bool> dictMAASCProcInstStateField = null;
            // Same once-per-table bookkeeping as above, kept separately for the process-state
            // column so each column is tracked on its own.
            string keyMAASCProcInstStateField = "WF_MultiApproval_ASCProcInstStateField";
            if (cacheManager != null)
            {
                var dict = cacheManager.Get(keyMAASCProcInstStateField);
                if (dict != null)
                {
                    dictMAASCProcInstStateField = dict as ConcurrentDictionary<string, bool>;
                }
            }
            if (dictMAASCProcInstStateField == null)
            {
                dictMAASCProcInstStateField = new ConcurrentDictionary<string, bool>();
                if (cacheManager != null)
                {
                    cacheManager.Put(keyMAASCProcInstStateField, dictMAASCProcInstStateField, null);
                }
            }
            bool hasFindASCProcInstState = false;
            dictMAASCProcInstStateField.TryGetValue(tabName, out hasFindASCProcInstState);
            // 当前这张表明没有被加载过
            if (!hasFindASCProcInstState)
            {
                // 没有该表，直接返回
                if (!FormDBUtils.IsExistsMultiApprovalTable(this.Context, tabName))
                {
                    // Returning here also skips building the entity, so a form whose table is
                    // missing gets no approval tab.
                    return;
                }
                FormDBUtils.CreateMultiApprovalASCProcInstState(this.Context, tabName);
                dictMAASCProcInstStateField[tabName] = true;
            }
            #endregion 判断表单元数据是否需要加载多级审批页签

            // Design-time mode is set on the form's own business info before the entity is built
            // and attached.
            BusinessInfo businessInfoOrg = formMetadata.BusinessInfo;
            businessInfoOrg.IsRuntime = false;
            DomainModelReader modelReader = new DomainModelReader(this.Context);
            // The entry element type comes from the bill domain model even when the form is basic
            // data.
            DomainModel model = modelReader.GetDomainModel(ModelType.ModelType_Bill);
            // Template whose elements supply default captions and the process-state enum for the
            // new fields.
            FormMetadata metaForm = GetFormMetadata("BOS_MultiApprovalSetting");

            Form form = businessInfoOrg.GetForm();
            ElementType etyEntity = model.GetElementType(ElementType.ELEMENT_BILLENTRY);
            Entity entity = etyEntity.CreateElement("FMultiApprovalEntity") as Entity;
            PropertyUtil.SetBusinessDefaultValue(entity, etyEntity, this.Context.UserLocale.LCID);
            entity.Key = "FMultiApprovalEntity";
            entity.Name = GetFormMetaFieldName(metaForm, "FMultiApprovalEntity");
            // The appearance shares the entity's key and caption and is linked to the entity two
            // lines below, so layout items added later belong to this entity.
            EntityAppearance etyEntityAppearance = (EntityAppearance)etyEntity.CreateAppearance("FMultiApprovalEntity");
            PropertyUtil.SetAppearenceDefaultValue(etyEntityAppearance, etyEntity, this.Context.UserLocale.LCID);
            etyEntityAppearance.Key = "FMultiApprovalEntity";
            etyEntityAppearance.Caption = entity.Name;
            ((EntityAppearance)etyEntityAppearance).Entity = entity;

            // 获取当前字段的最大索引
            var lstField = formMetadata.BusinessInfo.GetFieldList();
            // New fields get list tab indexes above the form's highest existing one; with an
            // existing maximum of 10 they take 11 (receiver), 12 (state), 13–27 (approvers) and
            // 28–42 (times).
            int maxIndex = 0;
            foreach (var field in lstField)
            {
                if (maxIndex < field.ListTabIndex)
                {
                    maxIndex = field.ListTabIndex;
                }
            }

            // 添加多级审批页签签名
            Dictionary<string, LocaleValue> dictTitleFields = new Dictionary<string, LocaleValue>();
            Dictionary<string, LocaleValue> dictTimeFields = new Dictionary<string, LocaleValue>();

            // Both dictionaries are replaced inside the call, so the empty ones created just above
            // are discarded.
            GetMultiApprovalTitleTimeFields(form.Id, metaForm, ref dictTitleFields, ref dictTimeFields);

            // The entity is bound to the approval table found for this form, with FID as its row
            // key column.
            entity.TableName = tabName;
            entity.EntryPkFieldName = "FID";
            // Seq sits 30 past the current entry count; a form with 2 entries gives 32.
            entity.Seq = formMetadata.BusinessInfo.Entrys.Count + 30;

            MetadataXmlReader rder = new MetadataXmlReader(this.Context);
            // The user form's metadata provides the dynamic object type and the name-property name
            // that the approver fields reference below.
            var meta = (FormMetadata)rder.Load("SEC_User", false, true, false, 0, false);
            var dyObjType = meta.BusinessInfo.GetDynamicObjectType();
            var fieldUserProName = meta.BusinessInfo.GetField("FUSERACCOUNT").DynamicProperty.Name;

            var userNameProName = meta.BusinessInfo.GetField("FName").DynamicProperty.Name;
            // Visibility values shared by every field appearance added to the tab.
            var visible = 1023;
            var visibleExt = "1111";

            #region 1-15接收人字段及域值
            // The receiver field's key doubles as its property name and column name, matching the
            // receiver column ensured on the table above.
            Field field1RecivierNames = new TextField("FRECEIVERNAMES");
            field1RecivierNames.Name = GetFormMetaFieldName(metaForm, "FRECEIVERNAMES");
            field1RecivierNames.Entity = entity;
            field1RecivierNames.EntityKey = entity.Key;
            field1RecivierNames.PropertyName = field1RecivierNames.Key;
            field1RecivierNames.FieldName = field1RecivierNames.Key;
            field1RecivierNames.FieldType = 231;
            field1RecivierNames.ListTabIndex = maxIndex + 1;
            field1RecivierNames.PropertyName = field1RecivierNames.Key;
            field1RecivierNames.ConditionType = "0,340";
            entity.Fields.Add(field1RecivierNames);

            TextFieldAppearance field1RecivierAppNames = new TextFieldAppearance(field1RecivierNames.Key);
            field1RecivierAppNames.Width[this.Context.UserLocale.LCID] = "50";
            field1RecivierAppNames.Height[this.Context.UserLocale.LCID] = "25";
            field1RecivierAppNames.Caption = new LocaleValue(field1RecivierNames.Name, this.Context.UserLocale.LCID);
            field1RecivierAppNames.Field = field1RecivierNames;
            field1RecivierAppNames.Visible = visible;
            field1RecivierAppNames.VisibleExt = visibleExt;
            field1RecivierAppNames.Tabindex = maxIndex + 1;
            field1RecivierAppNames.EntityKey = entity.Key;
            etyEntityAppearance.Layoutinfo.Add(field1RecivierAppNames);
            #endregion

            #region 流程处理状态字段
            ComboField FASCPROCINSTSTATE = null;
            // The template may lack the element; the combo field is still built, just without the
            // template's name and enum.
            if (metaForm != null)
            {
                FASCPROCINSTSTATE = metaForm.BusinessInfo.GetElement("FASCPROCINSTSTATE") as ComboField;
            }
            Field field1ASCProcInsStates = new ComboField("FASCPROCINSTSTATE");
            if (FASCPROCINSTSTATE != null)
            {
                field1ASCProcInsStates.Name = FASCPROCINSTSTATE.Name;
            }
            field1ASCProcInsStates.Entity = entity;
            field1ASCProcInsStates.EntityKey = entity.Key;
            field1ASCProcInsStates.PropertyName = field1ASCProcInsStates.Key;
            field1ASCProcInsStates.FieldName = field1ASCProcInsStates.Key;
            field1ASCProcInsStates.FieldType = 167;
            field1ASCProcInsStates.ConditionType = "5";
            field1ASCProcInsStates.DefaultCondition = "29";
            // Fallback enum with a fresh id, used only when the template supplies no enum.
            EnumObject items = new EnumObject()
            {
                Id = Guid.NewGuid().ToString()
            };
            if (FASCPROCINSTSTATE != null)
            {
                items = FASCPROCINSTSTATE.EnumObject;
            }
            ((ComboField)field1ASCProcInsStates).EnumObject = (DynamicObject)items;
            ((ComboField)field1ASCProcInsStates).EnumType = items.Id;
            field1ASCProcInsStates.ListTabIndex = maxIndex + 2;
            field1ASCProcInsStates.PropertyName = field1ASCProcInsStates.Key;
            entity.Fields.Add(field1ASCProcInsStates);

            ComboFieldAppearance field1ASCProcInstStatesApp = new ComboFieldAppearance(field1ASCProcInsStates.Key);
            field1ASCProcInstStatesApp.Width[this.Context.UserLocale.LCID] = "50";
            field1ASCProcInstStatesApp.Height[this.Context.UserLocale.LCID] = "25";
            field1ASCProcInstStatesApp.Caption = new LocaleValue(field1ASCProcInsStates.Name, this.Context.UserLocale.LCID);
            field1ASCProcInstStatesApp.Field = field1ASCProcInsStates;
            field1ASCProcInstStatesApp.Visible = visible;
            field1ASCProcInstStatesApp.VisibleExt = visibleExt;
            field1ASCProcInstStatesApp.Tabindex = maxIndex + 2;
            field1ASCProcInstStatesApp.EntityKey = entity.Key;
            etyEntityAppearance.Layoutinfo.Add(field1ASCProcInstStatesApp);
            #endregion

            #region 审批者字段
            // Starts at 3 because offsets 1 and 2 went to the receiver and state fields; the
            // counter carries on into the time-field loop, so time fields follow the approvers
            // without overlap.
            int Tabindex = 3;
            foreach (var item in dictTitleFields)
            {
                string key = item.Key;

                // Each approver key (FAPPROVER1 to FAPPROVER15) is used as field key, property
                // name and column name.
                BaseDataField field = new BaseDataField(key);
                field.Name = item.Value;
                field.LookUpType = 400;
                field.Entity = entity;
                field.EntityKey = entity.Key;
                field.FieldName = key;
                field.PropertyName = field.Key;
                field.LookUpObjectID = "d629d494-b3a3-489d-97a1-bb79d64171b1";
                // Points the field at the user table: FUserID as key, FUserAccount as number and
                // FName as the locale-aware name.
                LookUpObject lookUpObject = new LookUpObject()
                {
                    Id = "SEC_User",
                    FormId = "SEC_User",
                    NumberFieldName = "FUserAccount",
                    NameFieldName = "FName",
                    TableName = "T_SEC_USER",
                    PkFieldName = "FUserID",
                    NameFieldIsLocale = 1,
                    StrategyType = Enu_BaseDataStrategyType.LineRole
                };
                field.LookUpObject = lookUpObject;
                field.ListTabIndex = maxIndex + Tabindex;
                field.PropertyName = field.Key;
                // Binds the displayed name to the user form's FName property, whose name was read
                // from the loaded user metadata above.
                field.NameProperty = new BaseDataFieldRefProperty("FName", string.Empty, userNameProName);
                field.RefFormDynamicObjectType = dyObjType;
                entity.Fields.Add(field);

                BaseDataFieldAppearance app = new BaseDataFieldAppearance(key);
                app.Width[this.Context.UserLocale.LCID] = "50";
                app.Height[this.Context.UserLocale.LCID] = "25";
                app.Caption = new LocaleValue(field.Name, this.Context.UserLocale.LCID);
                app.Field = field;
                app.Visible = visible;
                app.VisibleExt = visibleExt;
                app.Tabindex = maxIndex + Tabindex;
                app.EntityKey = entity.Key;
                etyEntityAppearance.Layoutinfo.Add(app);
                // Incremented once per approver so each field and its appearance get a unique tab
                // index.
                Tabindex++;
            }
            #endregion

            #region 审批时间字段
            foreach (var item in dictTimeFields)
            {
                string key = item.Key;
                // Time fields reuse the running Tabindex, continuing after the last approver
                // field.
                DateTimeField field = new DateTimeField(key);
                field.Name = item.Value;
                field.Entity = entity;
                field.EntityKey = entity.Key;
                field.PropertyName = field.Key;
                field.FieldName = key;
                field.FieldType = 61;
                field.ListTabIndex = maxIndex + Tabindex;
                field.PropertyName = field.Key;
                entity.Fields.Add(field);

                DateTimeFieldAppearance app = new DateTimeFieldAppearance(key);
                app.Width[this.Context.UserLocale.LCID] = "50";
                app.Height[this.Context.UserLocale.LCID] = "25";
                app.Caption = new LocaleValue(field.Name, this.Context.UserLocale.LCID);
                app.Field = field;
                app.Visible = visible;
                app.VisibleExt = visibleExt;
                app.Tabindex = maxIndex + Tabindex;
                app.EntityKey = entity.Key;
                etyEntityAppearance.Layoutinfo.Add(app);
                Tabindex++;
            }
            #endregion

            // Attached through dedicated properties, so the form's regular entry collection and
            // field list stay as they were.
            form.MultiApprovalEntity = entity;
            form.MultiApprovalEntityAppearance = ((EntityAppearance)etyEntityAppearance);
        }

        /// <summary>
        /// Fills both ref dictionaries with keys numbered 1 to 15 (the loops stop at i &lt; 16) and
        /// returns the same title dictionary it assigned to dictTitleFields.
        /// </summary>
        private Dictionary<string, LocaleValue> GetMultiApprovalTitleTimeFields(string formId, FormMetadata formMeta, ref Dictionary<string, LocaleValue> dictTitleFields, ref Dictionary<string, LocaleValue> dictTimeFields)
        {
            // Defaults come from the template's element names; a key missing from the template
            // gets an empty LocaleValue, so every key always exists for the per-locale writes
            // below.
            dictTitleFields = new Dictionary<string, LocaleValue>();
            for (int i = 1; i < 16; i++)
            {
                dictTitleFields.Add($"FAPPROVER{i}", GetFormMetaFieldName(formMeta, $"FAPPROVER{i}"));
            }
            dictTimeFields = new Dictionary<string, LocaleValue>();
            for (int i = 1; i < 16; i++)
            {
                dictTimeFields.Add($"FAPPROVALTIME{i}", GetFormMetaFieldName(formMeta, $"FAPPROVALTIME{i}"));
            }

            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FFormId", KDDbType.String, formId));
            // Each row holds one locale's custom titles for the form; several rows give several
            // languages.
            string sql = "select * from T_WF_MultiApprovalDesc_L where FFormId = @FFormId";
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql, parameters))
            {
                while (reader.Read())
                {
                    // 语言集（创建按钮的时候是有按照语言集创建相同名称的）
                    int localId = Convert.ToInt32(reader["FLOCALEID"]);
                    for (int i = 1; i < 16; i++)
                    {
                        string titleColName = $"FTITLE{i}";
                        string titlekey = $"FAPPROVER{i}";
                        string titleValue = Convert.ToString(reader[titleColName]);
                        // Blank titles are skipped, so a locale with no custom text keeps the
                        // template default; for example a row with FTITLE3 set and FTITLE4 empty
                        // changes only FAPPROVER3 for that locale.
                        if (!string.IsNullOrWhiteSpace(titleValue))
                        {
                            dictTitleFields[titlekey][localId] = titleValue;
                        }
                    }

                    for (int i = 1; i < 16; i++)
                    {
                        string titleColName = $"FTIMETITLE{i}";
                        string titlekey = $"FAPPROVALTIME{i}";
                        string titleValue = Convert.ToString(reader[titleColName]);
                        if (!string.IsNullOrWhiteSpace(titleValue))
                        {
                            // Time titles follow the same rule: FTIMETITLEn feeds FAPPROVALTIMEn.
                            dictTimeFields[titlekey][localId] = titleValue;
                        }
                    }
                }
            }
            return dictTitleFields;
        }

        /// <summary>
        /// Returns the template element's name through ObjectUtils.CreateCopy instead of the
        /// element's own Name object, so later per-locale writes go to the returned object; when
        /// the key is missing it returns a new LocaleValue built from defValue.
        /// </summary>
        private LocaleValue GetFormMetaFieldName(FormMetadata formMeta, string key, string defValue = "")
        {
            var field = formMeta.BusinessInfo.GetElement(key);
            if (field != null)
            {
                return ObjectUtils.CreateCopy(field.Name) as LocaleValue;
            }
            return new LocaleValue(defValue);
        }
    }
}
