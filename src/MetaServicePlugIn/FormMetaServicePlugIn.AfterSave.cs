/*
 * Finishes saving form metadata and fills in runtime data after the metadata XML is read.
 * AfterSave runs a fixed chain of updates: link entries, function interfaces, object-type
 * reference rows, plug-in callbacks, permission items, object-type permissions and permission
 * sync, and lastly the object-type cache. AfterSaveTransaction alters the form's physical tables
 * and, when they changed, also those of the forms whose inherit path contains this form. Validate
 * uses CheckNoExists to cancel a save that points at state trackers not found in
 * T_META_OBJECTTYPE. BindDataAfterReadXml attaches cached table schemas, sub-entry parents, field
 * data scopes, permission objects and items, and the main org field.
 */
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// Calls AfterDelete on every function interface that has a plug-in instance, passing this
        /// plug-in's metadata and context. A null or empty dictionary does nothing.
        /// </summary>
        private void FuncInterfaceDoAfterDelete()
        {
            Dictionary<long, FuncInterface> dictionary = ReadFuncInterfaceElements();
            if (dictionary == null || dictionary.Count == 0)
            {
                return;
            }
            foreach (long key in dictionary.Keys)
            {
                FuncInterface funcInterface = dictionary[key];
                if (funcInterface.PlugInInstance != null)
                {
                    funcInterface.PlugInInstance.AfterDelete(new AfterDeleteMetadataArgs
                    {
                        Metadata = base.Metadata,
                        Context = base.Context
                    });
                }
            }
        }

        /// <summary>
        /// Returns true when the form has no bill trackers or all of their tracker ids exist. The
        /// finally block runs even after the early return inside try. When isValid is false it sets
        /// Cancel, creates CheckResultes if it is null, and appends one error row with the message.
        /// </summary>
        private bool Validate(BeforeSaveMetadataArgs eventArgs)
        {
            bool isValid = true;
            string confirmMessage = "";
            try
            {
                FormMetadata formMetadata = base.Metadata as FormMetadata;
                List<BillTrackerElement> billTrackers = formMetadata.BusinessInfo.GetForm().BillTrackers;
                if (billTrackers == null || billTrackers.Count() <= 0)
                {
                    return isValid;
                }
                // Ids are passed on as they are, so duplicates reach CheckNoExists and can show up
                // twice in the message.
                List<string> objectIds = (from o in billTrackers
                                          select o.StateTrackerID).ToList();
                List<string> missingIds = CheckNoExists(objectIds);
                if (missingIds != null && missingIds.Count > 0)
                {
                    // The form id goes between two resource strings, and {0} is then filled with
                    // the comma-joined missing ids. For example, missing [S1, S2] gives
                    // "...S1,S2...".
                    confirmMessage = ResManager.LoadKDString("单据", "002002030001987", SubSystemType.BOS, new object[0]) + formMetadata.Id + ResManager.LoadKDString("关联的状态迁移图{0}不存在！", "002002030001990", SubSystemType.BOS, new object[0]);
                    confirmMessage = string.Format(confirmMessage, string.Join(",", missingIds));
                    isValid = false;
                    return isValid;
                }
            }
            finally
            {
                if (!isValid)
                {
                    eventArgs.Cancel = !isValid;
                    PropertyCheckResultRow item = new PropertyCheckResultRow(PropertyCheckResultRow.CheckResultType.Error, confirmMessage);
                    eventArgs.CheckResultes = ((eventArgs.CheckResultes == null) ? new PropertyCheckResult() : eventArgs.CheckResultes);
                    eventArgs.CheckResultes.Add(item);
                }
            }
            return isValid;
        }

        private List<string> CheckNoExists(List<string> objectIds)
        {
            List<SqlParam> sqlParams = new List<SqlParam>();
            string paramNames = string.Join(",", objectIds.Select((string p, int index) =>
            {
                string paramName = "@FID" + index;
                sqlParams.Add(new SqlParam(paramName, KDDbType.String, p));
                return paramName;
            }).ToArray());
            string sqlCmd = string.Format("SELECT FID FROM {0} WHERE FID IN ({1})", "T_META_OBJECTTYPE", paramNames);
            List<string> noExistObjects = (from o in DBUtils.ExecuteDynamicObject(base.Context, sqlCmd, (IDataEntityType)null, (IDictionary<string, Type>)null, CommandType.Text, sqlParams.ToArray())
                                           select o["FID"].ToString()).ToList();
            // A null query result counts every id as missing. Otherwise each input id is kept only
            // if no returned FID equals it exactly.
            noExistObjects = ((noExistObjects != null) ? objectIds.Where((string o) => !noExistObjects.Contains(o)).ToList() : objectIds);
            return noExistObjects;
        }

        /// <summary>
        /// Does nothing when the metadata's _bUpdateIdToKey flag is set. The order is fixed:
        /// function interfaces are updated before their AfterSave callbacks run, the permission
        /// item is added to its permission object before object-type permissions and permission
        /// sync run, and the cache refresh comes after all table updates.
        /// </summary>
        public override void AfterSave(EventArgs eventArgs)
        {
            if (base.Metadata._bUpdateIdToKey)
            {
                return;
            }
            UpdateNeedBillType();
            UpdateBillCodeRule();
            UpdateLinkEntry(base.Metadata);
            UpdateFuncInterfaces((FormMetadata)base.Metadata);
            UpdateObjectTypeRefTable();
            FuncInterfaceDoAfterSave();
            AddPermissionItemToPermissionObject();
            UpdateObjectTypePermission();
            SyncPermissionItem();
            UpdateObjectTypeCache();
        }

        /// <summary>
        /// Only FormMetadata gets its link entry rebuilt. Any other metadata type is ignored.
        /// </summary>
        private void UpdateLinkEntry(AbstractBusinessMetadata metadata)
        {
            if (metadata is FormMetadata)
            {
                BusinessInfo businessInfo = ((FormMetadata)metadata).BusinessInfo;
                businessInfo.BuilderLinkEntry();
            }
        }

        private void UpdateObjectTypeCache()
        {
            FormDBUtils.UpdateObjectTypeCache(base.Context, base.Metadata);
        }

        /// <summary>
        /// Generates pre-insert data for this form (third argument 0) and applies each item with
        /// ExecuteUpdate(false). A null result means there is nothing to apply. The three
        /// permission methods below follow the same pattern.
        /// </summary>
        private void UpdateObjectTypeRefTable()
        {
            ObjectTypeRefTablePIDService objectTypeRefTablePIDService = new ObjectTypeRefTablePIDService();
            IEnumerable<IPreInsertData> preInsertData = objectTypeRefTablePIDService.Generate(base.Context, (FormMetadata)base.Metadata, 0);
            if (preInsertData == null)
            {
                return;
            }
            foreach (IPreInsertData item in preInsertData)
            {
                objectTypeRefTablePIDService.ExecuteUpdate(base.Context, item, false);
            }
        }

        private void UpdateObjectTypePermission()
        {
            ObjectTypePermissionPIDService objectTypePermissionPIDService = new ObjectTypePermissionPIDService();
            IEnumerable<IPreInsertData> preInsertData = objectTypePermissionPIDService.Generate(base.Context, (FormMetadata)base.Metadata, 0);
            if (preInsertData == null)
            {
                return;
            }
            // MetaData is given to the service only after Generate returns non-null and before any
            // item is executed.
            objectTypePermissionPIDService.MetaData = (FormMetadata)base.Metadata;
            foreach (IPreInsertData item in preInsertData)
            {
                objectTypePermissionPIDService.ExecuteUpdate(base.Context, item, false);
            }
        }

        private void AddPermissionItemToPermissionObject()
        {
            Form form = ((FormMetadata)base.Metadata).BusinessInfo.GetForm();
            // A form without a permission object id has nothing to attach permission items to, so
            // the step is skipped.
            if (string.IsNullOrEmpty(form.PermissionObjectId))
            {
                return;
            }
            PermissionObjectPIDService permissionObjectPIDService = new PermissionObjectPIDService();
            IEnumerable<IPreInsertData> preInsertData = permissionObjectPIDService.Generate(base.Context, (FormMetadata)base.Metadata, 0);
            if (preInsertData == null)
            {
                return;
            }
            foreach (IPreInsertData item in preInsertData)
            {
                permissionObjectPIDService.ExecuteUpdate(base.Context, item, false);
            }
        }

        private void SyncPermissionItem()
        {
            // Drops any entry for this metadata id from the shared static PermissionObjects
            // collection before Generate runs.
            SyncPermissionItemService.PermissionObjects.Remove(base.Metadata.Id);
            SyncPermissionItemService syncPermissionItemService = new SyncPermissionItemService();
            IEnumerable<IPreInsertData> preInsertData = syncPermissionItemService.Generate(base.Context, (FormMetadata)base.Metadata, 0);
            if (preInsertData == null)
            {
                return;
            }
            foreach (IPreInsertData item in preInsertData)
            {
                syncPermissionItemService.ExecuteUpdate(base.Context, item, false);
            }
        }

        /// <summary>
        /// Leaves runtime metadata untouched. An empty id, or a form that is itself the permission
        /// object form or the permission item form, gets its id cleared. Otherwise the first loaded
        /// permission object is stored in PermissionConfig. If none is found the id is cleared, so
        /// the form keeps no reference to a missing object.
        /// </summary>
        private void CreateFormPermissionObject(Form form)
        {
            if (base.Metadata.RunTime)
            {
                return;
            }
            if (StringUtils.IsEmpty(form.PermissionObjectId) || StringUtils.EqualsIgnoreCase(form.Id, FormIdConst.SEC_PermissionObject) || StringUtils.EqualsIgnoreCase(form.Id, FormIdConst.SEC_PermissionItem))
            {
                form.PermissionObjectId = "";
                return;
            }
            DynamicObject[] permissionObjects = LoadDynamicObjectData(FormIdConst.SEC_PermissionObject, new string[1]
            {
                form.PermissionObjectId
            });
            if (permissionObjects != null && permissionObjects.Length > 0)
            {
                form.PermissionConfig.PermissionObject = permissionObjects[0];
            }
            else
            {
                form.PermissionObjectId = "";
            }
        }

        /// <summary>
        /// Collects the non-empty PermissionItemId values of all operations and loads them in one
        /// call, then gives each operation its matching item. An id with no loaded match is
        /// cleared. If the load returns nothing, every id is left unchanged.
        /// </summary>
        private void CreateFormPermissionItem(Form form)
        {
            if (base.Metadata.RunTime || StringUtils.EqualsIgnoreCase(form.Id, FormIdConst.SEC_PermissionObject) || StringUtils.EqualsIgnoreCase(form.Id, FormIdConst.SEC_PermissionItem))
            {
                return;
            }
            List<FormOperation> formOperations = form.FormOperations;
            if (formOperations != null && formOperations.Count != 0)
            {
                string[] permissionItemIds = formOperations.Where((FormOperation p) => !string.IsNullOrEmpty(p.PermissionItemId)).Select((FormOperation p) => p.PermissionItemId).ToArray();
                if (permissionItemIds.Length > 0)
                {
                    DynamicObject[] permissionItems = LoadDynamicObjectData(FormIdConst.SEC_PermissionItem, permissionItemIds);
                    if (permissionItems != null && permissionItems.Length > 0)
                    {
                        foreach (FormOperation formOperation in form.FormOperations)
                        {
                            if (string.IsNullOrEmpty(formOperation.PermissionItemId))
                            {
                                continue;
                            }
                            // Matching uses object Equals between the loaded Id value and the
                            // operation's id string, so the match is exact rather than
                            // case-insensitive.
                            IEnumerable<DynamicObject> matchingItems = from p in permissionItems
                                                                 where p["Id"].Equals(formOperation.PermissionItemId)
                                                                 select p;
                            formOperation.PermissionItem = matchingItems.FirstOrDefault();
                            if (formOperation.PermissionItem == null)
                            {
                                formOperation.PermissionItemId = "";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped under the same _bUpdateIdToKey flag as AfterSave. The child-table pass runs only
        /// when updating this form's own table reports a change.
        /// </summary>
        public override void AfterSaveTransaction(EventArgs eventArgs)
        {
            if (base.Metadata._bUpdateIdToKey)
            {
                return;
            }
            FormMetadata formMetadata = (FormMetadata)base.Metadata;
            bool tableChanged = AlertTableUtil.UpdateFormMetadataTableWithResult(base.Context, formMetadata);
            if (tableChanged)
            {
                // Selects same-model forms whose FDevType is 0 or 1 and whose inherit path
                // contains the base id between commas. The base id is FirstNonExtendObjectID when
                // set, otherwise the form's own id. For example, id F1 gives the pattern "%,F1,%",
                // which matches the path ",B,F1,E,". The model type id is formatted into the SQL
                // directly.
                string cmdText = string.Format("select FID from {0} where fdevtype IN({1}) AND {2} and {3}", "T_META_OBJECTTYPE", 0.ToString() + "," + 1.ToString(), "FInheritPath like @FInheritPath", string.Format("FModelTypeID = {0}", ((AbstractBusinessMetadata)formMetadata).ModelTypeId.ToString()));
                List<SqlParam> sqlParams = new List<SqlParam>
                {
                    new SqlParam("@FInheritPath", KDDbType.String, string.Format("%,{0},%", ObjectUtils.IsNullOrEmptyOrWhiteSpace(((AbstractBusinessMetadata)formMetadata).FirstNonExtendObjectID) ? ((AbstractBusinessMetadata)formMetadata).Id : ((AbstractBusinessMetadata)formMetadata).FirstNonExtendObjectID))
                };
                // All child ids are read before the reader is disposed. Each child's metadata is
                // then loaded and its table updated one form at a time.
                List<string> childFormIds = new List<string>();
                using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, cmdText, sqlParams))
                {
                    while (dataReader.Read())
                    {
                        childFormIds.Add(DBReaderUtils.GetValue<string>(dataReader, "FID"));
                    }
                }
                foreach (string childFormId in childFormIds)
                {
                    FormMetadata childFormMetadata = GetFormMetadata(childFormId);
                    AlertTableUtil.UpdateFormMetadataTable(base.Context, childFormMetadata);
                }
            }
        }

        /// <summary>
        /// Null metadata is ignored. Run-time class info is set up first, before entries, fields
        /// and the Create steps are processed.
        /// </summary>
        private void BindDataAfterReadXml(FormMetadata formMetadata, DomainModel domainModel)
        {
            if (formMetadata == null)
            {
                return;
            }
            BusinessInfo businessInfo = formMetadata.BusinessInfo;
            Form form = formMetadata.BusinessInfo.GetForm();
            InitRunTimeClassInfo(formMetadata, domainModel);
            // InitEsSetting reads Entrys[0], so it is called only when at least one entry exists.
            if (businessInfo.Entrys.Count > 0)
            {
                InitEsSetting(businessInfo, form);
            }
            foreach (Entity entry in businessInfo.Entrys)
            {
                if (!StringUtils.IsEmpty(entry.TableName))
                {
                    // A cache miss, or a cached schema from another version, reads the column
                    // schema and defaults from the database. The new schema is then stored for
                    // later reads.
                    EntityTableSchema entityTableSchemaFromCache = GetEntityTableSchemaFromCache(formMetadata, entry.TableName);
                    if (entityTableSchemaFromCache == null)
                    {
                        DataTable tableSchema = AlertTableUtil.GetTableSchema(base.Context, entry.TableName);
                        DataTable columnDefault = AlertTableUtil.GetColumnDefault(base.Context, entry.TableName);
                        entry.EntityTableSchema = new EntityTableSchema(tableSchema, columnDefault);
                        SetEntityTableSchemaToCache(formMetadata, entry.TableName, entry.EntityTableSchema);
                    }
                    else
                    {
                        entry.EntityTableSchema = entityTableSchemaFromCache;
                    }
                }
                if (entry is SubEntryEntity)
                {
                    SubEntryEntity subEntity = (SubEntryEntity)entry;
                    // The parent is looked up by case-insensitive key only when it is not yet set
                    // and a key exists. If the match is missing or not an EntryEntity, the parent
                    // stays null.
                    if (subEntity.ParentEntity == null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(subEntity.ParentEntityKey))
                    {
                        subEntity.ParentEntity = (businessInfo.Entrys.FirstOrDefault((Entity a) => StringUtils.EqualsIgnoreCase(a.Key, subEntity.ParentEntityKey)) as EntryEntity);
                    }
                }
            }
            List<SourceBillTypeField> sourceBillTypeFields = new List<SourceBillTypeField>();
            List<ComboField> comboFields = new List<ComboField>();
            BillTypeField billTypeField = null;
            List<GroupField> groupFields = new List<GroupField>();
            // One pass sorts the fields by type. The else-if chain puts each field in at most one
            // list, and billTypeField keeps the last BillTypeField found. Every field still gets
            // its data scope set.
            foreach (Field field in businessInfo.GetFieldList())
            {
                SetFieldDataScope(field);
                if (field is SourceBillTypeField)
                {
                    sourceBillTypeFields.Add((SourceBillTypeField)field);
                }
                else if (field is ComboField)
                {
                    comboFields.Add((ComboField)field);
                }
                else if (field is BillTypeField)
                {
                    billTypeField = (BillTypeField)field;
                }
                else if (field is GroupField)
                {
                    groupFields.Add((GroupField)field);
                }
            }
            // These steps run in this order on the lists gathered above. Tab-order sorting, org
            // context, main org and menu operations follow, and the base-data sequence type is set
            // last.
            CreateSourceBillType(formMetadata, sourceBillTypeFields);
            CreateEnumObjects(formMetadata, comboFields);
            CreateLookUpObject(formMetadata);
            CreateFormGroup(businessInfo, form, groupFields);
            CreateItemClassTypeLookUpObject(formMetadata);
            CreateItemClassTypeLookUpObject(businessInfo);
            CreateBillType(((AbstractBusinessMetadata)formMetadata).MainVersion, businessInfo, billTypeField);
            CreateFormPermissionObject(form);
            CreateFormPermissionItem(form);
            CreateFuncInterfaces(((AbstractBusinessMetadata)formMetadata).MainVersion, form);
            CreateRefQtyFieldList(businessInfo);
            formMetadata.SortControlbyTabIndex();
            SingleOrgContext(formMetadata);
            SetMainOrg(formMetadata);
            UpdateMenuButtonOperation(formMetadata);
            UpdateBaseDataSeqType(formMetadata);
        }

        /// <summary>
        /// 更新基础资料编码规则的类型（单据编码规则或组织编码规则）
        /// </summary>
        private void UpdateBaseDataSeqType(FormMetadata formMetadata)
        {
            // Sets BaseDataSeqType to 1 when the first entity's table name appears as an FID in
            // T_BAS_SINGLETYPEBASE, and otherwise leaves it unchanged. ExecuteScalar falls back to
            // 0, and any exception is swallowed, so a failed query also leaves the value as it
            // was.
            try
            {
                string strSql = "SELECT 1 FROM T_BAS_SINGLETYPEBASE WHERE FID=@FID";
                if (DBUtils.ExecuteScalar<int>(base.Context, strSql, 0, new SqlParam("@FID", KDDbType.AnsiString, formMetadata.BusinessInfo.GetEntity(0).TableName)) > 0)
                {
                    formMetadata.BusinessInfo.GetForm().BaseDataSeqType = 1;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 初始化单据或列表上的es配置
        /// </summary>
        private void InitEsSetting(BusinessInfo businessInfo, Form form)
        {
            // Only bill forms and base data forms carry this setting.
            if (form.ElementType != ElementTypes.ELEMENT_TYPE_BILLFORM && form.ElementType != ElementTypes.ELEMENT_TYPE_BASEFORM)
            {
                return;
            }
            try
            {
                // The first entry must be a HeadEntity, or nothing is set.
                HeadEntity headEntity = businessInfo.Entrys[0] as HeadEntity;
                if ((object)headEntity == null)
                {
                    return;
                }
                // The cache is keyed by database id, "EsFormConfig" and form id. A hit copies the
                // cached string to the head entity, and a miss queries the config table.
                // Exceptions from either path are swallowed.
                object cache = CacheUtil.GetCache(base.Context.DBId, "EsFormConfig", form.Id);
                if (cache == null)
                {
                    InitEntityEsLogTable(form, headEntity);
                }
                else
                {
                    headEntity.EsLogTable = cache.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 初始化单据头的es日志表
        /// </summary>
        private void InitEntityEsLogTable(Form form, HeadEntity headEntity)
        {
            // Each enabled row overwrites EsLogTable and the cache, so the last row read wins.
            // When no row is found, neither is set, and the next call queries again.
            string cmdText = "select FLogTableName from T_BOS_ESEntityCfg where FObjectTypeId=@FObjectTypeId and FISENABLE='1'";
            SqlParam item = new SqlParam("@FObjectTypeId", KDDbType.AnsiString, form.Id);
            List<SqlParam> list = new List<SqlParam>();
            list.Add(item);
            using (IDataReader dataReader = DBUtils.ExecuteReader(base.Context, cmdText, list))
            {
                while (dataReader.Read())
                {
                    headEntity.EsLogTable = DBReaderUtils.GetString(dataReader, "FLogTableName").Trim();
                    CacheUtil.SetCache(base.Context.DBId, "EsFormConfig", form.Id, headEntity.EsLogTable);
                }
            }
        }

        /// <summary>
        /// Only TextField is affected. TryParse sets its out value to 0 on failure, so an empty or
        /// non-numeric bound becomes 0. For example, "200" gives 200 and "abc" gives 0.
        /// </summary>
        private void SetFieldDataScope(Field field)
        {
            if (!(field is TextField))
            {
                return;
            }
            int maxDataScope = default(int);
            int.TryParse(field.GetMaxDataScope(), out maxDataScope);
            int minDataScope = default(int);
            int.TryParse(field.GetMinDataScope(), out minDataScope);
            field.MaxDataScope = maxDataScope;
            field.MinDataScope = minDataScope;
        }

        /// <summary>
        /// Reads the key "EntityTableSchema." plus the table name. A missing cache manager or a
        /// failed read counts as a miss. A cached schema is returned only if its Version equals the
        /// form's MainVersion. For example, cached version A with MainVersion B returns null, which
        /// forces a re-read.
        /// </summary>
        private EntityTableSchema GetEntityTableSchemaFromCache(FormMetadata formMetadata, string tableName)
        {
            IKCacheManager metadataCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(base.Context);
            if (metadataCacheManager == null)
            {
                return null;
            }
            EntityTableSchema entityTableSchema = null;
            try
            {
                entityTableSchema = (metadataCacheManager.Get(string.Concat("EntityTableSchema.", tableName)) as EntityTableSchema);
            }
            catch
            {
                entityTableSchema = null;
            }
            return (entityTableSchema != null && string.Equals(((AbstractBusinessMetadata)formMetadata).MainVersion, entityTableSchema.Version)) ? entityTableSchema : null;
        }

        /// <summary>
        /// Stamps the schema with the form's MainVersion so the lookup above can reject it after a
        /// version change, then stores it for three hours. Without a cache manager nothing is
        /// stored.
        /// </summary>
        private void SetEntityTableSchemaToCache(FormMetadata formMetadata, string tableName, EntityTableSchema schema)
        {
            IKCacheManager metadataCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(base.Context);
            if (metadataCacheManager == null)
            {
                return;
            }
            schema.Version = ((AbstractBusinessMetadata)formMetadata).MainVersion;
            metadataCacheManager.Put(string.Concat("EntityTableSchema.", tableName), schema, new TimeSpan(3, 0, 0), null);
        }

        /// <summary>
        /// Picks the first OrgField, in field-list order, whose IsMainOrgField is true. If there is
        /// none, MainOrgField keeps its previous value.
        /// </summary>
        private void SetMainOrg(FormMetadata formMetadata)
        {
            BusinessInfo businessInfo = formMetadata.BusinessInfo;
            List<OrgField> list = (from orgField in businessInfo.GetFieldList()
                                   where orgField is OrgField
                                   select orgField as OrgField).ToList();
            foreach (OrgField item in list)
            {
                if (item.IsMainOrgField())
                {
                    businessInfo.MainOrgField = item;
                    break;
                }
            }
        }

    }
}
