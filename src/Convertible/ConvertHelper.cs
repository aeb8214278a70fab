/*
 * Static helpers for bill conversion: they build query select items, read values back from query
 * rows, look up metadata and tracking tables, evaluate tracker preconditions and reorder source
 * rows. AddSelectItem builds the select list. It fills a QueryBuilderParemeter's select items and
 * a shared field-alias dictionary, and calls IsAddOrgSelectorItem to decide when a base-data
 * reference must also be filtered by use organization. GetRealFieldName and GetFieldProperty later
 * turn field keys back into aliases through the same dictionary, so GetSourceFieldValue,
 * GetFieldValue and GetFieldProperty can read query rows. Aliases are "f" plus the dictionary's
 * current count, so items must be added and aliased before rows are read. Unit conversion goes
 * through a service created on first use and cached in static fields.
 */
#region  Using
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.List;

using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Contracts;


using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.CommonFilter;
#endregion
namespace Kingdee.BOS.App.Core.Convertible
{
    internal static class ConvertHelper
    {
        /// <summary>
        /// Assembly-qualified type name of the unit conversion service. It is resolved through
        /// TypesContainer on the first call to GetUnitTransQty that needs a conversion.
        /// </summary>
        private const string conUnitConvSrv = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
        /// <summary>
        /// Cached reflection handle and service instance, shared by all callers in the process.
        /// Both are set together on the first conversion call and reused afterwards.
        /// </summary>
        private static MethodInfo UnitConvertMethod;
        private static object UnitConvertService;

        public static readonly string ConvSourceExtKey = "ConvertSource";
        /// <summary>
        /// Tries the key as an entity key first, ignoring case. If that fails, the key is treated
        /// as a field key, and the entity that owns that field is returned.
        /// </summary>
        internal static Entity GetEntity(BusinessInfo info, string fieldKey)
        {
            var entity = info.Entrys.FirstOrDefault(t => StringUtils.EqualsIgnoreCase(t.Key, fieldKey));
            if (entity != null)
                return entity;
            // For a dotted key only the root segment names the field: "FMaterialId.FNumber"
            // becomes "FMaterialId". If no field has that key, the result is null.
            if (fieldKey.Contains("."))
                fieldKey = fieldKey.Split('.')[0];
            var field = info.GetField(fieldKey);
            if (field == null)
                return null;
            return field.Entity;
        }

        /// <summary>
        /// Builds the primary-key column name used to identify rows of an entity. A null info
        /// throws. A blank key falls back to the form's primary key name, and an unknown entity key
        /// throws.
        /// </summary>
        internal static string GetEntityPkFieldName(BusinessInfo info, string entityKey)
        {
            if (info == null)
            {
                throw new Exception(ResManager.LoadKDString("业务对象元数据为空！", "002002030001744", SubSystemType.STL));
            }
            if (string.IsNullOrWhiteSpace(entityKey))
            {
                return info.GetForm().PkFieldName;
            }
            var entity = info.GetEntity(entityKey);
            if (entity == null)
            {
                throw new Exception(ResManager.LoadKDString("指定实体标识无效！", "002002030001747", SubSystemType.STL));
            }

            // The head entity uses its entry primary-key name as is. Any other entity gets its key
            // as a prefix, so an entity "FEntity" with entry key "FEntryID" yields
            // "FEntity_FEntryID".
            if (StringUtils.EqualsIgnoreCase(entityKey, "FBillHead"))
            {
                return entity.EntryPkFieldName;
            }
            return entity.Key.ToString() + "_" + entity.EntryPkFieldName;
        }

        /// <summary>
        /// 取默认生成规则下【使用组织】映射规则
        /// </summary>
        /// <param name="targetBusinessInfo"></param>
        /// <param name="mapPolicy"></param>
        /// <returns></returns>
        internal static FieldMapElement GetMainOrgMap(BusinessInfo targetBusinessInfo,
            DefaultConvertPolicyElement mapPolicy, out OrgField mainOrgField)
        {
            // Starts from the target's main org field and returns the first field map whose target
            // key matches that field, compared case-insensitively. The chosen org field is passed
            // back through the out parameter even when no map matches.
            mainOrgField = targetBusinessInfo.MainOrgField;
            // For forms whose element type is 400 and that declare a create-org field key, that
            // create-org field replaces the main org field. If it is not an OrgField, the cast
            // gives null and the method returns null.
            if (targetBusinessInfo.GetForm().ElementType == 400 &&
                !String.IsNullOrWhiteSpace(targetBusinessInfo.GetForm().CreateOrgFieldKey))
            {
                mainOrgField = targetBusinessInfo.GetField(targetBusinessInfo.GetForm().CreateOrgFieldKey) as OrgField;
            }
            if (mainOrgField == null)
                return null;
            var orgFieldKey = mainOrgField.Key;
            var map = mapPolicy.FieldMaps.FirstOrDefault(t => StringUtils.EqualsIgnoreCase(t.TargetFieldKey, orgFieldKey));
            return map;
        }

        /// <summary>
        /// 获取业务对象元数据
        /// </summary>
        internal static BusinessInfo GetBusinessInfo(Context ctx, String formId)
        {
            // Loads form metadata by id and returns its BusinessInfo. The result is null when the
            // load does not produce a FormMetadata.
            BusinessInfo businessInfo = null;
            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            FormMetadata meta = xmlReader.Load(formId, true, true, false, 0) as FormMetadata;
            if (meta != null)
            {
                businessInfo = meta.BusinessInfo;
            }
            return businessInfo;
        }

        internal static FilterObject BuildFilterObject(Context ctx, String formId)
        {
            return BuildFilterObject2(ctx, formId, false);
        }

        /// <summary>
        /// Builds a filter object from the form's query fields. A field is included only when its
        /// select field has the Show flag and a layout appearance exists. Setting isShowHide also
        /// includes fields whose appearance hides them from the filter.
        /// </summary>
        internal static FilterObject BuildFilterObject2(Context ctx, String formId, bool isShowHide)
        {
            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            FilterObject filterObj = new FilterObject();
            CommonFilterService cfsvr = new CommonFilterService();
            filterObj.FilterMetaData = cfsvr.GetFilterMetaData(ctx, "");
            FormMetadata formMetadata = xmlReader.Load(formId, true, true, false, 0) as FormMetadata;
            QueryInfo queryInfo = formMetadata.BusinessInfo.GetQueryInfo();
            LayoutInfo layoutInfo = formMetadata.GetLayoutInfo();
            foreach (SelectField selField in queryInfo.SelectFields)
            {
                //有显示标志
                if ((selField.Visible & VisibleFlag.Show) == VisibleFlag.Show)
                {
                    string fieldKey = selField.Key.GetString(1, ".");
                    var fieldAp = layoutInfo.GetFieldAppearance(fieldKey);
                    if (null != fieldAp)
                    {
                        if (fieldAp.IsFilterVisible() || isShowHide)
                        {
                            FilterField filterField;
                            // Lookup select fields become FilterLookUpField, which carries the
                            // lookup field and its display field name. All other select fields
                            // become a plain FilterField.
                            if (selField is SelectLookUpField)
                            {
                                filterField = new FilterLookUpField();
                                (filterField as FilterLookUpField).LookUpField = (selField as SelectLookUpField).LookUpField;
                                (filterField as FilterLookUpField).SrcFieldName = (selField as SelectLookUpField).DispalyFieldName;
                            }
                            else
                            {
                                filterField = new FilterField();
                            }
                            filterField.Caption = fieldAp.Caption;
                            filterField.DatabaseType = selField.DatabaseType;
                            filterField.FieldName = selField.Key;
                            filterField.EntityKey = selField.EntityTable.Key;
                            filterField.FieldType = selField.FieldType;

                            // The compare group comes from the field's condition type, and the
                            // editor control comes from the appearance. Both are set before the
                            // field is added.
                            filterField.CompareGroupID = fieldAp.Field.ConditionType;

                            filterField.Editor = fieldAp.CreateFilterEditorControl();
                            filterObj.AddField(filterField);
                        }
                    }
                }
            }
            filterObj.SetSelectEntity("");
            return filterObj;
        }

