/*
 * Copies and remaps field values between business documents held as DynamicObject trees, so that
 * base data references point at the copy of that base data owned by the target organization.
 * Lookup fields are walked first to collect referenced master IDs per lookup table (GetObjValues,
 * then SetTableIdsDic). One UNION ALL query then fetches every allocated copy with its
 * organization (GetAllocateData), and GetTargetId picks the row whose organization matches the use
 * organization found on the row being written. Target entry rows are paired with source rows
 * through a column in the entry table that stores the source entry key (GetAllocationInfo, with
 * the column added on demand by RepairEntryTable). Per-instance dictionaries cache IDs, query
 * results and entry pairings across calls, while the table-repair cache is static; entry adds,
 * deletes and clears are only recorded during copying and are applied later by
 * DealEntityAlloctionInfo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    ///  设置值的工具类
    /// </summary>
    public class ValueSetter
    {
        /// <summary>
        /// Use organization of the row currently being remapped. GetUseOrgId overwrites it before
        /// each lookup and GetTargetId compares it with the FDestOrgId column; 0 means no
        /// organization was found.
        /// </summary>
        private long _CurUseOrgId;
        /// <summary>
        /// Messages for values that had no copy in the target organization, one list per header
        /// object passed to GetTargetId.
        /// </summary>
        private Dictionary<DynamicObject, List<string>> unAllocatedInfo = new Dictionary<DynamicObject, List<string>>();

        /// <summary>
        /// Blank object of the bill's type, created on first use in SetValueAccConfig and read in
        /// SetEmptyValue only for default header values.
        /// </summary>
        private DynamicObject emtryDynamicObject;
        /// <summary>
        /// Referenced master IDs waiting to be queried, keyed by lookup table name. Entries are
        /// only ever added, so each later query covers every ID this instance has gathered so far.
        /// </summary>
        private Dictionary<string, HashSet<Object>> fieldIdsDic = new Dictionary<string, HashSet<Object>>();
        /// <summary>
        /// First LookUpObject seen for each table name. GetAllocateData reads the key, master ID
        /// and organization column names and the key type from it.
        /// </summary>
        private Dictionary<string, LookUpObject> tableObjDic = new Dictionary<string, LookUpObject>();
        /// <summary>
        /// Optional map from an object's Id string to a replacement long value. When it is not
        /// empty, SetValue writes the mapped value instead of the value passed in, or writes
        /// nothing if the Id is not mapped.
        /// </summary>
        private Dictionary<string, long> _entryIds = new Dictionary<string, long>();
        /// <summary>
        /// Collects the entry clear, delete and add records produced by RecordEntryDelMessage until
        /// DealEntityAlloctionInfo runs them.
        /// </summary>
        private EntityAllocationInfoCollection entityAllocateionInfos = new EntityAllocationInfoCollection();
        /// <summary>
        /// Cache of GetAllocationInfo results keyed "entityTable|parentId". Each value maps a
        /// target entry key to the key of the source entry it came from.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dctSourceIdAndTargetId = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Cache of RecordEntryDelMessage results keyed "targetId_entityKey". It also keeps the
        /// allocation records for one target and entity from being registered twice.
        /// </summary>
        private Dictionary<string, Dictionary<string, DynamicObject>> DestIdSourceObjMap = new Dictionary<string, Dictionary<string, DynamicObject>>();
        /// <summary>
        /// 用来记录已查询过分配信息的数据
        /// </summary>
        private HashSet<string> allocateHash = new HashSet<string>();

        /// <summary>
        /// 初始化的时候设置setter
        /// </summary>
        public ValueSetter()
        {
            // Gives the info collection a back reference to this setter before any record is added
            // to it.
            this.entityAllocateionInfos.CurSetter = this;
        }
        /// <summary>
        /// 上下文
        /// </summary>
        public Context CTX { get; set; }

        /// <summary>
        /// 分配基础资料表名称
        /// </summary>
        public string AllocateTableName { get; set; }

        /// <summary>
        /// 无法分配单据的基础资料
        /// </summary>
        /// <returns></returns>
        public Dictionary<DynamicObject, List<string>> UnAllocatedInfo
        {
            get { return unAllocatedInfo; }
        }

        /// <summary>
        /// Makes sure the entry table billAllocationName has a column named after the form's master
        /// key field, which GetAllocationInfo reads as the source entry key. The column type
        /// follows the form key type: varchar(36) for strings, int for Int32 and bigint otherwise.
        /// Each is NOT NULL with a blank or zero default so existing rows stay valid. A blank table
        /// name does nothing.
        /// </summary>
        public void RepairEntryTable(string billAllocationName, BusinessInfo businessInfo = null, Context ctx = null)
        {
            if (string.IsNullOrWhiteSpace(billAllocationName))
            {
                return;
            }
            // Falls back to the setter's own BusinessInfomation and CTX when the optional
            // arguments are null.
            businessInfo = businessInfo == null ? BusinessInfomation : businessInfo;
            Form form = businessInfo.GetForm();
            // pk is the form's master key name, which also becomes the name of the column checked
            // or added below.
            string pk = form.MasterPKFieldName;//单据分配的话，用到的FID字段。
            Context curContext = ctx == null ? CTX : ctx;
            // The key joins database Id, table and column with dots, so the same table in two
            // databases is tracked separately.
            string key = string.Format("{0}.{1}.{2}", curContext.DBId, billAllocationName, pk);
            if (lstBillAllocationName == null)
            {
                lstBillAllocationName = new ConcurrentDictionary<string, string>();
            }
            // A cached key means the column is already known to exist, so the database is not
            // touched.
            if (lstBillAllocationName.ContainsKey(key))
            { return; }
            var service = ServiceHelper.GetService<IDBService>();
            // The column is already present; remembering that means the database is not asked
            // again for this key.
            if (service.IsExistTableField(curContext, billAllocationName, pk))
            {
                lstBillAllocationName.TryAdd(key, key);
                return;
            };
            EnumPkFieldType type = form.PkFieldType;
            string typeStr = "";
            if (type == EnumPkFieldType.String)
            {
                typeStr = " varchar(36) DEFAULT(' ') NOT NULL ";
            }
            else
            {
                typeStr = type == EnumPkFieldType.Int32 ? " int DEFAULT(0) NOT NULL " : " bigint DEFAULT(0) NOT NULL ";
            }
            // The IF NOT EXISTS test on KSQL_USERCOLUMNS repeats the check inside the statement,
            // so a column added by another caller since the check above is not added a second
            // time.
            string sql = $@"
                IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{billAllocationName}' AND KSQL_COL_NAME = '{pk}') 
                        ALTER TABLE {billAllocationName} ADD ({pk} {typeStr});";
            service.Execute(curContext, sql);
            // The key is cached only after Execute returns, so if the ALTER throws, the next call
            // tries again.
            lstBillAllocationName.TryAdd(key, key);
        }


        /// <summary>
        /// 根据表名获取值 
        /// </summary>
        /// <param name="obj">实体对象</param>
        /// <param name="value">目标值</param>
        /// <param name="field">字段</param>
        public void SetValue(DynamicObject obj, object value, Field field)
        {
            // Fields without a dynamic property have nothing to write and are left as they are.
            if (field.DynamicProperty == null) return;
            // When EntryIds is not empty, the caller's value is ignored and the object's Id
            // selects the value. For example, with the map {"12": 900}, an object with Id 12 gets
            // 900, while an unmapped Id leaves the field unchanged. Objects with a null Id keep
            // the value that was passed in.
            if (_entryIds.Count > 0 && obj["Id"] != null)
            {
                long bsed = 0;
                string bCustomerId = obj["Id"].ToString();
                if (!_entryIds.TryGetValue(bCustomerId, out bsed)) return;
                value = bsed;
            }
            try
            {
                // Multi-select fields hold a collection. It is emptied, then filled with clones of
                // the rows held under the same property in value, so the target never shares row
                // objects with the source. A value that is not a DynamicObject leaves the
                // collection empty.
                if (field is MulBaseDataField || field is MulAssistantField)
                {
                    var values = field.DynamicProperty.GetValue<DynamicObjectCollection>(obj);
                    values.Clear();
                    if (value is DynamicObject)
                    {
                        var sValues = field.DynamicProperty.GetValue<DynamicObjectCollection>(value as DynamicObject);
                        foreach (DynamicObject v in sValues)
                        {
                            values.Add(OrmUtils.Clone(v, false, true) as DynamicObject);
                        }
                    }
                }
                else if (field is BaseDataField)
                {
                    // Base data fields store the referenced ID in RefIDDynamicProperty. Only a
                    // null value also drops the loaded reference object; otherwise the object
                    // property is left as it is.
                    var r = (BaseDataField)field;
                    if (r.RefIDDynamicProperty != null)
                        r.RefIDDynamicProperty.SetValue(obj, value);
                    if (value == null)
                    { field.DynamicProperty.SetValue(obj, null); }
                }
                else if (field is IRelatedFlexGroupField || field is ILookUpField)
                {
                    // Lookup and flex group fields are written through their "<PropertyName>_Id"
                    // property rather than through the object property.
                    obj[string.Format("{0}_Id", field.PropertyName)] = value;
                }
                else
                {
                    field.DynamicProperty.SetValue(obj, value);
                }
            }
            catch
            {
                // Any failure while writing, such as a value of the wrong type, leaves the field
                // null instead of passing the exception on.
                field.DynamicProperty.SetValue(obj, null);
            }
        }

        /// <summary>
        /// 获取实体对象的值
        /// </summary>
        /// <param name="lookUpFields"></param>
        /// <param name="obj"></param>
        private void GetObjValues(List<ILookUpField> lookUpFields, DynamicObject obj)
        {
            // Walks every row that can hold each lookup field and hands each value to the per-row
            // overload, which files the referenced master IDs under their lookup table. Sub-entry
            // fields are reached through the rows of their top-level parent entry, entry and
            // sub-head fields through their row collection, and header fields on obj itself.
            foreach (ILookUpField item in lookUpFields)
            {
                Field field = (Field)item;
                if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
                {
                    var parentEntity = GetParentEntityTop((SubEntryEntity)field.Entity);
                    // If the top-level parent has no property, or no collection under it, the
                    // whole method returns at this point.
                    if (parentEntity.DynamicProperty == null)
                    {
                        return;
                    }
                    if (!(obj[parentEntity.DynamicProperty] is DynamicObjectCollection))
                    {
                        return;
                    }
                    var parentObjEntrys = (DynamicObjectCollection)obj[parentEntity.DynamicProperty];
                    foreach (var parentObj in parentObjEntrys)
                    {
                        var SubEntryObjEntrys = (DynamicObjectCollection)parentObj[field.Entity.DynamicProperty];
                        foreach (var SubEntryObj in SubEntryObjEntrys)
                        {
                            GetObjValues(SubEntryObj, field);
                        }
                    }
                }
                else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
                {
                    // Entry and sub-head rows are read straight from obj's collection for the
                    // field's entity.
                    var entryObjs = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                    foreach (DynamicObject entryObj in entryObjs)
                    {
                        GetObjValues(entryObj, field);
                    }
                }
                else
                {
                    GetObjValues(obj, field);
                }
            }
        }

        /// <summary>
        /// 收集单个字段引用的基础资料主ID
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="field"></param>
        private void GetObjValues(DynamicObject obj, Field field)
        {
            // Reads the current value of field from one row and records the master ID it refers
            // to. Values that are neither a single object nor a collection record nothing.
            object value = obj[field.PropertyName];
            LookUpObject lookUpObject = ((ILookUpField)field).LookUpObject;
            // For item class fields the lookup target depends on the row: the control field stores
            // a form ID, and the LookUpObject with that FormId replaces the field's default one.
            // With no control field or lookup list nothing is recorded; a form ID that matches
            // nothing keeps the default.
            if (field is ItemClassField)
            {
                var controlField = field.ControlField as ItemClassTypeField;
                if (field.ControlField == null)
                {
                    return;
                }
                var curLookUpObjects = controlField.LookUpObjectList;
                if (curLookUpObjects == null)
                {
                    return;
                }
                string formId = obj[controlField.PropertyName] == null ? string.Empty : obj[controlField.PropertyName].ToString();
                foreach (LookUpObject lookup in curLookUpObjects)
                {
                    if (lookup.FormId == formId)
                    {
                        lookUpObject = lookup;
                        break;
                    }
                }
            }
            if (value is DynamicObject)
            {
                // A single reference contributes the value of its msterId property.
                SetTableIdsDic(lookUpObject, ((DynamicObject)value)["msterId"]);
            }
            if (value is DynamicObjectCollection)
            {
                // Multi-select values contribute the referenced ID of each row, read through
                // RefIDDynamicProperty; other collection fields add nothing.
                foreach (DynamicObject v in (DynamicObjectCollection)value)
                {
                    var mulbaseDataField = field as MulBaseDataField;
                    if (mulbaseDataField != null)
                    {
                        SetTableIdsDic(lookUpObject, mulbaseDataField.RefIDDynamicProperty.GetValue(v));
                    }
                }
            }
        }

        /// <summary>
        /// 按表记录需要查询分配信息的ID
        /// </summary>
        /// <param name="lookupObject"></param>
        /// <param name="id"></param>
        private void SetTableIdsDic(LookUpObject lookupObject, object id)
        {
            // Only lookup objects whose strategy type passes CheckOrgSeprStrategyType are
            // collected, so IDs of other types never reach the query.
            if (!BaseDataField.CheckOrgSeprStrategyType(lookupObject.StrategyType))
            {
                return;
            }
            // The key "table_id" is put into allocateHash once a query has returned rows for it,
            // so an ID that has already been answered is not added again.
            string key = string.Concat(lookupObject.TableName, "_", id);
            if (allocateHash.Contains(key))
            {
                return;
            }
            HashSet<object> ids;
            // Each table gets one hash set, so the same ID found on many rows or documents becomes
            // a single entry in the query parameter.
            if (!fieldIdsDic.TryGetValue(lookupObject.TableName, out ids))
            {
                ids = new HashSet<object>();
                fieldIdsDic.Add(lookupObject.TableName, ids);
            }
            ids.Add(id);
            LookUpObject existObj;
            // Only the first LookUpObject per table is kept; later ones for the same table are
            // ignored.
            if (!tableObjDic.TryGetValue(lookupObject.TableName, out existObj))
            {
                tableObjDic.Add(lookupObject.TableName, lookupObject);
            }
        }

        /// <summary>
        /// 查询分配信息
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>分配信息</returns>
        private DataTable GetAllocateData(Context ctx)
        {
            // Builds one SELECT per collected table and joins them with UNION ALL, so all
            // allocation rows come back in a single round trip. Each SELECT returns the table
            // name, the master ID (FSourceId), the row key of each copy (FDestId) and its
            // organization (FDestOrgId), for every row whose master ID is in that table's ID list.
            // GetTargetId reads these by column positions 0 to 3.
            List<string> sqls = new List<string>();
            List<SqlParam> sqlParams = new List<SqlParam>();
            foreach (string tableName in fieldIdsDic.Keys)
            {
                LookUpObject lookUpObject;
                if (!tableObjDic.TryGetValue(tableName, out lookUpObject))
                {
                    continue;
                }
                string splitSql;
                // The ID list is passed as one table-valued parameter named after the table and
                // split by fn_StrSplit. String keys use the varchar table type with mode 2,
                // numeric keys the int table type with mode 1.
                if (lookUpObject.PkFieldType == EnumPkFieldType.String)
                {
                    splitSql = string.Format("fn_StrSplit(@{0}IDS,',',2)", tableName);
                    sqlParams.Add(new SqlParam(string.Format("@{0}IDS", tableName), KDDbType.udt_varchartable, fieldIdsDic[tableName].ToArray()));
                }
                else
                {
                    splitSql = string.Format("fn_StrSplit(@{0}IDS,',',1)", tableName);
                    sqlParams.Add(new SqlParam(string.Format("@{0}IDS", tableName), KDDbType.udt_inttable, fieldIdsDic[tableName].ToArray()));
                }
                sqls.Add(string.Format("SELECT '{0}' as FTableName, {2} as FSourceId,{3} as FDestId,{4} as FDestOrgId FROM {0} T0 WHERE EXISTS (SELECT 1 FROM TABLE({1}) B WHERE B.FID=T0.{2})",
                    tableName, splitSql, lookUpObject.MasterIdFieldName, lookUpObject.PkFieldName, lookUpObject.OrgFieldName));
            }
            // If nothing was collected for a known table, an empty table is returned without a
            // database call.
            if (sqls.Count == 0)
            {
                return new DataTable();
            }
            // Rows are read from the first result set; if no copies match, the table is empty.
            DataTable dataTable = DBUtils.ExecuteDataSet(ctx, string.Join(" Union All ", sqls), sqlParams).Tables[0];
            // Marks each returned master ID as answered, so SetTableIdsDic skips it in later
            // collections.
            foreach (DataRow row in dataTable.Rows)
            {
                allocateHash.Add(string.Concat(row["FTableName"], "_", row["FSourceId"]));
            }
            return dataTable;
        }

        /// <summary>
        /// 获取字段对应的表名，返回false表示不需要分配
        /// </summary>
        private bool GetFormTable(DynamicObject obj, ILookUpField lookUpField, out string table)
        {
            // Starts from the field's own lookup table. Only item class fields with a control
            // field can switch to the table of the form selected on this row.
            table = lookUpField.LookUpObject.TableName;
            var itemClassField = lookUpField as ItemClassField;
            if (itemClassField == null || itemClassField.DynamicProperty == null)
            {
                return true;
            }
            var controlField = itemClassField.ControlField as ItemClassTypeField;
            if (controlField == null)
            {
                return true;
            }
            // The row's form ID picks the lookup. A form whose strategy is not
            // organization-separated returns false, which makes GetTargetId keep the current ID.
            // If no form matches, the default table is kept and the method returns true.
            string formId = controlField.DynamicProperty.GetValue(obj) as string;
            foreach (LookUpObject lookup in controlField.LookUpObjectList)
            {
                if (formId == lookup.FormId)
                {
                    if (!BaseDataField.CheckOrgSeprStrategyType(lookup.StrategyType))
                    {
                        return false;
                    }
                    table = lookup.TableName;
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取当前使用组织
        /// </summary>
        private void GetUseOrgId(DynamicObject obj, Field field, BusinessInfo info)
        {
            // Finds the organization field that governs field: the field's OrgFieldKey, or else
            // the form's UseOrgFieldKey. Fields that are not base data fields, a missing
            // organization field, or one without a property all give 0.
            var baseDataField = field as BaseDataField;
            if (baseDataField == null)
            {
                _CurUseOrgId = 0;
                return;
            }
            var orgField = info.GetField(baseDataField.OrgFieldKey) as OrgField;
            if (orgField == null && !string.IsNullOrWhiteSpace(info.GetForm().UseOrgFieldKey))
            {
                orgField = info.GetField(info.GetForm().UseOrgFieldKey) as OrgField;
            }
            if (orgField == null || orgField.DynamicProperty == null)
            {
                _CurUseOrgId = 0;
                return;
            }
            // The organization field may sit higher than the row, so the row's parents are
            // searched for the object of the organization field's entity type. If none is found,
            // the result is 0.
            DynamicObject destEntry = GetDestEntry(obj, orgField);
            if (destEntry == null)
            {
                _CurUseOrgId = 0;
                return;
            }
            // Reads the organization's ID rather than the object, so it can be compared directly
            // with FDestOrgId.
            _CurUseOrgId = Convert.ToInt64(orgField.RefIDDynamicProperty.GetValue(destEntry));
        }

        /// <summary>
        /// 向上查找组织字段所在的实体数据
        /// </summary>
        private DynamicObject GetDestEntry(DynamicObject obj, Field curOrgField)
        {
            // Compares types by name, climbing one Parent level per call until the entity type of
            // curOrgField matches or the root has been passed.
            if (obj.DynamicObjectType.Name == curOrgField.Entity.DynamicObjectType.Name)
            {
                return obj;
            }
            if (obj.Parent == null)
            {
                return null;
            }
            return GetDestEntry(obj.Parent as DynamicObject, curOrgField);
        }

        /// <summary>
        /// 获取目标组织下对应的基础资料ID
        /// </summary>
        private object GetTargetId(DataTable allocateCollection, DynamicObject obj, DynamicObject headerObj, DynamicObject entryObj, Field field, BusinessInfo info, string objId = "")
        {
            // Translates the ID that obj holds for field into the key of the copy owned by
            // entryObj's use organization. objId defaults to the value of "<PropertyName>_Id" on
            // obj. Rows are scanned in order. A row whose FSourceId equals objId returns its
            // FDestId only when FDestOrgId matches. A row whose FDestId equals objId means objId
            // is itself a copy, so the lookup restarts with that row's master ID.
            var lookUpField = field as ILookUpField;
            if (field == null)
            {
                return null;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(objId))
            {
                objId = obj[string.Format("{0}_Id", field.PropertyName)].ToString();
            }
            string tableName;
            if (!GetFormTable(obj, lookUpField, out tableName))
            {
                return objId;
            }
            // Sets _CurUseOrgId for this lookup. A recursive call sets it again from the same
            // entryObj, so the value does not change.
            GetUseOrgId(entryObj, field, info);
            foreach (DataRow row in allocateCollection.Rows)
            {
                // Table names are compared ignoring case; IDs are compared exactly as strings.
                if (string.Compare(row[0].ToString(), tableName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }
                // Example: with rows (T, 100, 205, 2) and (T, 100, 310, 3), objId 100 and use
                // organization 3, the first row is skipped and 310 is returned.
                if (string.Compare(row[1].ToString(), objId, StringComparison.Ordinal) == 0)
                {
                    if (Convert.ToInt64(row[3]) != _CurUseOrgId)
                    {
                        continue;
                    }
                    return row[2];
                }
                // Example: objId 205 matches the FDestId of (T, 100, 205, 2), so the call repeats
                // with 100. It then finds the row for the current organization, giving 205 for
                // organization 2 or 310 for organization 3.
                if (string.Compare(row[2].ToString(), objId, StringComparison.Ordinal) == 0)
                {
                    return GetTargetId(allocateCollection, obj, headerObj, entryObj, field, info, row[1].ToString());
                }
            }
            // No copy was found, so the field ends up empty. For base data fields that have a
            // number or name property and a loaded reference object, a readable message is first
            // added to UnAllocatedInfo under headerObj. In every other case null is returned
            // without a message.
            var baseDataField = field as BaseDataField;
            if (baseDataField == null || baseDataField.NumberProperty == null && baseDataField.NameProperty == null)
            {
                return null;
            }
            var baseDataObj = obj[field.PropertyName] as DynamicObject;
            if (baseDataObj == null)
            {
                return null;
            }
            List<string> messages;
            if (!UnAllocatedInfo.TryGetValue(headerObj, out messages))
            {
                messages = new List<string>();
                UnAllocatedInfo.Add(headerObj, messages);
            }
            // The resource text says the field's value has no counterpart in the target
            // organization and is left blank for now; GetNumberAndName supplies the quoted value.
            messages.Add(ResManager.LoadKDString("字段“{0}”的值{1}在目标组织下没有对应的值，暂时填空", "002002030025403", SubSystemType.BOS,
                baseDataField.Name, GetNumberAndName(baseDataField, baseDataObj)));
            return null;
        }

        /// <summary>
        /// 根据主键查找数据
        /// </summary>
        public DynamicObject FindTargetDObj(string Key, DynamicObjectCollection targetEntityObjs)
        {
            // Compares each item's Id as a string and keeps the last match, so duplicate Ids
            // resolve to the later row. No match gives null.
            DynamicObject targetObj = null;
            foreach (DynamicObject item in targetEntityObjs)
            {
                if (item["Id"].ToString() == Key)
                {
                    targetObj = item;
                }
            }
            return targetObj;
        }

        /// <summary>
        /// 获取基础资料的编码和名称
        /// </summary>
        private string GetNumberAndName(BaseDataField curBaseDataField, DynamicObject dObj)
        {
            // Formats the reference as “number[name]” when both properties exist, otherwise as
            // whichever one is present, or as an empty string.
            if (curBaseDataField.NameProperty != null && curBaseDataField.NumberProperty != null)
            {
                return string.Format("“{0}[{1}]”", dObj[curBaseDataField.NumberProperty.PropertyName], dObj[curBaseDataField.NameProperty.PropertyName]);
            }
            if (curBaseDataField.NameProperty != null)
            {
                return string.Format("“{0}”", dObj[curBaseDataField.NameProperty.PropertyName]);
            }
            if (curBaseDataField.NumberProperty != null)
            {
                return string.Format("“{0}”", dObj[curBaseDataField.NumberProperty.PropertyName]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Live map read by SetValue; callers fill it to force a value per row.
        /// </summary>
        public Dictionary<string, long> EntryIds
        {
            get
            {
                return this._entryIds;
            }
        }

        /// <summary>
        /// Applies one organization reference setting to a bill. ControlTypeId 3 blanks the field,
        /// and 2 writes DefaultValue, or blanks the field when the default is empty. Any other
        /// value remaps the current reference to the target organization. Only that last case fills
        /// the field lists passed to the three Deal methods; for 3 and 2 the lists stay empty.
        /// </summary>
        public void SetValueAccConfig(BillInfo billInfo,
            OrgRefFieldConfig config)
        {
            // The blank object is built once from the first bill's type and reused for later calls
            // on this instance.
            if (emtryDynamicObject == null)
            {
                emtryDynamicObject = new DynamicObject(billInfo.DObj.DynamicObjectType);
            }
            var lookUpFields = new List<ILookUpField>();
            var itemClassFieldFields = new List<ItemClassField>();
            var relatedFlexGroupFields = new List<IRelatedFlexGroupField>();
            Field field = billInfo.BusinessInfo.GetField(config.FieldKey);
            switch (config.ControlTypeId)
            {
                case 3://不分配

                    this.SetEmptyValue(billInfo.DObj, emtryDynamicObject, field);
                    break;
                case 2://固定值
                    if (StringUtils.IsEmpty(config.DefaultValue))
                    {
                        this.SetEmptyValue(billInfo.DObj, emtryDynamicObject, field);
                    }
                    else
                    {
                        this.SetObjValue(billInfo.DObj, config.DefaultValue, field);
                    }
                    break;
                default:
                    // Item class fields qualify only if they have an organization field key; their
                    // lookup table is chosen per row later.
                    if (field is ItemClassField)
                    {
                        ItemClassField itemClassField = (ItemClassField)field;
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(itemClassField.OrgFieldKey))
                        {
                            itemClassFieldFields.Add(itemClassField);
                        }
                    }
                    else if (field is ILookUpField)
                    {
                        ILookUpField tmpField = (ILookUpField)field;
                        // Plain lookup fields qualify only when their lookup object is
                        // organization-separated and names both the organization and master ID
                        // columns, which GetAllocateData needs.
                        if (((ILookUpField)field).LookUpObject != null && BaseDataField.CheckOrgSeprStrategyType(((ILookUpField)field).LookUpObject.StrategyType) &&
                            !ObjectUtils.IsNullOrEmptyOrWhiteSpace(tmpField.LookUpObject.OrgFieldName)
                                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(tmpField.LookUpObject.MasterIdFieldName))
                        {
                            lookUpFields.Add(tmpField);
                        }

                    }
                    // Flex group fields are checked separately, so a field can be added to this
                    // list as well as to the lookup list.
                    if (field is IRelatedFlexGroupField)
                    {
                        relatedFlexGroupFields.Add((IRelatedFlexGroupField)field);
                    }
                    break;
            }

            //处理原始单据里的值
            DealILookUpField(lookUpFields, billInfo.DObj, billInfo.CTX, billInfo.BusinessInfo);
            // Runs after the lookup pass, so any related base data ID already set to null or 0 by
            // that pass clears the flex value here.
            DealWithRelatedFlexGroupField(relatedFlexGroupFields, billInfo.DObj, billInfo.CTX, billInfo.BusinessInfo);
            DealWithItemClassField(itemClassFieldFields, billInfo.DObj, billInfo.CTX, billInfo.BusinessInfo);
        }
        /// <summary>
        /// 业务数据
        /// </summary>
        public BusinessInfo BusinessInfomation { get; set; }
        /// <summary>
        /// Entry分录字段
        /// </summary>
        public string EntryId { get; set; }

        internal EntityAllocationInfoCollection EntityAllocateionInfos
        {
            get { return this.entityAllocateionInfos; }
        }

        /// <summary>
        /// Returns a map for the rows of entity under parent key parentSourceId. Each row's own key
        /// maps to the value stored in its column named after the form's master key, which holds
        /// the key of the source row it came from. Example: rows (5, 77) and (6, 0) under parent
        /// 1001 give {"5": "77", "6": "0"}. Callers treat "0" or a blank as no source.
        /// </summary>
        public Dictionary<string, string> GetAllocationInfo(Context ctx,
            EntryEntity entity, string parentSourceId)
        {
            string entityTable = entity.TableName;
            Entity parentEntity;
            string sourceId = entity.EntryPkFieldName;
            string destId = this.BusinessInfomation.GetForm().MasterPKFieldName;

            // Sub-entry rows are filtered by the key column of their direct parent entry; other
            // entries are filtered by the header's key column.
            if (entity is SubEntryEntity)
            {
                parentEntity = ((SubEntryEntity)entity).ParentEntity;
            }
            else
            {
                parentEntity = BusinessInfomation.RootTable.Entity;
            }
            string key = string.Format("{0}|{1}", entityTable, parentSourceId);
            Dictionary<string, string> destToSourceIds;
            // Results are cached per table and parent key for the life of the instance, so later
            // changes to the table are not seen.
            if (dctSourceIdAndTargetId.TryGetValue(key, out destToSourceIds))
                return destToSourceIds;
            destToSourceIds = new Dictionary<string, string>();
            // A table with no name, or with a non-default schema, gives an empty map that is not
            // cached.
            if (string.IsNullOrWhiteSpace(entityTable))
                return destToSourceIds;
            if (entity.SchemaType != SchemaType.Default)
                return destToSourceIds;
            // The source column must exist before the SELECT names it. The map is cached before
            // the query fills it, and later callers get the same dictionary object.
            RepairEntryTable(entityTable);
            dctSourceIdAndTargetId.Add(key, destToSourceIds);
            string sql = string.Format(" select T0.{2} as FDest, T0.{3} as FSource from {0} T0 WHERE T0.{1} = @FSOURCEID ",
                entityTable, parentEntity.EntryPkFieldName, sourceId, destId);
            SqlParam sqlParam;
            // The parameter type follows the form key type; the ID string itself is passed
            // unchanged.
            if (BusinessInfomation.GetForm().PkFieldType == EnumPkFieldType.String)
            {
                sqlParam = new SqlParam("@FSOURCEID", KDDbType.AnsiString, parentSourceId);
            }
            else if (BusinessInfomation.GetForm().PkFieldType == EnumPkFieldType.Int32)
            {
                sqlParam = new SqlParam("@FSOURCEID", KDDbType.Int32, parentSourceId);
            }
            else
            {
                sqlParam = new SqlParam("@FSOURCEID", KDDbType.Int64, parentSourceId);
            }
            using (IDataReader reader = DBUtils.ExecuteReader(CTX, sql, sqlParam))
            {
                while (reader.Read())
                {
                    // Dictionary.Add throws if the same entry key appears twice.
                    destToSourceIds.Add(reader["FDest"].ToString(), reader["FSource"].ToString());
                }
            }
            return destToSourceIds;
        }
        /// <summary>
        /// 判断sourceObjId是否为空
        /// </summary>
        /// <param name="sourceObjId"></param>
        /// <returns></returns>
        private bool IsEmpty(string sourceObjId)
        {
            // Null or "0", and for string keys also a blank, all mean the target entry has no
            // source entry.
            if (sourceObjId == null)
                return true;
            if (BusinessInfomation.GetForm().PkFieldType == EnumPkFieldType.String)
            {
                if (string.IsNullOrWhiteSpace(sourceObjId))
                    return true;
            }
            return sourceObjId == "0";
        }
        /// <summary>
        /// Copies field from the paired source entry row into each target entry row; rows with no
        /// pairing, or without the field's property, are left alone. Calling it also registers the
        /// entity's add, delete and clear work through RecordEntryDelMessage.
        /// </summary>
        private void SetEntityValue(Context ctx, Field field, DynamicObject sourceObj, DynamicObject targetObj)
        {


            // A null map means the field is not on an entry, so there is nothing to copy.
            Dictionary<string, DynamicObject> entryEntityMapping = this.RecordEntryDelMessage(ctx, field, sourceObj, targetObj);
            if (entryEntityMapping == null)
            {
                return;
            }

            DynamicObjectCollection enityObjs = (DynamicObjectCollection)targetObj[field.Entity.DynamicProperty];
            foreach (DynamicObject entryObj in enityObjs)
            {
                if (entryObj.DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                {
                    var curObjId = entryObj["Id"] == null ? "" : Convert.ToString(entryObj["Id"]); //targetObj entry下的Id
                    if (entryEntityMapping.TryGetValue(curObjId, out DynamicObject delObj))
                    {
                        SetValueFromObj(entryObj, delObj, field);
                    }
                }
            }
        }

        /// <summary>
        /// 记录记录的设置值的信息，并返回一个sourceId-返回值的字典
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="field">字段</param>
        /// <param name="sourceObj">界面录入的对象</param>
        /// <param name="targetObj">数据库取出来的值</param>
        /// <returns></returns>
        public Dictionary<string, DynamicObject> RecordEntryDelMessage(Context ctx, Field field, DynamicObject sourceObj, DynamicObject targetObj)
        {
            //判断field是否为entry的字段
            var curEntryEntity = field.Entity as EntryEntity;
            // Only entry fields, sub-entries included, have rows to pair; anything else returns
            // null.
            if (curEntryEntity == null)
            {
                return null;
            }
            // Pairs the target document's entry rows with source rows for one entity and records
            // what must change in the target collection. Target rows with no source link are kept.
            // Linked rows whose source row is gone are queued for clearing. Linked rows whose
            // source row still exists are kept and mapped. Source rows that no target row links to
            // are queued for adding.
            DynamicObjectCollection destEntityObjs = (DynamicObjectCollection)targetObj[curEntryEntity.DynamicProperty];

            //该值的映射关系,key-destEntityObjId,value-sourceEntityObj
            //KEY是目标组织下的分录Id,值是需要缓存下来的值
            Dictionary<string, DynamicObject> entryEntityMapping;
            var mappingkey = string.Format("{0}_{1}", targetObj["Id"], field.EntityKey);
            // A cached map means the records below were already registered for this target and
            // entity, so they are not added twice.
            if (DestIdSourceObjMap.TryGetValue(mappingkey, out entryEntityMapping))
            {
                return entryEntityMapping;
            }

            EntityAllcationDelInfo delInfo = new EntityAllcationDelInfo();
            //获取映射关系，key,目标分录表主键，value，来源分录表主键
            //返回字典的KEY值是目标组织下的分录主键，value是源单下的分录主键
            Dictionary<string, string> maps = this.GetAllocationInfo(ctx, curEntryEntity, targetObj["Id"].ToString());
            DynamicObjectCollection sourceEntityObjs = (DynamicObjectCollection)sourceObj[curEntryEntity.DynamicProperty];

            EntityAllcationClearInfo clearInfo = new EntityAllcationClearInfo();
            clearInfo.CurEntity = curEntryEntity;
            clearInfo.BusinessInfomation = this.BusinessInfomation;
            // The clear, delete and add records are registered in that order for this entity.
            // Their lists are filled below and processed later by DealEntityAlloctionInfo.
            this.entityAllocateionInfos.Add(clearInfo);

            delInfo.CurEntity = curEntryEntity;
            delInfo.TargetCollection = destEntityObjs;
            delInfo.BusinessInfomation = this.BusinessInfomation;
            this.entityAllocateionInfos.Add(delInfo);

            EntityAllcationAddInfo addInfo = new EntityAllcationAddInfo();
            addInfo.CurEntity = curEntryEntity;
            addInfo.BusinessInfomation = this.BusinessInfomation;
            addInfo.EntryId = this.EntryId;
            addInfo.TargetCollection = destEntityObjs;
            addInfo.Ctx = this.CTX;
            this.entityAllocateionInfos.Add(addInfo);

            entryEntityMapping = new Dictionary<string, DynamicObject>();
            DestIdSourceObjMap.Add(mappingkey, entryEntityMapping);
            HashSet<string> hasDeal = new HashSet<string>();
            foreach (DynamicObject destEntityObj in destEntityObjs)
            {
                if (destEntityObj.DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                {
                    var destEntityKey = destEntityObj["Id"] == null ? "" : Convert.ToString(destEntityObj["Id"]); //targetObjEntry下的Id
                    //这样才能判断来源于那个父单头分录
                    string sourceEntryKey;
                    // A missing or empty source key marks a row created in the target itself; such
                    // rows are kept and not touched.
                    if (!maps.TryGetValue(destEntityKey, out sourceEntryKey) || IsEmpty(sourceEntryKey))
                    {
                        if (!delInfo.RetainIds.Contains(destEntityKey))
                        {
                            delInfo.RetainIds.Add(destEntityKey);
                        }
                        continue;
                    }

                    // Marks the source row as paired even when it cannot be found, so it is not
                    // queued for adding later.
                    hasDeal.Add(sourceEntryKey);
                    DynamicObject sourceEntryObj = this.FindTargetDObj(sourceEntryKey, sourceEntityObjs);
                    if (sourceEntryObj == null)
                    {
                        // The link points to a source row that is no longer present, so the target
                        // row goes on the clear list and gets no mapping.
                        clearInfo.ClearList.Add(destEntityObj);
                    }
                    else
                    {
                        if (!delInfo.RetainIds.Contains(destEntityKey))
                        {
                            delInfo.RetainIds.Add(destEntityKey);
                        }
                        // Repeats the property test of the outer if, so every mapped row holds the
                        // field.
                        if (destEntityObj.DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                        {
                            entryEntityMapping.Add(destEntityKey, sourceEntryObj);
                        }
                    }
                }
            }

            // Source rows that no target row links to are queued for adding; null Ids are compared
            // as empty strings.
            foreach (DynamicObject sourceEntityObj in sourceEntityObjs)
            {
                var sourceEntityKey = sourceEntityObj["Id"] == null ? "" : Convert.ToString(sourceEntityObj["Id"]);
                if (hasDeal.Contains(sourceEntityKey))
                {
                    continue;
                }
                addInfo.ToDealObjs.Add(sourceEntityObj);
            }
            return entryEntityMapping;
        }
        /// <summary>
        /// Runs every recorded clear, delete and add with the setter's context. The records only
        /// exist after the SetObjValue calls for a document have been made.
        /// </summary>
        public void DealEntityAlloctionInfo()
        {
            this.entityAllocateionInfos.Deal(this.CTX);
        }
        /// <summary>
        /// Allocation results grouped by the info collection, exposed as its live dictionary.
        /// </summary>
        public Dictionary<string, List<AllocateInfo>> EntryCollectionDic
        {
            get
            {
                return entityAllocateionInfos.InfoDic;
            }
        }
        /// <summary>
        /// Rebuilds obj's multi-select collection from source. Each source row is cloned, the
        /// remapped ID is written into the clone through SetValue, and the clone is then added, so
        /// the target holds new rows and the source rows are not changed.
        /// </summary>
        private void SetMulValue(DynamicObject obj, DynamicObject source, Field field, DataTable allocateCollection, DynamicObject headerObj, BusinessInfo info)
        {
            if (field.DynamicProperty == null) return;
            var mulbaseDataField = (MulBaseDataField)field;
            var values = field.DynamicProperty.GetValue<DynamicObjectCollection>(obj);
            var sValues = field.DynamicProperty.GetValue<DynamicObjectCollection>(source);
            values.Clear();
            foreach (DynamicObject v in sValues)
            {
                var temp = OrmUtils.Clone(v, false, true) as DynamicObject;
                SetValue(temp, GetTargetId(allocateCollection, temp, headerObj, temp, field, info), field);
                values.Add(temp);
            }
        }

        /// <summary>
        /// obj是界面录入的对象,sourceObjId是targetObj为分录以外的对象
        /// </summary>
        /// <param name="targetObj"></param>
        /// <param name="sourceObj"></param>
        /// <param name="field"></param>
        public void SetObjValue(DynamicObject targetObj, DynamicObject sourceObj, Field field)
        {
            // Copies field's stored value from sourceObj into targetObj without any organization
            // remapping, pairing rows through the entry tables' source columns. Entry tracking for
            // the pair is opened by BeginInit with both document Ids and the field's table, and
            // closed by EndInit at the end.
            entityAllocateionInfos.BeginInit(targetObj["Id"].ToString(), sourceObj["Id"].ToString(), field.Entity.TableName);

            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
            {
                var parentEntity = GetParentEntityTop((SubEntryEntity)field.Entity);
                if (parentEntity.DynamicProperty == null)
                {
                    return;
                }
                if (!(sourceObj[parentEntity.DynamicProperty] is DynamicObjectCollection) || !(targetObj[parentEntity.DynamicProperty] is DynamicObjectCollection))
                {
                    return;
                }
                var parentObjEntrys = (DynamicObjectCollection)targetObj[parentEntity.DynamicProperty];
                var sourceParentObjEntrys = (DynamicObjectCollection)sourceObj[parentEntity.DynamicProperty];
                // Top-level parent rows are paired first; the sub-entry rows under each pair are
                // then handled by SetEntityValue.
                var parentMaps = this.GetAllocationInfo(this.CTX, parentEntity, targetObj["Id"].ToString());
                foreach (var parentObj in parentObjEntrys)
                {
                    string targetParentSourceId;
                    // Parent rows with no link, or whose source row is missing, are skipped.
                    if (!parentMaps.TryGetValue(parentObj["Id"] == null ? "" : parentObj["Id"].ToString(),
                        out targetParentSourceId))
                    {
                        continue;
                    }
                    DynamicObject sourceParentObj = FindTargetDObj(targetParentSourceId, sourceParentObjEntrys);
                    if (sourceParentObj == null)
                    {
                        continue;
                    }
                    this.SetEntityValue(this.CTX, field, sourceParentObj, parentObj);
                }
            }
            else if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                this.SetEntityValue(this.CTX, field, sourceObj, targetObj);

            }
            else if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubHeadEntity)
            {
                // A sub-head entity holds a single row, so only the first row on each side is
                // copied. A missing row or property stops the copy.
                DynamicObject sourceEntryObjItem = (sourceObj[field.Entity.DynamicProperty] as DynamicObjectCollection).FirstOrDefault();
                DynamicObject destEntryObjItem = (targetObj[field.Entity.DynamicProperty] as DynamicObjectCollection).FirstOrDefault();

                if (sourceEntryObjItem == null || !sourceEntryObjItem.DynamicObjectType.Properties.ContainsKey(field.PropertyName)) { return; }
                if (destEntryObjItem == null || !destEntryObjItem.DynamicObjectType.Properties.ContainsKey(field.PropertyName)) { return; }
                SetValueFromObj(destEntryObjItem, sourceEntryObjItem, field);
            }
            else
            {
                // Header fields are copied only when both document types define the property.
                if (!sourceObj.DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                {
                    return;
                }
                if (!targetObj.DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                {
                    return;
                }
                this.SetValueFromObj(targetObj, sourceObj, field);
            }
            entityAllocateionInfos.EndInit();
        }
        /// <summary>
        /// 处理基础资料
        /// </summary>
        /// <param name="lookUpFields">基础资料的集合</param>
        /// <param name="ctx">上下文</param>
        /// <param name="info">绑定的业务实体信息</param>
        /// <param name="obj">绑定的业务实体对象</param>
        /// <param name="destOrgIds">业务字段的对应的组织集合</param>
        /// <param name="sourceObj">界面录入的buisobject</param>
        public void DealILookUpField(List<ILookUpField> lookUpFields, DynamicObject obj, Context ctx, List<long> destOrgIds, BusinessInfo info, DynamicObject sourceObj)
        {
            // Collects IDs from the source document, so remapping starts from the values entered
            // there. Each remapped value is then written into the matching rows of obj through
            // SetObjValues.
            GetObjValues(lookUpFields, sourceObj);
            DataTable dataTable = GetAllocateData(ctx);
            for (int i = 0; i < lookUpFields.Count; i++)
            {
                this.SetObjValues(obj, sourceObj, dataTable, (Field)lookUpFields[i], info);
            }
        }
        /// <summary>
        /// Reads the ID from source but resolves the organization from obj, the row being written,
        /// so the copy is chosen for the target row's organization.
        /// </summary>
        private void SetValueInDiffType(DynamicObject obj, DynamicObject source, Field field, DataTable allocateCollection, DynamicObject headerObj, BusinessInfo info)
        {
            if (field is MulBaseDataField)
            {
                this.SetMulValue(obj, source, field, allocateCollection, headerObj, info);
                return;
            }
            this.SetValue(obj, GetTargetId(allocateCollection, source, headerObj, obj, field, info), field);
        }
        /// <summary>
        /// obj是界面录入的对象
        /// </summary>
        /// <param name="targetObj"></param>
        /// <param name="sourceObj"></param>
        /// <param name="field"></param>
        private void SetObjValues(DynamicObject targetObj, DynamicObject sourceObj, DataTable allocateCollection, Field field, BusinessInfo info)
        {
            // Writes each target row's field from its paired source row, translated to the target
            // organization. Target rows without a source link, such as rows added in the target,
            // are remapped from their own current value instead.
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
            {
                var parentEntity = GetParentEntityTop((SubEntryEntity)field.Entity);
                if (parentEntity.DynamicProperty == null)
                {
                    return;
                }
                if (!(sourceObj[parentEntity.DynamicProperty] is DynamicObjectCollection) || !(targetObj[parentEntity.DynamicProperty] is DynamicObjectCollection))
                {
                    return;
                }

                var parentObjEntrys = (DynamicObjectCollection)targetObj[parentEntity.DynamicProperty];
                var sourceParentObjEntrys = (DynamicObjectCollection)sourceObj[parentEntity.DynamicProperty];
                // Parent rows are paired by the header key, and each parent's sub-entry rows by
                // that parent's own key.
                var parentMaps = this.GetAllocationInfo(this.CTX, parentEntity, targetObj["Id"].ToString());

                foreach (var parentObj in parentObjEntrys)
                {
                    if (parentObj != null)
                    {
                        var key = parentObj["Id"].ToString();
                        string targetParentSourceId;
                        if (!parentMaps.TryGetValue(key, out targetParentSourceId))
                        {
                            continue;
                        }

                        var targetSubEntryObjEntrys = parentObj[field.Entity.DynamicProperty] as DynamicObjectCollection;
                        DynamicObject sourceParentObj = sourceParentObjEntrys.Where(sEntityObj => sEntityObj["Id"] != null && sEntityObj["Id"].ToString() == targetParentSourceId).FirstOrDefault();
                        if (sourceParentObj == null)
                        {
                            continue;
                        }
                        var sourceSubEntryObjEntrys = sourceParentObj[field.Entity.DynamicProperty] as DynamicObjectCollection;
                        if (sourceSubEntryObjEntrys == null)
                        {
                            continue;
                        }
                        // Looks up the sub-entry links using the key of the target parent row.
                        var SubEntryObjMaps = this.GetAllocationInfo(this.CTX, field.Entity as EntryEntity, key);

                        foreach (var SubEntryObj in targetSubEntryObjEntrys)
                        {
                            if (SubEntryObj == null)
                            {
                                continue;
                            }
                            var curObjId = SubEntryObj["Id"].ToString(); //targetObj entry下的Id
                            string targetParentSourceId_;

                            // A row with no link keeps its own value and remaps it, since that
                            // value may have been changed in the target.
                            if (!SubEntryObjMaps.TryGetValue(curObjId, out targetParentSourceId_))
                            {
                                //SubEntryObj("表格主键")，可能修改了数量，得走分配逻辑，不能直接赋值
                                if (field is MulBaseDataField)
                                {
                                    this.SetMulValue(SubEntryObj, field, allocateCollection, targetObj, info);
                                }
                                else
                                {
                                    SubEntryObj[string.Format("{0}_Id", field.PropertyName)] = this.GetTargetId(allocateCollection, SubEntryObj, targetObj, SubEntryObj, field, info);
                                }
                                continue;
                            }

                            DynamicObject sourceSubEntryObj = sourceSubEntryObjEntrys.Where(sEntityObj => sEntityObj["Id"] != null && sEntityObj["Id"].ToString() == targetParentSourceId_).FirstOrDefault();
                            if (sourceSubEntryObj == null)
                            {
                                continue;
                            }
                            this.SetValueInDiffType(SubEntryObj, sourceSubEntryObj, field, allocateCollection, targetObj, info);
                        }
                    }
                }
            }
            else if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                // Entry rows are paired by the target header's key.
                var SubEntryObjEntrys = (DynamicObjectCollection)targetObj[field.Entity.DynamicProperty];
                var sourceSubEntryObjEntrys = (DynamicObjectCollection)sourceObj[field.Entity.DynamicProperty];
                var parentMaps = this.GetAllocationInfo(this.CTX, field.Entity as EntryEntity, targetObj["Id"].ToString());
                foreach (var SubEntryObj in SubEntryObjEntrys)
                {
                    if (SubEntryObj != null)
                    {
                        var key = SubEntryObj["Id"].ToString();
                        string sourceEntityKey;

                        if (!parentMaps.TryGetValue(key, out sourceEntityKey))
                        {
                            //SubEntryObj("表格主键")，可能修改了数量，得走分配逻辑，不能直接赋值
                            if (field is MulBaseDataField)
                            {
                                this.SetMulValue(SubEntryObj, field, allocateCollection, targetObj, info);
                                continue;
                            }
                            else
                            {
                                SubEntryObj[string.Format("{0}_Id", field.PropertyName)] = this.GetTargetId(allocateCollection, SubEntryObj, targetObj, SubEntryObj, field, info);
                            }
                            continue;
                        }

                        DynamicObject sourceParentObj = sourceSubEntryObjEntrys.Where(sEntityObj => sEntityObj["Id"] != null && sEntityObj["Id"].ToString() == sourceEntityKey).FirstOrDefault();
                        if (sourceParentObj == null)
                        {
                            continue;
                        }
                        this.SetValueInDiffType(SubEntryObj, sourceParentObj, field, allocateCollection, targetObj, info);
                    }
                }
            }
            else if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubHeadEntity)
            {
                // Sub-head fields use the first row on each side; if either side is empty, nothing
                // is written.
                var subHeadObjEntrys = (DynamicObjectCollection)targetObj[field.Entity.DynamicProperty];
                var sourceSubHeadObjEntrys = (DynamicObjectCollection)sourceObj[field.Entity.DynamicProperty];
                if (subHeadObjEntrys.Count == 0)
                {
                    return;
                }
                if (sourceSubHeadObjEntrys.Count == 0)
                {
                    return;
                }

                this.SetValueInDiffType(subHeadObjEntrys[0], sourceSubHeadObjEntrys[0], field, allocateCollection, targetObj, info);
            }
            else
            {
                // Header fields use targetObj both as the row being written and as the header for
                // messages.
                this.SetValueInDiffType(targetObj, sourceObj, field, allocateCollection, targetObj, info);
            }
        }


        #region 顺序号维护
        /// <summary>
        /// Copies the sequence number of each paired source entry row onto its target row, for
        /// every top-level entry entity. Sub-entries are skipped here because they are reached
        /// through their parent rows.
        /// </summary>
        public void SetEntrySeqs(DynamicObject sourceObj, DynamicObject targetObj, BusinessInfo bussinessInfo)
        {
            var singleEntryCount = bussinessInfo.GetEntryCount();
            for (var entryIndex = 0; entryIndex < singleEntryCount; entryIndex++)
            {
                var entry = bussinessInfo.GetEntity(entryIndex) as EntryEntity;
                if (entry == null || entry is SubEntryEntity)
                {
                    continue;
                }

                setSeqs(sourceObj, targetObj, entry, sourceObj, true);
            }
        }

        /// <summary>
        /// Pairs the target rows of entryEntity with source rows through GetAllocationInfo and
        /// copies the sequence value; unpaired rows keep their own. hasChild is true only in the
        /// top-level call, so only one level of child entities is visited.
        /// </summary>
        private void setSeqs(DynamicObject sourceObj, DynamicObject targetObj, EntryEntity entryEntity, DynamicObject HeadsourceObj, bool hasChild)
        {
            var parentMaps = this.GetAllocationInfo(this.CTX, entryEntity, targetObj["Id"].ToString());
            var sourceEntryObjEntrys = sourceObj[entryEntity.DynamicProperty] as DynamicObjectCollection;
            var targetEntryObjEntrys = targetObj[entryEntity.DynamicProperty] as DynamicObjectCollection;
            foreach (var targetEntryObj in targetEntryObjEntrys)
            {
                if (targetEntryObj != null)
                {
                    var key = targetEntryObj["Id"].ToString();
                    string sourceEntryId;

                    if (parentMaps.TryGetValue(key, out sourceEntryId))
                    {
                        // Source rows are matched by their Id string, and null rows are skipped.
                        var sourceEntryObj = sourceEntryObjEntrys.Where(source => source != null && source["Id"].ToString() == sourceEntryId).FirstOrDefault();
                        if (sourceEntryObj != null)
                        {
                            // 如果需要扩展处理子单据
                            if (hasChild)
                            {
                                // Child sequences are copied before the row's own. Each child call
                                // pairs rows under this target row's key.
                                SetSubEntrySeqs(sourceEntryObj, targetEntryObj, entryEntity, sourceObj);
                            }

                            if (entryEntity.SeqDynamicProperty != null)
                            {
                                targetEntryObj[entryEntity.SeqDynamicProperty] = sourceEntryObj[entryEntity.SeqDynamicProperty];
                            }
                        }
                    }
                }
            }
        }

        private void SetSubEntrySeqs(DynamicObject sourceObj, DynamicObject targetObj, EntryEntity entryEntity, DynamicObject sourceHeadObj)
        {
            // Each child entity that has a sequence property is handled with hasChild set to
            // false.
            foreach (SubEntryEntity subEntryEntity in entryEntity.ChildEntitys)
            {
                if (subEntryEntity.SeqDynamicProperty != null)
                {
                    setSeqs(sourceObj, targetObj, subEntryEntity as EntryEntity, sourceHeadObj, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// 处理基础资料
        /// </summary>
        /// <param name="lookUpFields">基础资料的集合</param>
        /// <param name="ctx">上下文</param>
        /// <param name="info">绑定的业务实体信息</param>
        /// <param name="obj">绑定的业务实体对象</param>
        public void DealILookUpField(List<ILookUpField> lookUpFields, DynamicObject obj, Context ctx, BusinessInfo info)
        {
            // Remaps obj's lookup values in place to the target organization's copies. IDs are
            // collected from obj itself, one query fetches the allocation rows, and the DataTable
            // is disposed when done. If no IDs were collected at all, the method returns without
            // changes.
            using (DataTable allocateCollection = this.GetAllocateCollection(lookUpFields, obj, ctx))
            {
                if (allocateCollection == null)
                {
                    return;
                }
                for (int i = 0; i < lookUpFields.Count; i++)
                {
                    SetObjValues(obj, allocateCollection, (Field)lookUpFields[i], info);
                }
            }
        }
        /// <summary>
        /// Same as DealILookUpField, but uses an allocation table prepared by the caller, such as
        /// one from GetAllocateCollectionAll covering many documents. A null table changes nothing.
        /// </summary>
        public void DealILookUpFieldFast(List<ILookUpField> lookUpFields, DynamicObject obj, Context ctx, BusinessInfo info, DataTable allocateCollection)
        {
            if (allocateCollection == null)
            {
                return;
            }
            for (int i = 0; i < lookUpFields.Count; i++)
            {
                SetObjValues(obj, allocateCollection, (Field)lookUpFields[i], info);
            }
        }

        /// <summary>
        /// 将空值，主项是所有的字段的默认值都为NULL
        /// </summary>
        /// <param name="obj">实体对象</param>
        /// <param name="field">字段</param>
        public void SetEmptyValue(DynamicObject obj, DynamicObject emptyValue, Field field)
        {
            // Writes each field's default value. For row-level fields, a fresh row of the same
            // type is created for each row and its property value is used; for header fields the
            // caller's emptyValue object supplies it. Values pass through SetValue, so the
            // EntryIds rule applies.
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
            {
                var entity = ((SubEntryEntity)field.Entity).ParentEntity;
                var parentObj = (DynamicObjectCollection)obj[entity.DynamicProperty];
                var subEntryCollection = (DynamicObjectCollection)obj[entity.DynamicProperty];
                foreach (var entryObj in parentObj)
                {
                    // A new parent row is created to reach an empty sub-entry collection, whose
                    // item type then yields a blank sub-entry row.
                    DynamicObject subEntryEmptyValue = subEntryCollection.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
                    var SubEntryObjEntrys = (DynamicObjectCollection)entryObj[field.Entity.DynamicProperty];
                    var emptySubEntryObjEntrys = (DynamicObjectCollection)subEntryEmptyValue[field.Entity.DynamicProperty];
                    foreach (var SubEntryObj in SubEntryObjEntrys)
                    {
                        DynamicObject emptySubEntryObj = emptySubEntryObjEntrys.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
                        this.SetValue(SubEntryObj, emptySubEntryObj[field.PropertyName], field);
                    }
                }
            }
            else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
            {
                var SubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                var emptySubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                foreach (var SubEntryObj in SubEntryObjEntrys)
                {
                    DynamicObject emptySubEntryObj = emptySubEntryObjEntrys.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
                    this.SetValue(SubEntryObj, emptySubEntryObj[field.PropertyName], field);
                }
            }
            else
            {
                this.SetValue(obj, emptyValue[field.PropertyName], field);
            }
        }
        /// <summary>
        /// 这种方式obj为SourceObj，value为TargrtObj
        /// </summary>
        /// <param name="obj">obj是界面录入的对象</param>
        /// <param name="value"></param>
        /// <param name="field"></param>
        public void SetObjValue(DynamicObject obj, object value, Field field)
        {
            // Writes the same fixed value into the field on every row at the field's level: every
            // sub-entry row under every top-level row, every entry or sub-head row, or the header.
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
            {
                var entity = GetParentEntityTop((SubEntryEntity)field.Entity);
                if (entity.DynamicProperty == null)
                {
                    return;
                }
                if (!(obj[entity.DynamicProperty] is DynamicObjectCollection))
                {
                    return;
                }
                var parentObj = (DynamicObjectCollection)obj[entity.DynamicProperty];
                foreach (var entryObj in parentObj)
                {
                    var SubEntryObjEntrys = (DynamicObjectCollection)entryObj[field.Entity.DynamicProperty];
                    foreach (var SubEntryObj in SubEntryObjEntrys)
                    {
                        this.SetValue(SubEntryObj, value, field);
                    }
                }
            }
            else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
            {
                var SubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                foreach (var SubEntryObj in SubEntryObjEntrys)
                {
                    this.SetValue(SubEntryObj, value, field);
                }

            }
            else
            {
                this.SetValue(obj, value, field);
            }
        }



        /// <summary>
        /// Remaps item class fields in place. IDs are collected from obj using the lookup chosen
        /// for each row, and one query fetches the allocations. Each row whose selected form is
        /// organization-separated then gets its ID replaced. If no IDs were collected, the method
        /// returns without changes.
        /// </summary>
        public void DealWithItemClassField(List<ItemClassField> itemClassFieldFields, DynamicObject obj, Context ctx, BusinessInfo info)
        {
            var temp = new List<ILookUpField>();
            temp = itemClassFieldFields.ToList<ILookUpField>();
            DataTable allocateCollection = GetAllocateCollection(temp, obj, ctx);
            if (allocateCollection == null)
            {
                return;
            }
            foreach (var field in itemClassFieldFields)
            {
                // Fields without a control field or lookup list are skipped, since the row cannot
                // name a form.
                var controlField = field.ControlField as ItemClassTypeField;
                if (field.ControlField == null)
                {
                    continue;
                }
                var curLookUpObjects = controlField.LookUpObjectList;
                if (curLookUpObjects == null)
                {
                    continue;
                }
                if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
                {
                    // Sub-entry rows are reached through the rows of their direct parent entity on
                    // obj.
                    var entity = ((SubEntryEntity)field.Entity).ParentEntity;
                    var parentObj = (DynamicObjectCollection)obj[entity.DynamicProperty];
                    foreach (var entryObj in parentObj)
                    {
                        var SubEntryObjEntrys = (DynamicObjectCollection)entryObj[field.Entity.DynamicProperty];
                        foreach (var SubEntryObj in SubEntryObjEntrys)
                        {
                            SetItemClassValue(curLookUpObjects, SubEntryObj, field, allocateCollection, obj, info);
                        }
                    }
                }
                else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
                {
                    var SubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                    foreach (var SubEntryObj in SubEntryObjEntrys)
                    {
                        SetItemClassValue(curLookUpObjects, SubEntryObj, field, allocateCollection, obj, info);
                    }
                }
                else
                {
                    SetItemClassValue(curLookUpObjects, obj, field, allocateCollection, obj, info);
                }

            }
        }
        /// <summary>
        /// Same pass as DealWithItemClassField, using an allocation table supplied by the caller.
        /// </summary>
        public void DealWithItemClassFieldFast(List<ItemClassField> itemClassFieldFields, DynamicObject obj, Context ctx, BusinessInfo info, DataTable allocateCollection)
        {
            if (allocateCollection == null)
            {
                return;
            }
            foreach (var field in itemClassFieldFields)
            {
                var controlField = field.ControlField as ItemClassTypeField;
                if (field.ControlField == null)
                {
                    continue;
                }
                var curLookUpObjects = controlField.LookUpObjectList;
                if (curLookUpObjects == null)
                {
                    continue;
                }
                if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
                {
                    var entity = ((SubEntryEntity)field.Entity).ParentEntity;
                    var parentObj = (DynamicObjectCollection)obj[entity.DynamicProperty];
                    foreach (var entryObj in parentObj)
                    {
                        var SubEntryObjEntrys = (DynamicObjectCollection)entryObj[field.Entity.DynamicProperty];
                        foreach (var SubEntryObj in SubEntryObjEntrys)
                        {
                            SetItemClassValue(curLookUpObjects, SubEntryObj, field, allocateCollection, obj, info);
                        }
                    }
                }
                else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
                {
                    var SubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                    foreach (var SubEntryObj in SubEntryObjEntrys)
                    {
                        SetItemClassValue(curLookUpObjects, SubEntryObj, field, allocateCollection, obj, info);
                    }
                }
                else
                {
                    SetItemClassValue(curLookUpObjects, obj, field, allocateCollection, obj, info);
                }

            }
        }





        /// <summary>
        /// For each flex group field tied to a related base data field, fills missing keys inside
        /// the flex value, then clears the flex value on rows where the related field's ID is null
        /// or 0. DealWithRelateField is called for the row, its parent row and the header, and acts
        /// only at the level whose entity key holds the related field.
        /// </summary>
        public void DealWithRelatedFlexGroupField(List<IRelatedFlexGroupField> relatedFlexGroupFields, DynamicObject obj, Context ctx, BusinessInfo info)
        {
            foreach (var n in relatedFlexGroupFields)
            {
                var field = (RelatedFlexGroupField)n;
                if (field.RelatedBaseDataFlexGroupField == null)
                {
                    continue;
                }
                if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
                {
                    var entity = ((SubEntryEntity)field.Entity).ParentEntity;
                    var parentObj = (DynamicObjectCollection)obj[entity.DynamicProperty];
                    foreach (var entryObj in parentObj)
                    {
                        var SubEntryObjEntrys = (DynamicObjectCollection)entryObj[field.Entity.DynamicProperty];
                        foreach (var SubEntryObj in SubEntryObjEntrys)
                        {
                            SetFlexObjPkValue(field, SubEntryObj);
                            DealWithRelateField(SubEntryObj, field, info, field.Entity.Key, SubEntryObj);
                            DealWithRelateField(entryObj, field, info, entity.Key, SubEntryObj);
                            DealWithRelateField(obj, field, info, info.RootTable.Entity.Key, SubEntryObj);
                        }
                    }
                }
                else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
                {
                    var SubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                    foreach (var SubEntryObj in SubEntryObjEntrys)
                    {
                        SetFlexObjPkValue(field, SubEntryObj);
                        DealWithRelateField(SubEntryObj, field, info, field.Entity.Key, SubEntryObj);
                        DealWithRelateField(obj, field, info, info.RootTable.Entity.Key, SubEntryObj);
                    }
                }
                else
                {
                    SetFlexObjPkValue(field, obj);
                    DealWithRelateField(obj, field, info, info.RootTable.Entity.Key, obj);
                }
            }
        }

        /// <summary>
        /// 只是给字段赋值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="source"></param>
        /// <param name="field"></param>
        private void SetValueFromObj(DynamicObject obj, DynamicObject source, Field field)
        {
            // Copies field from source to obj exactly, without remapping. Multi-select rows are
            // cloned. Base data fields copy the referenced ID and then the object; lookup and flex
            // fields copy "<PropertyName>_Id" and then the object. Any exception leaves the field
            // null.
            if (field.DynamicProperty == null)
                return;
            try
            {
                if (field is MulBaseDataField || field is MulAssistantField)
                {
                    var values = field.DynamicProperty.GetValue<DynamicObjectCollection>(obj);
                    var sValues = field.DynamicProperty.GetValue<DynamicObjectCollection>(source);
                    values.Clear();
                    foreach (DynamicObject v in sValues)
                    {
                        values.Add(OrmUtils.Clone(v, false, true) as DynamicObject);
                    }
                    return;
                }
                else if (field is BaseDataField)
                {

                    var r = (BaseDataField)field;
                    r.RefIDDynamicProperty.SetValue(obj, r.RefIDDynamicProperty.GetValue(source));
                }
                else if (field is IRelatedFlexGroupField || field is ILookUpField)
                {
                    obj[string.Format("{0}_Id", field.PropertyName)] = source[string.Format("{0}_Id", field.PropertyName)];
                }
                // Runs for every kind except multi-select, so the object property follows the ID
                // written above.
                field.DynamicProperty.SetValue(obj, field.DynamicProperty.GetValue(source));
            }
            catch
            {
                field.DynamicProperty.SetValue(obj, null);
            }
        }
        /// <summary>
        /// 这里的设置值要和SetMulValue一致
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="field"></param>
        /// <param name="allocateCollection"></param>
        private void SetMulValue(DynamicObject obj, Field field, DataTable allocateCollection, DynamicObject headerObj, BusinessInfo info)
        {
            // Remaps each row of obj's multi-select collection in place, reading the ID and
            // resolving the organization from that same row.
            if (field.DynamicProperty == null)
                return;
            var mulbaseDataField = (MulBaseDataField)field;
            var values = field.DynamicProperty.GetValue<DynamicObjectCollection>(obj);
            foreach (DynamicObject v in values)
            {
                SetValue(v, GetTargetId(allocateCollection, v, headerObj, v, field, info), field);
            }
        }

        /// <summary>
        /// Remaps a document's own lookup values in place at the field's level. Multi-select fields
        /// go through SetMulValue; others write GetTargetId's result into
        /// "&lt;PropertyName&gt;_Id", which may be null when no copy exists. obj is passed as the
        /// header for messages.
        /// </summary>
        private void SetObjValues(DynamicObject obj, DataTable allocateCollection, Field field, BusinessInfo info)
        {
            if (field.Entity is Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity)
            {
                var entity = GetParentEntityTop((SubEntryEntity)field.Entity);
                if (entity.DynamicProperty == null)
                {
                    return;
                }
                if (!(obj[entity.DynamicProperty] is DynamicObjectCollection))
                {
                    return;
                }
                var parentObj = (DynamicObjectCollection)obj[entity.DynamicProperty];
                foreach (var entryObj in parentObj)
                {
                    var SubEntryObjEntrys = (DynamicObjectCollection)entryObj[field.Entity.DynamicProperty];
                    foreach (var SubEntryObj in SubEntryObjEntrys)
                    {
                        if (field is MulBaseDataField)
                        {
                            this.SetMulValue(SubEntryObj, field, allocateCollection, obj, info);
                        }
                        else
                        {
                            SubEntryObj[string.Format("{0}_Id", field.PropertyName)] = GetTargetId(allocateCollection, SubEntryObj, obj, SubEntryObj, field, info);
                        }
                    }
                }
            }
            else if (field.Entity is EntryEntity || field.Entity is SubHeadEntity)
            {
                //遍历所有分录
                var SubEntryObjEntrys = (DynamicObjectCollection)obj[field.Entity.DynamicProperty];
                foreach (var SubEntryObj in SubEntryObjEntrys)
                {
                    if (field is MulBaseDataField)
                    {
                        this.SetMulValue(SubEntryObj, field, allocateCollection, obj, info);
                    }
                    else
                    {
                        SubEntryObj[string.Format("{0}_Id", field.PropertyName)] = GetTargetId(allocateCollection, SubEntryObj, obj, SubEntryObj, field, info);
                    }
                }
            }
            else
            {
                if (field is MulBaseDataField)
                {
                    this.SetMulValue(obj, field, allocateCollection, obj, info);
                    return;
                }
                obj[string.Format("{0}_Id", field.PropertyName)] = GetTargetId(allocateCollection, obj, obj, obj, field, info);
            }
        }
        /// <summary>
        /// Inside a flex value, each reference property has a matching "&lt;name&gt;_Id" property.
        /// A referenced object whose primary key is null, empty or "0" gets its Id set from that ID
        /// property, so the object carries the key stored beside it.
        /// </summary>
        private void SetFlexObjPkValue(Field field, DynamicObject obj)
        {
            var flexObj = obj[field.PropertyName] as DynamicObject;
            if (flexObj == null)
                return;
            foreach (var item in flexObj.DynamicObjectType.Properties)
            {
                if (item.Name != "Id" && !item.Name.EndsWith("_Id"))
                {
                    DynamicObject propDynamicObject = item.GetValue(flexObj) as DynamicObject;
                    if (propDynamicObject == null)
                    {
                        continue;
                    }
                    var pkId = OrmUtils.GetPrimaryKeyValue(propDynamicObject, true);
                    var pk = (pkId == null) ? "" : Convert.ToString(pkId);
                    if (StringUtils.IsEmpty(pk) || pk == "0")
                    {
                        propDynamicObject["Id"] = flexObj[item.Name + "_Id"];
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when entrityKey names the entity that holds the related field, so among the
        /// calls made for a row, only the call at that level checks it. A null or "0" ID there sets
        /// the flex field on flexObj to null through SetValue.
        /// </summary>
        private void DealWithRelateField(DynamicObject obj, RelatedFlexGroupField flexField,
            BusinessInfo info, string entrityKey, DynamicObject flexObj)
        {
            var relatedField = info.GetField(flexField.RelatedBaseDataFlexGroupField);
            var entityKey = relatedField.EntityKey;
            if (entityKey != entrityKey)
            {
                return;
            }
            string relateFieldId = string.Format("{0}_Id", relatedField.PropertyName);
            if (obj[relateFieldId] == null || "0".Equals(obj[relateFieldId].ToString()))
            {
                SetValue(flexObj, null, flexField);
            }
        }

        /// <summary>
        /// Collects IDs from one document and runs the query. Null comes back only when fieldIdsDic
        /// is empty; an empty table means IDs existed but no copies matched.
        /// </summary>
        private DataTable GetAllocateCollection(List<ILookUpField> lookUpFields, DynamicObject obj, Context ctx)
        {
            GetObjValues(lookUpFields, obj);
            if (this.fieldIdsDic.Count == 0)
            {
                return null;
            }
            return this.GetAllocateData(ctx);
        }
        /// <summary>
        /// 获取所有的分配信息
        /// </summary>
        /// <param name="lookUpFields">基础资料字段</param>
        /// <param name="lstObjs">相应的数据包</param>
        /// <param name="ctx">上下文</param>
        /// <returns>分配信息</returns>
        public DataTable GetAllocateCollectionAll(List<ILookUpField> lookUpFields, List<DynamicObject> lstObjs, Context ctx)
        {
            // Collects IDs from every document first, so a single query serves them all; the Fast
            // methods can then remap each document with the shared table.
            foreach (DynamicObject item in lstObjs)
            {
                GetObjValues(lookUpFields, item);
            }
            if (this.fieldIdsDic.Count == 0)
            {
                return null;
            }
            return this.GetAllocateData(ctx);
        }

        /// <summary>
        /// 设置字段
        /// </summary>
        /// <param name="curLookUpObjects"></param>
        /// <param name="entityObj"></param>
        /// <param name="field"></param>
        /// <param name="allocateCollection"></param>
        /// <param name="obj"></param>
        /// <param name="info"></param>
        private void SetItemClassValue(List<LookUpObject> curLookUpObjects, DynamicObject entityObj, ItemClassField field,
             DataTable allocateCollection, DynamicObject obj, BusinessInfo info)
        {
            // Picks the lookup whose FormId equals the row's control field value, with the last
            // match winning. The field is remapped only if that form is organization-separated and
            // has organization and master ID columns; otherwise the row is left as it is.
            LookUpObject destlookup = null;
            foreach (LookUpObject lookup in curLookUpObjects)
            {
                string cur = (string)entityObj[field.ControlField.DynamicProperty];
                if (cur == lookup.FormId)
                {
                    destlookup = lookup;
                }
            }
            if (destlookup != null && BaseDataField.CheckOrgSeprStrategyType(destlookup.StrategyType) &&
                            !ObjectUtils.IsNullOrEmptyOrWhiteSpace(destlookup.OrgFieldName)
                                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(destlookup.MasterIdFieldName))
            {
                entityObj[string.Format("{0}_Id", field.PropertyName)] = GetTargetId(allocateCollection,
                            entityObj, obj, entityObj, field, info);
            }
        }

        /// <summary>
        /// 获取实体对象的值
        /// </summary>
        /// <param name="lookUpFields"></param>
        /// <param name="obj"></param>
        private void GetObjValues(List<ILookUpField> lookUpFields, DynamicObject obj, EntryEntity entry, List<DynamicObject> entryObjs)
        {
            // Restricts collection to fields on the given entry, with keys compared ignoring case,
            // and to the listed rows only.
            foreach (ILookUpField n in lookUpFields)
            {
                Field field = (Field)n;
                if (string.Equals(field.EntityKey, entry.Key, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var item in entryObjs)
                    {
                        this.GetObjValues(item, field);
                    }
                }
            }
        }

        /// <summary>
        /// 获取分配信息
        /// </summary>
        /// <param name="lookUpFields">有字段的集合</param>
        /// <param name="obj">对应的数据包</param>
        /// <param name="ctx">上下文</param>
        /// <returns>分配信息</returns>
        private DataTable GetAllocateCollection(List<ILookUpField> lookUpFields, DynamicObject obj, Context ctx, EntryEntity entry, List<DynamicObject> entryObjs)
        {
            // IDs are collected from entryObjs; obj is not read by the overload called here.
            this.GetObjValues(lookUpFields, obj, entry, entryObjs);
            if (this.fieldIdsDic.Count == 0)
            {
                return null;
            }
            return this.GetAllocateData(ctx);
        }

        public List<ILookUpField> LookUpFields { get; set; }

        /// <summary>
        /// 目标对象
        /// </summary>
        public DynamicObject DestObj { get; set; }
        /// <summary>
        /// Remaps the given rows of one entry entity in place, using DestObj as the header and
        /// BusinessInfomation for organization fields. Only lookup fields on the entry whose lookup
        /// object is organization-separated, and which names organization and master ID columns,
        /// take part.
        /// </summary>
        public void DealILookUpField(EntryEntity entry, List<DynamicObject> entryObjs)
        {
            if (entry == null)
            {
                return;
            }
            List<ILookUpField> lookFields = new List<ILookUpField>();
            foreach (Field field in entry.Fields)
            {
                if (field is ILookUpField item && item.LookUpObject != null && BaseDataField.CheckOrgSeprStrategyType(item.LookUpObject.StrategyType) &&
                            !ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.LookUpObject.OrgFieldName)
                                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.LookUpObject.MasterIdFieldName))
                {
                    lookFields.Add(item);
                }
            }
            DataTable allocateCollection = GetAllocateCollection(lookFields, DestObj, CTX, entry, entryObjs);
            if (allocateCollection == null)
            {
                return;
            }
            for (int i = 0; i < lookFields.Count; i++)
            {
                Field field = (Field)lookFields[i];
                // Every field in lookFields already belongs to this entry, so this test holds for
                // each of them.
                if (string.Equals(field.EntityKey, entry.Key, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var item in entryObjs)
                    {
                        if (field is MulBaseDataField)
                        {
                            this.SetMulValue(item, field, allocateCollection, DestObj, BusinessInfomation);
                        }
                        else
                        {
                            item[string.Format("{0}_Id", field.PropertyName)] = GetTargetId(allocateCollection, item, DestObj, item, field, BusinessInfomation);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Climbs ParentEntity until an entity that is not a sub-entry is reached. The counter
        /// doubles on each step (1, 2, 4, 8, 16), so after the direct parent at most four more
        /// levels are climbed before the guard stops, and the entity reached at that point is
        /// returned.
        /// </summary>
        private EntryEntity GetParentEntityTop(SubEntryEntity subEntity)
        {
            var tmpEntity = subEntity.ParentEntity;
            int i = 1;
            while (tmpEntity is SubEntryEntity)
            {
                if (i > 10)
                {
                    //防止死循环
                    break;
                }
                tmpEntity = ((SubEntryEntity)tmpEntity).ParentEntity;
                i += i;
            }
            return tmpEntity;
        }

        /// <summary>
        /// 这样只创建一个表
        /// </summary>
        private static ConcurrentDictionary<string, string> lstBillAllocationName = new ConcurrentDictionary<string, string>();
    }
}