        /// <summary>
        /// Reads one mapped source value from the query rows. The source key goes through the alias
        /// dictionary first. sourceObj must be a non-empty List&lt;DynamicObject&gt;, because only
        /// the first row's type is checked for the aliased property.
        /// </summary>
        internal static object GetSourceFieldValue(Context ctx, Object sourceObj, FieldMapElement fieldMap,
            BusinessInfo info, Dictionary<string, string> dicFieldAlias, bool getTargetOrgField = true)
        {

            string fieldName = GetRealFieldName(ctx, fieldMap.SourceFieldKey, info, dicFieldAlias, getTargetOrgField);
            var pkFieldName = GetPKFieldName(fieldMap.SourceFieldKey, info);
            var dataObjs = sourceObj as List<DynamicObject>;
            var containField = dataObjs
                .FirstOrDefault()
                .DynamicObjectType.Properties.ContainsKey(fieldName);
            // When the aliased column is absent from the row type, null is returned and no
            // aggregation is tried.
            if (!containField)
            {
                return null;
            }
            // pkFieldName is the row identity column that the Count, Average and Sum modes use.
            var objValue = GetObjValue(fieldMap, fieldName, pkFieldName, dataObjs);

            return objValue;
        }

        /// <summary>
        /// 获取主键字段名
        /// </summary>
        /// <param name="fieldKey"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private static string GetPKFieldName(string fieldKey, BusinessInfo info)
        {
            // Finds the element for the key. If "%^%" occurs after the first character, it is
            // replaced with "_" and the lookup is repeated with that form. Keys that do not
            // resolve to a Field give an empty string.
            var v = info.GetElement(fieldKey);

            if (fieldKey.IndexOf("%^%") > 0)
            {
                v = info.GetElement(fieldKey.Replace("%^%", "_"));
            }

            if (v == null || !(v is Field)) return string.Empty;
            var field = v as Field;
            //表头字段
            if (field.Entity is HeadEntity)
            {
                // Head fields use the entity's entry key name directly. Other entities get the
                // "EntityKey_" prefix, which matches GetEntityPkFieldName.
                return field.Entity.EntryPkFieldName;
            }
            //其他表体字段
            return field.Entity.Key.ToString() + "_" + field.Entity.EntryPkFieldName;
        }

        /// <summary>
        /// Works like the string overload, but returns the matching property from the row type, or
        /// null when the element is not a field or the property is absent.
        /// </summary>
        internal static DynamicProperty GetPKFieldName(DynamicObjectType dt,string fieldKey, BusinessInfo info)
        {
            var v = info.GetElement(fieldKey);

            if (fieldKey.IndexOf("%^%") > 0)
            {
                v = info.GetElement(fieldKey.Replace("%^%", "_"));
            }

            if (v == null || !(v is Field)) return null;
            var field = v as Field;
            DynamicProperty property = null;
            //表头字段
            if (field.Entity is HeadEntity)
            {
                dt.Properties.TryGetValue(field.Entity.EntryPkFieldName, out property);
                return property;
            }
            // 子单据头字段
            if (field.Entity is SubHeadEntity)
            {
                // Sub-head fields have no key of their own here, so the key of the first head
                // entity is used. If the business info has no head entity, null is returned.
                if (info.Entrys.Any(p => p is HeadEntity))
                {
                    dt.Properties.TryGetValue(info.Entrys.First(p => p is HeadEntity).EntryPkFieldName, out property);
                }
                return property;
            }
            //其他表体字段
            dt.Properties.TryGetValue(field.Entity.Key.ToString() + "_" + field.Entity.EntryPkFieldName, out property);
            return property;
        }


        /// <summary>
        /// Resolves a source field key to the property in the query row type by the same alias
        /// rules as GetRealFieldName. It also applies the "%^%" to "_" replacement to the key that
        /// is tried first.
        /// </summary>
        internal static DynamicProperty GetFieldProperty(Context ctx, DynamicObjectType dt, string sourceFieldKey, BusinessInfo info,Dictionary<String, String> dicFieldAlias, bool getTargetOrgField=true)
        {
            string alias = string.Empty;
            string fieldKey = sourceFieldKey;
            if (sourceFieldKey.IndexOf("%^%") > 0)
            {
                fieldKey = sourceFieldKey.Replace("%^%", "_");
            }

            var spStrs = sourceFieldKey.Split('.');
            var rootKey = spStrs[0];
            var field = info.GetElement(rootKey);

            // For a multi-org base-data field, when the target org is wanted, the lookup key is
            // extended to the base data's ".Org" column. "FStock" with lookup primary key
            // "FStockId" becomes "FStock.FStockId.Org", "FStock.FNumber" becomes
            // "FStock.FNumber.Org", and longer keys keep three segments plus ".Org".
            if (field is BaseDataField)
            {
                var bdField = field as BaseDataField;
                if (getTargetOrgField && IsMultiOrgBDField(ctx, bdField))
                {
                    if (spStrs.Length == 1)
                    {
                        fieldKey = String.Format("{0}.{1}.Org", spStrs[0], bdField.LookUpObject.PkFieldName);
                    }
                    else if (spStrs.Length == 2)
                    {
                        fieldKey += ".Org";
                    }
                    else
                    {
                        fieldKey = String.Format("{0}.{1}.{2}.Org", spStrs[0], spStrs[1], spStrs[2]);
                    }
                }
            }

            // The extended key is tried first, then the original source key. With no dictionary or
            // no match, the raw source key is used as the property name.
            if (dicFieldAlias != null && !dicFieldAlias.TryGetValue(fieldKey, out alias))
            {
                dicFieldAlias.TryGetValue(sourceFieldKey, out alias);
            }
            if (String.IsNullOrWhiteSpace(alias))
                alias = sourceFieldKey;

            DynamicProperty property = null;
            dt.Properties.TryGetValue(alias, out property);
            return property;
        }

        /// <summary>
        /// Returns the column alias to read from a query row. When getTargetOrgField is false, the
        /// ".Org" extension is skipped and the plain key is looked up.
        /// </summary>
        private static string GetRealFieldName(Context ctx, string sourceFieldKey, BusinessInfo info, Dictionary<String, String> dicFieldAlias, bool getTargetOrgField = true)
        {

            string alias = string.Empty;
            string fieldKey = sourceFieldKey;         

            var spStrs = sourceFieldKey.Split('.');
            var rootKey = spStrs[0];
            var field = info.GetElement(rootKey);
            // 基础资料类型，取其所属组织字段
            if (field is BaseDataField)
            {
                var bdField = field as BaseDataField;
                if (IsMultiOrgBDField(ctx, bdField))
                {
                    if (getTargetOrgField)
                    {
                        if (spStrs.Length == 1)
                        {
                            fieldKey = String.Format("{0}.{1}.Org", spStrs[0], bdField.LookUpObject.PkFieldName);
                        }
                        else if (spStrs.Length == 2)
                        {
                            fieldKey += ".Org";
                        }
                        else
                        {
                            fieldKey = String.Format("{0}.{1}.{2}.Org", spStrs[0], spStrs[1], spStrs[2]);
                        }
                    }
                }
            }

            if (dicFieldAlias != null && !dicFieldAlias.TryGetValue(fieldKey, out alias))
            {
                dicFieldAlias.TryGetValue(sourceFieldKey, out alias);
            }
            if (String.IsNullOrWhiteSpace(alias))
                alias = sourceFieldKey;

            return alias;
        }

        /// <summary>
        /// A base-data field counts as multi-org only when the context is multi-org and the lookup
        /// object exists. The lookup object must also name both a master id field and an org field.
        /// The lookup's strategy type must then pass CheckOrgSeprStrategyType.
        /// </summary>
        internal static bool IsMultiOrgBDField(Context ctx, BaseDataField bdField)
        {
            if (!ctx.IsMultiOrg)
            {
                return false;
            }

            if (bdField == null)
            {
                return false;
            }

            if (bdField.LookUpObject == null)
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(bdField.LookUpObject.MasterIdFieldName))
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(bdField.LookUpObject.OrgFieldName))
            {
                return false;
            }

            return BaseDataField.CheckOrgSeprStrategyType(bdField.LookUpObject.StrategyType);
        }

        /// <summary>
        /// Unlike GetSourceFieldValue, this reads the aliased column from the first row only, with
        /// no aggregation. It returns null when the row type lacks that column.
        /// </summary>
        internal static Object GetFieldValue(Context ctx, Object sourceObj, string sourceFieldKey,
            BusinessInfo info,Dictionary<String, String> dicFieldAlias, bool getTargetOrgField = true)
        {

            string fieldName = GetRealFieldName(ctx, sourceFieldKey, info, dicFieldAlias, getTargetOrgField);
                                         
            string sourceEntryKey = String.Empty;
            
            Field field = info.GetField(sourceFieldKey);
            if (field != null)
            {
                sourceEntryKey = field.Entity.Key;
            }
            // sourceObj must be a non-empty List<DynamicObject>, because the first element is
            // dereferenced directly.
            var dataObjs = sourceObj as List<DynamicObject>;
            var dObj = dataObjs.FirstOrDefault();
            
            var containField = dObj.DynamicObjectType.Properties.ContainsKey(fieldName);
            if (containField)
            {
                return dObj[fieldName];
            }
            return null;
        }

        /// <summary>
        /// Chooses how the value is produced from the value convert mode. Every mode except Count
        /// reads the aliased column. DBNull counts as 0 in the numeric modes, and Default,
        /// Customize and Custom all return the first row's raw value.
        /// </summary>
        private static object GetObjValue(FieldMapElement fieldMap, string fieldName, string pkFieldName, List<DynamicObject> dataObjs)
        {
            dynamic objValue = null;
            DynamicObject firstRow;
            switch (fieldMap.ValueConvertMode)
            {
                case ValueConvertMode.Default:
                    firstRow = dataObjs[0];
                    objValue = firstRow[fieldName];
                    break;
                case ValueConvertMode.Average:
                    var objs = dataObjs.Cast<DynamicObject>();
                    // Each row's primary-key value and decimal amount are wrapped in su, and the
                    // amounts that remain after Distinct are averaged.
                    var aveLst = objs.Select(obj => new su<object, decimal>(obj[pkFieldName], Convert.ToDecimal(GetDeciamlFieldValue(fieldName, obj))));
                    objValue = aveLst.Distinct().Select(t => t.amount).Average();
                    break;
                // Counts distinct primary-key values, so rows with keys 1, 1 and 2 give 2.
                case ValueConvertMode.Count:
                    objValue = dataObjs.Select(t => t[pkFieldName]).Distinct().Count();
                    break;
                // Max and Min use every row, with DBNull read as 0. Values 3, DBNull and 5 give a
                // Max of 5 and a Min of 0.
                case ValueConvertMode.Max:
                    var maxObjList = dataObjs.Cast<DynamicObject>();
                    objValue = maxObjList.Select(obj => Convert.ToDecimal(GetDeciamlFieldValue(fieldName, obj)))
                        .Max();
                    break;
                case ValueConvertMode.Min:
                    var minObjList = dataObjs.Cast<DynamicObject>();
                    objValue = minObjList.Select(obj => Convert.ToDecimal(GetDeciamlFieldValue(fieldName, obj)))
                        .Min();
                    break;
                case ValueConvertMode.Sum:
                    var sumObjList = dataObjs.Cast<DynamicObject>();
                    var sumLst = sumObjList.Select(obj => new su<object, decimal>(obj[pkFieldName], Convert.ToDecimal(GetDeciamlFieldValue(fieldName, obj))));
                    objValue = sumLst.Distinct().Select(t => t.amount).Sum();
                    break;
                // The formula is read into a local here but not evaluated, so the result is the
                // same first-row value as Default.
                case ValueConvertMode.Customize:
                    firstRow = dataObjs[0];
                    objValue = firstRow[fieldName];
                    var expression = fieldMap.Formula;
                    break;
                case ValueConvertMode.Custom:
                    firstRow = dataObjs[0];
                    objValue = firstRow[fieldName];
                    var script = fieldMap.Formula;
                    break;
                // Any mode not listed yields null.
                default:
                    objValue = null;
                    break;
            }
            return objValue;
        }

        /// <summary>
        /// Returns the named column of the first row and does not check the mode. The list must
        /// hold at least one row.
        /// </summary>
        private static object GetObjValue(string fieldName, List<DynamicObject> dataObjs)
        {
            return dataObjs[0][fieldName];
        }
        /// <summary>
        /// Replaces DBNull with the integer 0, so Convert.ToDecimal on the result gives 0 instead
        /// of throwing.
        /// </summary>
        private static object GetDeciamlFieldValue(string fieldName, DynamicObject obj)
        {
            if (obj[fieldName] != DBNull.Value)
                return obj[fieldName];
            return 0;
        }

        /// <summary>
        /// Flattens a conversion source into rows. A single DynamicObject becomes a one-element
        /// list and a grouping adds its members. Any other IEnumerable&lt;object&gt; is walked
        /// recursively, and inputs of other types give an empty list.
        /// </summary>
        internal static List<DynamicObject> GetDataObjList(object sourceObj)
        {
            var dataObjs = new List<DynamicObject>();
            if (sourceObj is DynamicObject)
            {
                dataObjs.Add(sourceObj as DynamicObject);
            }
            else if (sourceObj is IGrouping<object, DynamicObject>)
            {
                // Groupings are checked before the general enumerable branch, so their elements
                // are added directly instead of recursing through each one.
                dataObjs.AddRange((sourceObj as IGrouping<object, DynamicObject>).ToList());
            }
            else if (sourceObj is IEnumerable<object>)
            {
                foreach (var item in sourceObj as IEnumerable<object>)
                {
                    dataObjs.AddRange(GetDataObjList(item));
                }
            }
            return dataObjs;
        }

        /// <summary>
        /// Looks up the tracker table id for a table name and form id. A result of 0 is treated as
        /// no matching row and raises a KDException, so callers never receive 0.
        /// </summary>
        internal static int GetTrackerTableId(Context ctx, string tableName, string formId)
        {
            string sql = string.Format("SELECT FTABLEID FROM {0} WHERE FTABLENAME=@tableName and FOBJECTTYPEID=@fformId", "T_META_TRACKERBILLTABLE");
            SqlParam[] parameters = new SqlParam[]{
                new SqlParam("@tableName", DbType.AnsiString,tableName),
                new SqlParam("@fformId", DbType.AnsiString,formId)};
            int tableId = Convert.ToInt32(DBUtils.ExecuteScalar<int>(ctx, sql, 0, parameters));
            if (tableId == 0)
            {
                throw new KDException(
                    "###",
                    string.Format(
                        ResManager.LoadKDString("{0}表中，没有FOBJECTTYPEID={1} && FTABLENAME={2}的数据，请业务开发注意维护此表的预插数据！", "002002030007714", SubSystemType.STL),
                    "T_META_TRACKERBILLTABLE",
                        formId,
                        tableName));
            }
            return tableId;
        }

        /// <summary>
        /// Does the reverse lookup from table id and form id to table name. A blank result throws,
        /// so a non-empty name is always returned.
        /// </summary>
        internal static string GetTableNameByTableId(Context ctx, Int64 tableId, string formId)
        {
            var sql = string.Format("SELECT FTABLENAME FROM {0} WHERE FTABLEID=@tableId and FOBJECTTYPEID=@fformId", "T_META_TRACKERBILLTABLE");
            SqlParam[] parameters = new SqlParam[]{
                new SqlParam("@tableId", DbType.Int64, tableId),
                new SqlParam("@fformId", DbType.AnsiString,formId)};
            var tableName = Convert.ToString(DBUtils.ExecuteScalar<string>(ctx, sql, "", parameters));
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new KDException(
                    "###",
                    string.Format(
                        ResManager.LoadKDString("{0}表中，没有FOBJECTTYPEID={1} && FTABLEID={2}的数据，请业务开发注意维护此表的预插数据！","002002030007717", SubSystemType.STL),
                        "T_META_TRACKERBILLTABLE",
                        formId, tableId));
            }
            return tableName;
        }

        /// <summary>
        /// Returns the form id registered for a tracker table id. The id arrives as a string and is
        /// converted with Convert.ToInt32, so non-numeric text throws before the query runs.
        /// </summary>
        internal static string GetFormIDByTableId(Context ctx, string tableId)
        {
            var sql = string.Format("SELECT FOBJECTTYPEID FROM {0} WHERE FTABLEID=@tableId", "T_META_TRACKERBILLTABLE");
            SqlParam[] parameters = new SqlParam[]{
                new SqlParam("@tableId", DbType.Int32, Convert.ToInt32(tableId))};
            return Convert.ToString(DBUtils.ExecuteScalar<string>(ctx, sql, "", parameters));
        }

        /// <summary>
        /// Reads the form id bound to a table number from t_BF_TableDefine. Unlike the tracker
        /// lookups, this does not throw when no row matches.
        /// </summary>
        internal static string GetFormIDByTableNumber(Context ctx, string tableNumber)
        {
            var sql = string.Format("SELECT FFORMID FROM {0} WHERE FTABLENUMBER=@FTABLENUMBER", "t_BF_TableDefine");
            SqlParam[] parameters = new SqlParam[]{
                new SqlParam("@FTABLENUMBER", DbType.AnsiString, tableNumber)};
            return Convert.ToString(DBUtils.ExecuteScalar<string>(ctx, sql, "", parameters));
        }

        /// <summary>
        /// Reads the table name and object type id for a tracker table id in one query. It throws
        /// when no row exists, returns the name through the out parameter and loads the form's
        /// business info.
        /// </summary>
        internal static BusinessInfo GetSourceBusinessInfo(Context ctx, int tableId, out string sTableName)
        {
            // The integer id is formatted straight into the SQL text, not passed as a parameter as
            // in the other lookups.
            var sql = string.Format("SELECT FTABLENAME,FOBJECTTYPEID FROM {0} WHERE FTABLEID={1}",
                "T_META_TRACKERBILLTABLE", tableId);
            DynamicObjectCollection ds = DBUtils.ExecuteDynamicObject(ctx, sql);
            if (ds.Count == 0)
            {
                throw new KDException(
                    "###",
                    string.Format(
                        ResManager.LoadKDString("{0}表中，没有FTABLEID={1}的数据，请业务开发注意维护此表的预插数据！", "002002030007720", SubSystemType.STL),
                    "T_META_TRACKERBILLTABLE",
                    tableId));
            }
            sTableName = ds[0]["FTABLENAME"].ToString();
            return GetBusinessInfo(ctx, ds[0]["FOBJECTTYPEID"].ToString());
        }

        /// <summary>
        /// 获取状态跟踪对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static StateTrackerElement GetStateTracker(Context ctx, String id)
        {
            // The loaded metadata is cast with "as" and its Tracker is read directly, so the id
            // must load as TrackerMetaData.
            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            TrackerMetaData meta = xmlReader.Load(id, true, true, false, 0) as TrackerMetaData;
            return meta.Tracker;
        }

        /// <summary>
        /// Converts a quantity between units for a material. When source and target unit ids are
        /// equal, the quantity is returned unchanged and the external service is never loaded.
        /// </summary>
        internal static decimal GetUnitTransQty(Context ctx, long materialId, long sourceUnitId, long destUnitId,
            decimal qty)
        {
            if (sourceUnitId == destUnitId)
                return qty;
            // The service type is resolved, its method found and an instance created only once.
            // The null check covers only the instance, and later calls reuse both cached statics.
            if (UnitConvertService == null)
            {
                var svsType =
                    TypesContainer.GetOrRegister(conUnitConvSrv);
                // The method is looked up by the runtime type of ctx plus three longs and a
                // decimal. It must match the service's GetUnitTransQty signature exactly.
                UnitConvertMethod = svsType.GetMethod("GetUnitTransQty", new Type[] {ctx.GetType(), typeof (long),typeof(long),typeof(long),typeof(decimal)});
                UnitConvertService = Activator.CreateInstance(svsType);
            }
            var value = UnitConvertMethod.Invoke(UnitConvertService, new object[] {ctx, materialId, sourceUnitId, destUnitId, qty});
            // The reflected result goes through its string form and is parsed back into a decimal.
            return decimal.Parse(value.ToString());
        }

        /// <summary>
        /// 检查状态可用性
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="billTracker">单据状态配置信息</param>
        /// <param name="businessInfo">数据对象元数据</param>
        /// <param name="dataObject">数据对象</param>
        /// <returns></returns>
        internal static bool IsInvalidBillTracker(Context ctx, BillTrackerElement billTracker,
            BusinessInfo businessInfo, DynamicObject dataObject)
        {
            // Null tracker, metadata or data packet throws ArgumentNullException with a localized
            // message. A true result means the tracker applies to this data.
            if (billTracker == null)
            {
                throw new ArgumentNullException(ResManager.LoadKDString("反写（billTracker）。", "002002030001750", SubSystemType.STL));
            }

            if (businessInfo == null)
            {
                throw new ArgumentNullException(
                    ResManager.LoadKDString("业务对象元数据（businessInfo）。", "002002030001753", SubSystemType.STL));
            }

            if (dataObject == null)
            {
                throw new ArgumentNullException(
                    ResManager.LoadKDString("数据包为空（dataObject）。", "002002030001756", SubSystemType.STL));
            }
            //状态配置信息为空，跳过
            if (string.IsNullOrEmpty(billTracker.StateTrackerID) || String.IsNullOrEmpty(billTracker.StateKey)
                || String.IsNullOrEmpty(billTracker.WriteFieldKey))
            {
                // A tracker without state tracker id, state key or write field key is not applied.
                return false;
            }
            // With no rule or no precondition, the tracker applies unconditionally. The
            // precondition is evaluated only when one is present.
            if (billTracker.TrackerRule == null ||
                String.IsNullOrEmpty(billTracker.TrackerRule.PreCondition))
            {
                return true;
            }
            // The precondition is evaluated against the entity that owns the write field, so that
            // field key must exist in businessInfo.
            var entityKey = businessInfo.GetField(billTracker.WriteFieldKey).Entity.Key;
            return GetFormulaResult(ctx, billTracker.TrackerRule.PreCondition, businessInfo, dataObject, entityKey);
        }

        /// <summary>
        /// Validates the inputs, then evaluates the condition expression with the function library
        /// loaded for this context.
        /// </summary>
        internal static bool GetFormulaResult(Context ctx, string expression, BusinessInfo businessInfo, DynamicObject dataObject, string entityKey = "")
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new ArgumentNullException(ResManager.LoadKDString("表达式（expression）。", "002002030001759", SubSystemType.STL));
            }

            if (businessInfo == null)
            {
                throw new ArgumentNullException(ResManager.LoadKDString("业务对象元数据（businessInfo）。", "002002030001753",
                    SubSystemType.STL));
            }

            if (dataObject == null)
            {
                throw new ArgumentNullException(ResManager.LoadKDString("数据包为空（dataObject）。", "002002030001756",
                    SubSystemType.STL));
            }

            var svc = new FunctionService();
            var functionMng = svc.GetFunctionLib(ctx);
            // A blank entityKey uses the overload without an entity. A given key scopes the
            // evaluation to that entity's rows.
            if (string.IsNullOrWhiteSpace(entityKey))
                return (ConditionParser.VerifyExpression(dataObject, businessInfo, ctx, expression, functionMng));
            return (ConditionParser.VerifyExpression(dataObject, businessInfo, entityKey, ctx, expression,
                functionMng));
        }

        //获取结果集配置项
        internal static void AddSelectItem(Context ctx,
            Dictionary<string, string> dctFieldAlias, 
            QueryBuilderParemeter qbParemeter,
            BusinessInfo sourceInfo, 
            BusinessInfo targetInfo,
            DefaultConvertPolicyElement defaultConvertPolicy,
            long targetOrgId,
            FieldMapElement fieldMap,
            string sourceFieldKey)
        {
            // Adds the query columns that one field map needs, plus its aliases. The root segment
            // of the source key picks the field; "FMaterialId.FNumber" has root "FMaterialId".
            var keyItems = sourceFieldKey.Split('.');
            var rootKey = keyItems[0];
            var v = sourceInfo.GetField(rootKey);
            var bdField = v as BaseDataField;
            // 源字段配置项
            if (!dctFieldAlias.ContainsKey(sourceFieldKey))
            {
                // A key that is already aliased is not added again. A single-segment key, or any
                // key whose root is not base data, adds the root field as a simple item. A dotted
                // base-data key adds a reference item aliased under the full source key.
                if (keyItems.Length == 1)
                {
                    AddSelectorSimpleItemInfo(dctFieldAlias, qbParemeter, v);
                }
                else if (bdField == null)
                {
                    // 源字段配置项
                    AddSelectorSimpleItemInfo(dctFieldAlias, qbParemeter, v);
                }
                else if (keyItems.Length > 1)
                {
                    // 源字段配置项（需要将FBaseObject.FNumber -> FBaseObject.FItemId ）
                    AddSelectorRefItemInfo(dctFieldAlias, qbParemeter, v, sourceFieldKey, keyItems);
                }
            }
            // 是否需要使用组织过滤的过滤项
            string sourceOrgFieldKey = string.Empty;
            // When the base data has to be filtered by use org, the org item, status items and
            // optionally the material number are added. sourceOrgFieldKey names the source field
            // whose value supplies that org.
            var needAddOrgSelectItem = IsAddOrgSelectorItem(ctx, sourceInfo, targetInfo,
                                                 defaultConvertPolicy,
                                                 fieldMap, bdField, out sourceOrgFieldKey);
            if (needAddOrgSelectItem)
            {
                // The source org field key is turned into its full query field name. If the key is
                // empty or not a select field, the name is empty.
                var orgFullFieldName = GetOrgFullFieldName(ctx, sourceInfo.GetQueryInfo(), sourceOrgFieldKey);

                AddSelectorOrgItemInfo(dctFieldAlias, qbParemeter, bdField, sourceFieldKey, keyItems, orgFullFieldName,
                    targetOrgId);

                //若需要构建使用组织过滤项，那么同时需要构建“已审核”、“禁用”基础资料的配置项
                AddAllStatusItemInfo(ctx, dctFieldAlias, qbParemeter, fieldMap, bdField, needAddOrgSelectItem,
                    orgFullFieldName, targetOrgId);

                //多组织，启用组织使用隔离，启用提示时，添加配置项
                if (defaultConvertPolicy.Rule.EnabledTakeFailTip)
                {
                    AddMaterailBillNo(ctx, dctFieldAlias, qbParemeter, bdField);
                }
            }
            else
            {
                // Without org filtering, the approved-only and enabled-only flags on the shared
                // field map are cleared, so later stages do not expect status columns that were
                // never selected.
                fieldMap.OnlyTakeApprovedData = false;
                fieldMap.OnlyTakeUsedData = false;
            }
        }

        internal static SelectorItemInfo CreateSelectItem(string fieldKey)
        {
            SelectorItemInfo item = new SelectorItemInfo(fieldKey);
            return item;
        }

        /// <summary>
        /// 添加默认生成规则中，语句结果配置信息【基础字段类型】
        /// </summary>
        /// <param name="qbParemeter"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        internal static SelectorItemInfo AddSelectorSimpleItemInfo(Dictionary<string, string> dctFieldAlias, QueryBuilderParemeter qbParemeter, Field field)
        {
            // A null field returns null and adds nothing.
            SelectorItemInfo item = null;
            if (field == null)
            {
                return item;
            }
            // Large text fields need two columns, the field and its "_TAG" companion.
            if (field is LargeTextField || field is LargeRichTextField)
            {
                item = new SelectorLargeTextItemInfo(field.Key);
                qbParemeter.SelectItems.Add(item);

                var tag = field.Key + "_TAG";
                item = new SelectorLargeTextItemInfo(tag);
                qbParemeter.SelectItems.Add(item);
            }
            else if(field != null)
            {
                item = CreateSelectItem(field.Key);
                qbParemeter.SelectItems.Add(item);
            }

            // Lot and base-data text fields also select their "_Text" column. The returned item is
            // the last one added.
            if (field is LotField || field is BaseDataTextField)
            {
                var fieldRef = field.Key + "_Text";
                item = CreateSelectItem(fieldRef);
                qbParemeter.SelectItems.Add(item);
            }

            // Simple items are aliased by their own key, not by an "f" number, so GetRealFieldName
            // finds them under the field key.
            dctFieldAlias[field.Key] = field.Key;
            return item;
        }

        /// <summary>
        /// 添加默认生成规则中，语句结果配置信息【不是组织使用过滤字段类型】
        /// </summary>
        /// <param name="qbParemeter"></param>
        /// <param name="field"></param>
        /// <param name="sourceFieldKey"></param>
        /// <param name="keyItems"></param>
        /// <returns></returns>
        internal static SelectorRefItemInfo AddSelectorRefItemInfo(Dictionary<string, string> dctFieldAlias, 
            QueryBuilderParemeter qbParemeter,Field field, string sourceFieldKey, string[] keyItems)
        {
            // The select path is rebuilt from at most three segments, and any segments after the
            // third are dropped.
            var fname = keyItems[1];
            if (keyItems.Length == 3)
            {
                fname = String.Format("{0}.{1}", fname, keyItems[2]);
            }

            var item = new SelectorRefItemInfo(String.Format("{0}.{1}", keyItems[0], fname));

            // The alias is "f" plus the number of aliases already present, so a dictionary with
            // three entries yields "f3".
            var alias = String.Format("f{0}", dctFieldAlias.Count);
            dctFieldAlias[sourceFieldKey] = alias;
            item.PropertyName = alias;

            qbParemeter.SelectItems.Add(item);
            return item;
        }

        /// <summary>
        /// 添加默认生成规则中，语句结果配置信息【组织使用过滤字段类型】
        /// </summary>
        /// <param name="dctFieldAlias"></param>
        /// <param name="qbParemeter"></param>
        /// <param name="bdField"></param>
        /// <param name="sourceFieldKey"></param>
        /// <param name="keyItems"></param>
        /// <param name="orgFullFieldName"></param>
        /// <returns></returns>
        internal static SelectorOrgItemInfo AddSelectorOrgItemInfo(Dictionary<string, string> dctFieldAlias,
            QueryBuilderParemeter qbParemeter, BaseDataField bdField, string sourceFieldKey, string[] keyItems,
            string orgFullFieldName, long useOrgId)
        {
            // Takes the property path from the second and third key segments. A bare root key
            // falls back to the lookup's primary key field, giving "FMaterialId.<PkFieldName>".
            var fname = string.Empty;
            if (keyItems.Length >= 2)
            {
                fname = keyItems[1];
                if (keyItems.Length >= 3)
                {
                    fname = string.Format("{0}.{1}", fname, keyItems[2]);
                }
            }
            if (string.IsNullOrWhiteSpace(fname))
            {
                fname = bdField.LookUpObject.PkFieldName;
            }

            var item = new SelectorOrgItemInfo(String.Format("{0}.{1}", bdField.Key, fname ));

            item.BillOrgFieldName = orgFullFieldName;
            item.UseOrgId = useOrgId;
            // The item's select key decides duplicates. If the key is already aliased, the item is
            // still returned but is not added and gets no PropertyName.
            var selectKey = item.GetSelectFieldKey();
            if (!dctFieldAlias.Keys.Contains(selectKey))
            {
                var alias = String.Format("f{0}", dctFieldAlias.Count);
                dctFieldAlias[selectKey] = alias;

                item.PropertyName = alias;
                qbParemeter.SelectItems.Add(item);
            }
            return item;
        }

        /// <summary>
        /// 添加“已审核”、“禁用”配置信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dctFieldAlias"></param>
        /// <param name="qbParemeter"></param>
        /// <param name="fieldMap"></param>
        /// <param name="bdField"></param>
        /// <param name="needAddOrgSelectItem"></param>
        /// /// <param name="orgFullFieldName"></param>
        /// <returns></returns>
        private static List<SelectorItemInfo> AddAllStatusItemInfo(Context ctx,
            Dictionary<string, string> dctFieldAlias,
            QueryBuilderParemeter qbParemeter,
            FieldMapElement fieldMap, BaseDataField bdField, bool needAddOrgSelectItem, string orgFullFieldName, long useOrgId)
        {
            var listItemInfo = new List<SelectorItemInfo>();

            if (bdField == null)
            {
                return listItemInfo;
            }

            if (fieldMap == null)
            {
                return listItemInfo;
            }

            // No status items are added without a field, a map or a lookup form id, or when the
            // lookup form's metadata fails to load.
            if (bdField.LookUpObject == null || String.IsNullOrWhiteSpace(bdField.LookUpObject.FormId))
            {
                return listItemInfo;
            }

            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            FormMetadata bdFormMeta = xmlReader.Load(bdField.LookUpObject.FormId, true, true, false, 0) as FormMetadata;
            if (bdFormMeta == null)
            {
                return listItemInfo;
            }

            // “已审核”状态
            if (fieldMap.OnlyTakeApprovedData)
            {
                // The approved state uses the base data form's document status field.
                var approveKey = bdFormMeta.BusinessInfo.GetForm().DocumentStatusFieldKey;

                var approveItem = AddStatusItemInfo(dctFieldAlias, qbParemeter, bdFormMeta, bdField, approveKey,
                    needAddOrgSelectItem, orgFullFieldName, useOrgId);
                if (approveItem != null)
                {
                    listItemInfo.Add(approveItem);
                }
                else
                {
                    // A null item, whether the status field is absent or its select key is already
                    // aliased, clears the matching flag on the field map.
                    fieldMap.OnlyTakeApprovedData = false;
                }
            }

            // “禁用”状态
            if (fieldMap.OnlyTakeUsedData)
            {
                // The forbidden state always uses the "FForbidStatus" field of the base data form.
                var forbidItem = AddStatusItemInfo(dctFieldAlias, qbParemeter, bdFormMeta, bdField, "FForbidStatus",
                    needAddOrgSelectItem, orgFullFieldName, useOrgId);
                if (forbidItem != null)
                {
                    listItemInfo.Add(forbidItem);
                }
                else
                {
                    fieldMap.OnlyTakeUsedData = false;
                }
            }

            return listItemInfo;
        }

        /// <summary>
        /// Adds one status column of the referenced base data. It returns null when the status
        /// field does not exist or its select key is already present.
        /// </summary>
        private static SelectorItemInfo AddStatusItemInfo(Dictionary<string, string> dctFieldAlias, QueryBuilderParemeter qbParemeter, FormMetadata bdFormMeta, BaseDataField bdField,string statusKey, bool needAddOrgSelectItem, string orgFullFieldName, long useOrgId)
        {
            SelectorItemInfo item = null;
            var field = bdFormMeta.BusinessInfo.GetField(statusKey);
            if (field != null)
            {
                var selectKey = string.Empty;
                // With org filtering, the item is an org item that carries the bill org field and
                // use org id, and its select key comes from GetSelectFieldKey. Otherwise a
                // reference item is keyed by "bdKey.statusKey".
                if (needAddOrgSelectItem)
                {
                    item = new SelectorOrgItemInfo(string.Format("{0}.{1}", bdField.Key, statusKey));
                    (item as SelectorOrgItemInfo).BillOrgFieldName = orgFullFieldName;
                    (item as SelectorOrgItemInfo).UseOrgId = useOrgId;
                    selectKey = (item as SelectorOrgItemInfo).GetSelectFieldKey();
                }
                else
                {
                    item = new SelectorRefItemInfo(String.Format("{0}.{1}", bdField.Key, statusKey));
                    selectKey = bdField.Key + "." + statusKey;
                }

                // 加过了，确保只有一次
                if (dctFieldAlias.ContainsKey(selectKey))
                {
                    return null;
                }

                var approvebAlias = String.Format("f{0}", dctFieldAlias.Count);
                dctFieldAlias[selectKey] = approvebAlias;

                item.PropertyName = approvebAlias;
                qbParemeter.SelectItems.Add(item);
            }
            return item;
        }
        /// <summary>
        /// Adds the material number column, once, and only when the base-data field looks up
        /// BD_MATERIAL and that form has an FNumber field. The caller uses it when the rule enables
        /// take-fail tips.
        /// </summary>
        private static void AddMaterailBillNo(Context ctx, Dictionary<string, string> dctFieldAlias, QueryBuilderParemeter qbParemeter, BaseDataField bdField)
        {
            if (bdField == null)
            {
                return;
            }

            if (bdField.LookUpObject == null || !StringUtils.EqualsIgnoreCase(bdField.LookUpObject.FormId, "BD_MATERIAL"))
            {
                return;
            }

            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            FormMetadata bdFormMeta = xmlReader.Load(bdField.LookUpObject.FormId, true, true, false, 0) as FormMetadata;

            if (bdFormMeta == null)
            {
                return;
            }

            Field field = bdFormMeta.BusinessInfo.GetField("FNumber");

            if (field == null)
            {
                return;
            }


            // The key is "bdKey.FNumber"; if it is already aliased, nothing is added.
            var key = String.Format("{0}.{1}", bdField.Key, field.Key);

            // 加过了，确保只有一次
            if (dctFieldAlias.ContainsKey(key))
            {
                return;
            }

            var item = new SelectorRefItemInfo(key);

            var approvebAlias = String.Format("f{0}", dctFieldAlias.Count);
            dctFieldAlias[key] = approvebAlias;

            item.PropertyName = approvebAlias;
            qbParemeter.SelectItems.Add(item);

        }

        /// <summary>
        /// Decides whether a source base-data field needs filtering by use org. The out key names
        /// the source field that carries the org, or stays empty when the target's main org field
        /// applies.
        /// </summary>
        internal static bool IsAddOrgSelectorItem(Context ctx, BusinessInfo sourceInfo, BusinessInfo targetInfo,
            DefaultConvertPolicyElement defaultConvertPolicy, FieldMapElement fieldMap, BaseDataField sourceBDField, out string sourceOrgFieldKey)
        {
            sourceOrgFieldKey = String.Empty;
            // The early exits return false when the target has no main org field or the source
            // field is not multi-org base data. They also return false when there is no map or the
            // target field is not base data.
            if (targetInfo.MainOrgField == null)
                return false;
            if (!IsMultiOrgBDField(ctx, sourceBDField))
                return false;
            if (fieldMap == null)
                return false;

            var targetField = targetInfo.GetField(fieldMap.TargetFieldKey) as BaseDataField;
            if (targetField == null)
                return false;
            if (sourceBDField != null && sourceBDField.LookUpObject != null)
            {
                IMetaDataService metaService = ServiceFactory.GetMetaDataService(ctx);
                FormMetadata bdFormMeta =
                    metaService.Load(ctx, sourceBDField.LookUpObject.FormId, true) as FormMetadata;
                // The base data form's IsCanIssue value of 1 also disables filtering.
                if (bdFormMeta != null && bdFormMeta.BusinessInfo.GetForm().IsCanIssue == 1)
                {
                    // 允许下发组织基础资料不隔离
                    return false;
                }
            }

            // If the source base data has no use-org field, even after falling back to the main
            // org, filtering is needed with an empty org key.
            var useOrgFieldKey = GetBDFieldUseOrgFieldKey(sourceInfo, sourceBDField);
            if (string.IsNullOrWhiteSpace(useOrgFieldKey))
            {
                return true;
            }

            // Finds the map that fills the target field's use-org field.
            var targetOrgFieldKey = GetBDFieldUseOrgFieldKey(targetInfo, targetField);

            var orgMap = defaultConvertPolicy.FieldMaps.FirstOrDefault(
                item => StringUtils.EqualsIgnoreCase(item.TargetFieldKey, targetOrgFieldKey));

            // When that org field is not mapped from a source, the map to the target's main org
            // field is used instead. Filtering is still needed even if neither map exists.
            if (orgMap == null || String.IsNullOrWhiteSpace(orgMap.SourceFieldKey))
            {
                var mainOrgMap = defaultConvertPolicy.FieldMaps.FirstOrDefault(
                    item => StringUtils.EqualsIgnoreCase(item.TargetFieldKey, targetInfo.MainOrgField.Key));

                if (mainOrgMap != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(mainOrgMap.SourceFieldKey))
                {
                    // If the mapped org source is the same field the source base data already uses
                    // for its org, the values already match and no extra filter is added.
                    if (StringUtils.EqualsIgnoreCase(useOrgFieldKey, mainOrgMap.SourceFieldKey))
                    {
                        return false;
                    }

                    sourceOrgFieldKey = mainOrgMap.SourceFieldKey;
                }
                return true;
            }

            // The same comparison applies to a direct org map: a matching source field means no
            // filter, otherwise that field becomes the org key.
            if (StringUtils.EqualsIgnoreCase(useOrgFieldKey, orgMap.SourceFieldKey))
            {
                return false;
            }

            sourceOrgFieldKey = orgMap.SourceFieldKey;
            return true;
        }

        /// <summary>
        /// Checks the map and source field exist, then delegates to IsAddOrgSelectorItem. Only the
        /// boolean is returned and the org key output is not passed back.
        /// </summary>
        internal static bool NeedGetBDOrgValue(Context ctx, BusinessInfo sourceInfo, BusinessInfo targetInfo,
            DefaultConvertPolicyElement defaultConvertPolicy, FieldMapElement fieldMap)
        {
            if (targetInfo.MainOrgField == null)
                return false;
            if (fieldMap == null || string.IsNullOrWhiteSpace(fieldMap.SourceFieldKey))
            {
                return false;
            }
            var sourceFieldKey = fieldMap.SourceFieldKey;
            var keyItems = sourceFieldKey.Split('.');
            var rootKey = keyItems[0];
            var sourceField = sourceInfo.GetField(rootKey);
            if (sourceField == null)
                return false;
            var bdField = sourceField as BaseDataField;
            var sourceOrgFieldKey = String.Empty;
            var result = IsAddOrgSelectorItem(ctx, sourceInfo, targetInfo,
                defaultConvertPolicy,
                fieldMap, bdField, out sourceFieldKey);

            return result;
        }

        /// <summary>
        /// 取基础资料字段的使用组织字段
        /// </summary>
        /// <param name="info"></param>
        /// <param name="bdField"></param>
        /// <returns></returns>
        private static string GetBDFieldUseOrgFieldKey(BusinessInfo info, BaseDataField bdField)
        {
            // The field's own org key is kept only when the business info has that field.
            // Otherwise the main org field key is used, and the result is empty when neither
            // exists.
            var orgFieldKey = bdField.OrgFieldKey;
            if (!string.IsNullOrWhiteSpace(orgFieldKey))
            {
                var orgField = info.GetField(orgFieldKey);
                if (orgField == null)
                {
                    orgFieldKey = String.Empty;
                }
            }

            // bdField must not be null here. IsAddOrgSelectorItem ensures this, because
            // IsMultiOrgBDField returns false for null.
            if (info.MainOrgField != null && string.IsNullOrWhiteSpace(orgFieldKey))
            {
                orgFieldKey = info.MainOrgField.Key;
            }

            return orgFieldKey;
        }

        /// <summary>
        /// 取业务对象元数据的组织字段全名
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="queryInfo"></param>
        /// <param name="orgFieldKey"></param>
        /// <returns></returns>
        internal static string GetOrgFullFieldName(Context ctx, QueryInfo queryInfo, string orgFieldKey)
        {
            // Maps an org field key to its full query field name. A blank key or a key that is not
            // in the query's select fields gives an empty string.
            if (string.IsNullOrWhiteSpace(orgFieldKey))
            {
                return string.Empty;
            }
            var field = queryInfo.GetSelectField(orgFieldKey);
            if (field != null)
            {
                return field.FullFieldName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reorders query rows so they follow the order of the user's selected rows, grouped by
        /// header, entry and sub-entry keys.
        /// </summary>
        internal static DynamicObjectCollection SortSourceData(OperateOption option, ConvertRuleElement rule,
            BusinessInfo sourceBusinessInfo, string sourceEntryKey, string sourceSubEntryKey,
            Dictionary<string, string> dctFieldAlias,
            IEnumerable<ListSelectedRow> selectedRows, DynamicObjectCollection data)
        {
            bool selectByBillId = false;
            // When the "SelectByBillId" option is set, the rows keep their query order.
            option.TryGetVariableValue<bool>("SelectByBillId", out selectByBillId);
            if (selectByBillId)
            {
                return data;
            }
            // Rules with an explicit order-by policy keep their own order. Null data, one row or
            // 1000 or more rows are returned unchanged.
            if (!SortPolicyIsEmpty(rule))
                return data;
            if (data == null ||
                data.Count <= 1 || data.Count >= 1000)
                return data;

            var o = data[0];
            var rows = 0;
            var lstPos = new List<string>();
            var sortLevel = 1;
            // Builds one "header,entry,subentry" key per selected row. sortLevel grows to 2 when
            // any row names the source entry, and to 3 when any carries a sub-entry value.
            foreach (var sr in selectedRows)
            {
                var priKey = sr.PrimaryKeyValue;
                var entryPriKey = string.Empty;
                var subEntryPriKey = string.Empty;
                if (!string.IsNullOrWhiteSpace(sr.EntryEntityKey) && !string.IsNullOrWhiteSpace(sr.EntryPrimaryKeyValue))
                {
                    if (StringUtils.EqualsIgnoreCase(sr.EntryEntityKey, sourceEntryKey))
                    {
                        entryPriKey = sr.EntryPrimaryKeyValue;
                        if (sortLevel < 2)
                            sortLevel = 2;
                    }
                }
                if (!string.IsNullOrWhiteSpace(sourceSubEntryKey) &&
                    sr.FieldValues.TryGetValue(sourceSubEntryKey, out subEntryPriKey))
                {
                    if (sortLevel < 3)
                        sortLevel = 3;
                }
                // Parts that do not apply stay empty, so header 100 with entry 5 gives "100,5,".
                lstPos.Add(string.Format("{0},{1},{2}", priKey, entryPriKey, subEntryPriKey));
                rows++;
            }
            // A single selection has nothing to reorder.
            if (rows <= 1)
                return data;

            var dt = o.DynamicObjectType;
            var lstPro = new List<DynamicProperty>();
            DynamicProperty proTemp = null;
            // Collects the header key, entry alias and sub-entry alias properties. Sorting is
            // skipped unless one property is found for each level.
            if (dt.Properties.TryGetValue(sourceBusinessInfo.GetForm().PkFieldName, out proTemp))
            {
                lstPro.Add(proTemp);
            }

            if (sortLevel >= 2)
            {
                var alias = string.Empty;
                DynamicProperty pro = null;
                if (dctFieldAlias.TryGetValue(sourceEntryKey, out alias) && dt.Properties.TryGetValue(alias, out pro))
                {
                    lstPro.Add(pro);
                }
            }

            if (sortLevel >= 3)
            {
                var alias = string.Empty;
                DynamicProperty pro = null;
                if (dctFieldAlias.TryGetValue(sourceSubEntryKey, out alias) && dt.Properties.TryGetValue(alias, out pro))
                {
                    lstPro.Add(pro);
                }
            }

            if (lstPro.Count != sortLevel)
                return data;

            Dictionary<string, List<DynamicObject>> dctDatas = new Dictionary<string, List<DynamicObject>>();
            // Groups data rows by the same key format as the selection keys, keeping the query
            // order inside each group.
            foreach (var item in data)
            {
                string hPri = lstPro[0].GetValueFast(item).ToString();
                string ePri = lstPro.Count > 1 ? lstPro[1].GetValueFast(item).ToString() : string.Empty;
                string sePri = lstPro.Count > 2 ? lstPro[2].GetValueFast(item).ToString() : string.Empty;
                var rowStr = string.Format("{0},{1},{2}", hPri, ePri, sePri);
                if (!dctDatas.ContainsKey(rowStr))
                {
                    dctDatas.Add(rowStr, new List<DynamicObject>());
                }
                dctDatas[rowStr].Add(item);
            }

            var dataNew = new DynamicObjectCollection(dt);
            // Groups are added in selection order and removed as they are used, so a key selected
            // twice adds its rows once.
            foreach (var sp in lstPos)
            {
                List<DynamicObject> items = null;
                if (dctDatas.TryGetValue(sp, out items))
                {
                    foreach (var item in items)
                    {
                        dataNew.Add(item);
                    }
                    dctDatas.Remove(sp);
                }
            }
            // Rows that matched no selected key are added last, in the dictionary's enumeration
            // order.
            foreach (var sp in dctDatas)
            {
                foreach (var item in sp.Value)
                {
                    dataNew.Add(item);
                }
            }
            return dataNew;
        }

        /// <summary>
        /// Only the first order-by policy in the rule counts. The policy is empty when none exists
        /// or its order-by field is blank.
        /// </summary>
        internal static bool SortPolicyIsEmpty(ConvertRuleElement rule)
        {
            ConvertOrderByPolicyElement policy = null;
            foreach (var p in rule.Policies)
            {
                if (p is ConvertOrderByPolicyElement)
                {
                    policy = p as ConvertOrderByPolicyElement;
                    break;
                }
            }
            if (policy == null)
                return true;
            if (string.IsNullOrWhiteSpace(policy.OrderByField))
                return true;
            return false;
        }
    }
}
