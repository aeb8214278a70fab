/*
 * Shared static helpers for importing and exporting form data. They decide which fields may be
 * exported or imported, and they build and split the column and table labels ("Key#SubKey",
 * "Name(Key)", "Key(FormId)") that the other helpers later parse back. They also fetch field-level
 * view permissions through the permission service, and they pick number-to-ID maps for base data
 * fields by lookup table, organization and item-class type. Finally they read a user's saved
 * import template settings from the database. Permission lookups return empty dictionaries
 * whenever field permission is not joined for the form, and hasViewRight reads an empty dictionary
 * as full view rights.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.InputOutput.InputOutputRule;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.InputOutput
{
    internal static class InputOutputHelper
    {
        /// <summary>
        /// Compared with Form.ElementType to tell base data forms from bill forms;
        /// SeparateStrategyType is compared with Form.StrategyType in GetBizObjects.
        /// </summary>
        private const int BaseDataFormElementType = 400;
        private const int BillFormElementType = 100;
        private const int SeparateStrategyType = 2;

        /// <summary>
        /// True when the field's element type is in the NotExportElementType set, so the exporter
        /// skips that field; NotImportField applies the same check against the import set.
        /// </summary>
        internal static bool NotExportField(Field field)
        {
            return InputOutputConst.NotExportElementType.Contains(field.ElementType);
        }

        internal static bool NotImportField(Field field)
        {
            return InputOutputConst.NotImportElementType.Contains(field.ElementType);
        }

        /// <summary>
        /// Creates a fresh IdAndNumberConvertLib on each call and passes its ref result and both
        /// out values straight through.
        /// </summary>
        internal static List<NumberAndIDMap> GetIdAndNumMapList(Context ctx, InputOutputParameter parameter, Dictionary<string, RelateRowData> relateRows, ref IOperationResult result, out OrgField mainOrgField, out NumberAndIDMap orgMap)
        {
            IdAndNumberConvertLib idAndNumConvertLib = new IdAndNumberConvertLib();
            return idAndNumConvertLib.GetIdAndNumMapList(ctx, parameter, relateRows, ref result, out mainOrgField, out orgMap);
        }

        /// <summary>
        /// Returns, per object ID, the field keys the user may not view. The result is empty when
        /// field permission is not joined for the form, and hasViewRight then grants view on every
        /// field.
        /// </summary>
        internal static Dictionary<string, List<string>> GetNoViewFieldList(DynamicObject[] objects, BusinessInfo businessInfo, Context ctx)
        {
            if (!IsJoinFieldPermission(businessInfo, ctx))
            {
                // 不启用，则隐藏功能无效
                return new Dictionary<string, List<string>>();
            }

            var permissionService = ServiceHelper.GetService<IPermissionService>();
            return permissionService.GetNotAllowFieldList(ctx, GetBizObjects(ctx, objects, businessInfo), default(FieldInv));
        }

        /// <summary>
        /// Uses the same gating as GetNoViewFieldList but asks for the allowed fields with their
        /// auth results, so it also returns an empty dictionary when field permission is not
        /// joined.
        /// </summary>
        internal static Dictionary<string, List<FieldAuthResult>> GetViewFieldList(DynamicObject[] objects, BusinessInfo businessInfo, Context ctx)
        {
            if (!IsJoinFieldPermission(businessInfo, ctx))
            {
                // 不启用，则隐藏功能无效
                return new Dictionary<string, List<FieldAuthResult>>();
            }

            var permissionService = ServiceHelper.GetService<IPermissionService>();
            return permissionService.GetAllowFieldList(ctx, GetBizObjects(ctx, objects, businessInfo), default(FieldInv));
        }

        /// <summary>
        /// Loads every BOS_BillType record whose FBillFormID equals formID, so the result lists the
        /// bill types defined for that form.
        /// </summary>
        internal static DynamicObject[] GetBillTypeDetailValue(Context ctx, string formID)
        {
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            try
            {
                //获取基础资料元数据
                FormMetadata formMetadata = metaDataService.Load(ctx, "BOS_BillType", true) as FormMetadata;

                QueryBuilderParemeter para = new QueryBuilderParemeter();
                para.FormId = "BOS_BillType";
                // A null formID becomes an empty string, and each single quote is doubled so the
                // value stays inside the SQL literal; for example O'K becomes FBillFormID='O''K'.
                para.FilterClauseWihtKey = string.Format("FBillFormID='{0}'", (formID ?? string.Empty).Replace("'", "''"));
                return viewService.Load(ctx, formMetadata.BusinessInfo.GetDynamicObjectType(), para);
            }
            finally
            {
                // Both services are closed in the finally block, so they are released even when
                // Load throws.
                ServiceFactory.CloseService(viewService);
                ServiceFactory.CloseService(metaDataService);
            }
        }

        /// <summary>
        /// Starts from false. An empty dictionary grants view. If id is non-blank and present, a
        /// null key list grants view, and otherwise the field is hidden when its key is listed.
        /// Example with {"100":["FName"]}: FName on "100" gives false, FNumber on "100" gives true,
        /// and any field on "200" gives false.
        /// </summary>
        internal static bool hasViewRight(Dictionary<string, List<string>> noViewFieldList, Field field, string id)
        {
            bool hasViewRight = false;
            if (noViewFieldList.Count == 0)
            {
                hasViewRight = true;
            }
            List<string> fieldKeys;
            if (!string.IsNullOrWhiteSpace(id) && noViewFieldList.TryGetValue(id, out fieldKeys))
            {
                if (fieldKeys == null)
                {
                    hasViewRight = true;
                }
                else
                {
                    hasViewRight = !fieldKeys.Contains(field.Key);
                }
            }
            return hasViewRight;
        }

        //初始化辅助属性的基础资料字段对应的值列表
        internal static Dictionary<Field, DynamicObject[]> InitFlexMap(BusinessInfo businessInfo, Context ctx)
        {
            // Maps each RelatedFlexGroupField that is must-input or template-controlled to all
            // records of its related flex form. The empty filter loads every row, and Add throws
            // if the same field appears twice.
            Dictionary<Field, DynamicObject[]> flexMap = new Dictionary<Field, DynamicObject[]>();
            IEnumerable<RelatedFlexGroupField> relatedFlexGroupList = from p in businessInfo.GetFieldList()
                where p is RelatedFlexGroupField && (p.IsMustInput() || p.IsExportFieldTemplateControl())
                select p as RelatedFlexGroupField;
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            foreach (RelatedFlexGroupField entryField in relatedFlexGroupList)
            {
                QueryBuilderParemeter para = new QueryBuilderParemeter();
                para.FormId = entryField.RelateFlexBusinessInfo.GetForm().Id;
                para.FilterClauseWihtKey = "";

                DynamicObject[] viewobjects =
                    viewService.Load(ctx, entryField.RelateFlexBusinessInfo.GetDynamicObjectType(), para);

                flexMap.Add(entryField, viewobjects);
            }

            return flexMap;
        }

        /// <summary>
        /// Returns a new rule for AddOne or Convert; any other BuildType yields null, so callers
        /// must check the result.
        /// </summary>
        internal static InputOutputRule.AbstractBuildRole GetBuildRole(BuildType buildType)
        {
            InputOutputRule.AbstractBuildRole result = null;
            switch (buildType)
            {
                case BuildType.AddOne:
                    result = new InputOutputRule.AddOneBuildRole();
                    break;
                case BuildType.Convert:
                    result = new InputOutputRule.ConvertBuildRole();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads consecutive "flexKey#subKey" columns starting at index and returns a map of
        /// sub-field to non-blank value. At the first column whose prefix is not field.Key, index
        /// is stepped back one, so a caller that increments afterwards lands on that column.
        /// </summary>
        internal static Dictionary<Field, string> InitFlexMap(Field field, ref int index, DataRow row,
            BusinessInfo flexInfo)
        {
            Dictionary<Field, string> flexMap = new Dictionary<Field, string>();
            //初始化辅助属性的基础资料字段对应的值列表
            int _current = 0;
            while (index < row.Table.Columns.Count)
            {
                // Caps the loop at the column count plus one pass, whatever happens to index.
                if (_current > row.Table.Columns.Count)
                {
                    break;
                }
                _current++;
                string colName = row.Table.Columns[index].ColumnName;
                string[] names = colName.Split(new char[] {'#'});
                string key = names[0];
                if (!string.Equals(key, field.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: index 3 with columns 3 "FAux#FSize" and 4 "FBill". Column 3 is read
                    // and index moves to 4. Column 4 does not match FAux, so index returns to 3
                    // and the loop ends.
                    index--;
                    break;
                }
                string actuallyFieldKey = names[1];
                Field actuallyField = flexInfo.GetField(actuallyFieldKey);
                if (actuallyField == null)
                {
                    // Sub-keys that flexInfo does not know are skipped one column at a time, and
                    // no value is stored for them.
                    index++;
                    continue;
                }
                if (actuallyField is BaseDataField)
                {
                    // A base data sub-field takes two columns, so index jumps past both; every
                    // other sub-field takes one.
                    index = index + 2;
                }
                else
                {
                    index++;
                }
                // The value is read from the name rebuilt by GetFlexColumnName, not from the
                // column at the old index. Blank values are left out, so the map holds only filled
                // sub-fields.
                string value = Convert.ToString(row[GetFlexColumnName(field, actuallyField)]);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    flexMap.Add(actuallyField, value);
                }
            }
            return flexMap;
        }

        #region 导出列标识


        /// <summary>
        /// Builds the export label "Key(FormId)"; entity key FEntity on form F1 gives
        /// "FEntity(F1)". GetEntryName accepts this shape.
        /// </summary>
        internal static string GetEntityColName(string strFormId, Entity entity)
        {
            return string.Format("{0}({1})", entity.Key, strFormId);
        }

        /// <summary>
        /// Builds the two-part flex label "flexKey#relatedKey", the same shape InitFlexMap reads
        /// back.
        /// </summary>
        internal static string GetFlexColumnName(Field flexfield, Field relationfield)
        {
            return string.Format("{0}#{1}", flexfield.Key, relationfield.Key);
        }

        #endregion 导出列标识

        #region 从导出列标识还原

        /// <summary>
        /// Builds the sheet label "Name(Key)", which GetEntityKeyFromTableName splits back into the
        /// key.
        /// </summary>
        internal static string GetTableName(Entity entity)
        {
            return string.Format("{0}({1})", entity.Name, entity.Key);
        }

        internal static string GetEntityKeyFromTableName(string tableName)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableName))
            {
                return tableName;
            }

            // Splitting "Order Entry(FEntity)" on both parentheses gives ["Order
            // Entry","FEntity",""], so names[1] is the key. A name without parentheses is returned
            // unchanged.
            string[] names = tableName.Split(new char[] {'(', ')'});
            if (names.Length > 1)
            {
                return names[1];
            }
            return tableName;
        }

        /// <summary>
        /// Accepts a plain entity key or a "Key(FormId)" label, takes the part before '(', and
        /// returns that entity's display name. Null or empty input is returned as it was.
        /// </summary>
        internal static string GetEntryName(BusinessInfo businessInfo, string strKey)
        {
            if (StringUtils.IsEmpty(strKey))
            {
                return strKey;
            }
            string[] name = strKey.Split(new char[] {'(', ')'});
            if (name.Length <= 1)
            {
                return businessInfo.GetEntity(strKey).Name;
            }
            return businessInfo.GetEntity(name[0]).Name;
        }

        internal static string GetFieldKey(string colName)
        {
            // Returns the part before the first '#', so "FAux#FColor" and "FAux#FColor#x" both
            // give "FAux"; a name without '#' comes back whole.
            return colName.Split(new char[] {'#'})[0];
        }
        #endregion

        //获取助记码的列名
        internal static string GetColumnName(Field field, string assistName)
        {
            return string.Format("{0}#{1}", field.Key, assistName);
        }

        /// <summary>
        /// A blank assistName gives the same "flexKey#relatedKey" as the two-argument overload;
        /// otherwise it appends a third part, as in "FAux#FColor#x".
        /// </summary>
        internal static string GetFlexColumnName(Field flexfield, Field relationField, string assistName = null)
        {
            string name = "";
            if (string.IsNullOrWhiteSpace(assistName))
            {
                name = string.Format("{0}#{1}", flexfield.Key, relationField.Key);
            }
            else
            {
                name = string.Format("{0}#{1}#{2}", flexfield.Key, relationField.Key, assistName);
            }
            return name;
        }

        //添加错误提示
        internal static void AddErrOperationResult(String msg, string keyWord, IOperationResult result)
        {
            // Appends a failed, normal-type entry with the message and the keyword as its name. It
            // does not throw, so the caller decides whether to go on.
            OperateResultCollection resultList = result.OperateResult;
            OperateResult operateResult = new OperateResult();
            operateResult.Message = msg;
            operateResult.Name = keyWord;
            operateResult.MessageType = MessageType.Normal;

            operateResult.SuccessStatus = false;
            resultList.Add(operateResult);
        }

        internal static DynamicObject[] GetAllowDefineOrgList(BusinessInfo businessInfo, Context ctx)
        {
            IOrganizationService srv = ServiceHelper.GetService<IOrganizationService>();
            // Asks the organization service which organizations the current user may create this
            // form's data in; the third argument is passed as it stands.
            return srv.GetCreateOrg(ctx, businessInfo.GetForm().Id, "fce8b1aca2144beeb3c6655eaf78bc34");
        }

        /// <summary>
        /// Resolves the number-to-ID map for a base data field. For an item-class field, the item
        /// type form ID is found first. On failure an error is recorded and null is returned, and
        /// itemValue is left untouched. Otherwise itemValue receives the item type, which is null
        /// for other fields.
        /// </summary>
        internal static NumberAndIDMap GetIdAndNumMap(BusinessInfo businessInfo,
            BaseDataField baseDataField, List<NumberAndIDMap> NumAndIDMapList, RelateRowData relateRow, long? useOrgId, IOperationResult result, ref string itemValue)
        {
            string errMsg = "";
            string tableName = relateRow.Row.Table.TableName;
            string identify = Convert.ToString(relateRow.Row[0]);
            string localItemValue = null;
            if (baseDataField is ItemClassField)
            {
                var itemClassField = baseDataField as ItemClassField;
                localItemValue = GetItemClassType(businessInfo, itemClassField, relateRow, ref errMsg);
                if (!string.IsNullOrWhiteSpace(errMsg))
                {
                    AddErrOperationResult(errMsg, ResManager.LoadKDString("多类别基础资料", "002002030007774", SubSystemType.BOS), result);
                    return null;
                }
            }

            bool isOrgSeprStrategyType = BaseDataField.CheckOrgSeprStrategyType(baseDataField.LookUpObject.StrategyType);
            NumberAndIDMap convertedValue = null;
            if (isOrgSeprStrategyType)
            {
                // With organization-separated lookup data, the map must also match useOrgId. The
                // comparison is on long?, so a null useOrgId matches only maps whose OrgId is
                // null. The first match wins.
                convertedValue = NumAndIDMapList.Where(p => p.TableName.EqualsIgnoreCase(baseDataField.LookUpObject.TableName) && p.OrgId == useOrgId && p.ItemTypeValue.EqualsIgnoreCase(localItemValue)).FirstOrDefault();
            }
            else
            {
                // Shared lookup data ignores the organization and matches on lookup table and item
                // type only.
                convertedValue = NumAndIDMapList.Where(p => p.TableName.EqualsIgnoreCase(baseDataField.LookUpObject.TableName) && p.ItemTypeValue.EqualsIgnoreCase(localItemValue)).FirstOrDefault();
            }
            itemValue = localItemValue;
            return convertedValue;
        }

        /// <summary>
        /// Does the same lookup keyed on mainOrgId, but a failed item-type resolution only returns
        /// null and records nothing.
        /// </summary>
        internal static NumberAndIDMap GetIdAndNumMap(BusinessInfo businessInfo,
            BaseDataField baseDataField, List<NumberAndIDMap> NumAndIDMapList, RelateRowData relateRow, long? mainOrgId)
        {
            string errMsg = "";
            string tableName = relateRow.Row.Table.TableName;
            string itemValue = null;
            if (baseDataField is ItemClassField)
            {
                var itemClassField = baseDataField as ItemClassField;
                itemValue = GetItemClassType(businessInfo, itemClassField, relateRow, ref errMsg);
                if (!string.IsNullOrWhiteSpace(errMsg))
                {
                    return null;
                }
            }

            bool isOrgSeprStrategyType = BaseDataField.CheckOrgSeprStrategyType(baseDataField.LookUpObject.StrategyType);
            NumberAndIDMap convertedValue = null;
            if (isOrgSeprStrategyType)
            {
                convertedValue = NumAndIDMapList.Where(p => p.TableName.EqualsIgnoreCase(baseDataField.LookUpObject.TableName) && p.OrgId == mainOrgId && p.ItemTypeValue.EqualsIgnoreCase(itemValue)).FirstOrDefault();
            }
            else
            {
                convertedValue = NumAndIDMapList.Where(p => p.TableName.EqualsIgnoreCase(baseDataField.LookUpObject.TableName) && p.ItemTypeValue.EqualsIgnoreCase(itemValue)).FirstOrDefault();
            }
            return convertedValue;
        }

        /// <summary>
        /// For base data forms it prefers the field named by UseOrgFieldKey, which gives null if
        /// that field is not an OrgField, and it falls back to MainOrgField when the key is blank.
        /// Every other form uses MainOrgField.
        /// </summary>
        internal static OrgField GetMainOrg(BusinessInfo Info)
        {
            Form form = Info.GetForm();
            OrgField orgField = null;
            if (form.ElementType == BaseDataFormElementType)
            {
                string useOrgFieldKey = form.UseOrgFieldKey;
                if (!string.IsNullOrWhiteSpace(useOrgFieldKey))
                {
                    orgField = Info.GetField(useOrgFieldKey) as OrgField;
                }
                else
                {
                    orgField = Info.MainOrgField;
                }
            }
            else
            {
                orgField = Info.MainOrgField;
            }
            return orgField;
        }

        internal static bool TryGetColValueWithParent(BusinessInfo businessInfo, RelateRowData relateRow, string colName, out string colValue)
        {
            colValue = null;
            // Checks the row itself first, then each parent up the chain, and stops at the first
            // table that has the column. A found value may still be empty.
            for (RelateRowData current = relateRow; current != null; current = current.Parent)
            {
                //Row代表的是当前待导入模板的行数据。
                if (current.Row.Table.Columns.Contains(colName))
                {
                    colValue = Convert.ToString(current.Row[colName]);
                    return true;
                }
                // At the row of the first entity in businessInfo, it also searches that row's
                // other child rows, skipping children of the starting row's entry, before moving
                // on to further parents.
                if (current.EntryKey.EqualsIgnoreCase(businessInfo.Entrys[0].Key)) //当行的小类别值一定是直接从数据库获取，不需要将主实体同一行数据存储于内存
                {
                    foreach (RelateRowData item in current.ChildRows)
                    {
                        if (!item.EntryKey.EqualsIgnoreCase(relateRow.EntryKey))
                        {
                            if (item.Row.Table.Columns.Contains(colName))
                            {
                                colValue = Convert.ToString(item.Row[colName]);
                                return true;
                            }
                        }

                    }
                }
            }
            // No table in the chain has the column; colValue stays null.
            return false;
        }

        /// <summary>
        /// Asks the permission service whether field-level permission applies to this form ID.
        /// </summary>
        private static bool IsJoinFieldPermission(BusinessInfo businessInfo, Context ctx)
        {
            var obj = new BusinessObject
            {
                Id = businessInfo.GetForm().Id
            };
            var permissionService = ServiceHelper.GetService<IPermissionService>();
            return permissionService.IsJoinFieldPermission(ctx, obj);
        }

        /// <summary>
        /// Builds one permission query object per record. With no records it builds a single object
        /// with an empty pkId, so permission is judged for the form as a whole.
        /// </summary>
        private static List<BusinessObject> GetBizObjects(Context ctx, DynamicObject[] objects, BusinessInfo businessInfo)
        {
            var form = businessInfo.GetForm();
            var result = new List<BusinessObject>();
            if (objects.Length == 0)
            {
                var bo = new BusinessObject
                {
                    Id = form.Id,
                    pkId = "",
                    PermissionControl = form.SupportPermissionControl,
                    UserId = ctx.UserId
                };
                result.Add(bo);
                return result;
            }
            string orgFieldKey = GetOrgFieldKey(businessInfo);
            bool isMyAbility = true;
            // Base data forms whose strategy is not SeparateStrategyType get no organization in
            // their query objects, nor do forms with no organization field key.
            if (businessInfo.GetForm().ElementType == BaseDataFormElementType
                && businessInfo.GetForm().StrategyType != SeparateStrategyType)
            {
                isMyAbility = false;
            }
            if (string.IsNullOrEmpty(orgFieldKey) || !isMyAbility)
            {
                foreach (var ent in objects)
                {
                    var bo = new BusinessObject
                    {
                        Id = form.Id,
                        pkId = ent["Id"].ToString(),
                        PermissionControl = form.SupportPermissionControl,
                        UserId = ctx.UserId
                    };
                    result.Add(bo);
                }
                return result;
            }
            string propName = businessInfo.GetField(orgFieldKey).PropertyName;
            foreach (var ent in objects)
            {
                var bo = new BusinessObject
                {
                    Id = form.Id,
                    pkId = ent["Id"].ToString(),
                    PermissionControl = form.SupportPermissionControl,
                    UserId = ctx.UserId
                };
                // Adds the organization only when the reference property is set, reading its ID
                // from the companion "{prop}_Id" property; property Org gives Org_Id.
                if (ent[propName] != null)
                {
                    bo.OrgFieldAndValue.Add(orgFieldKey, Convert.ToInt64(ent[string.Format("{0}_Id", propName)]));
                }
                result.Add(bo);
            }
            return result;
        }

        /// <summary>
        /// Base data forms use UseOrgFieldKey and bill forms use the main organization key. Other
        /// form types, or a bill form without a main organization field, yield an empty string,
        /// which GetBizObjects treats as having no organization.
        /// </summary>
        private static string GetOrgFieldKey(BusinessInfo businessInfo)
        {
            string orgFieldKey = string.Empty;
            if (businessInfo.GetForm().ElementType == BaseDataFormElementType)
            {
                orgFieldKey = businessInfo.GetForm().UseOrgFieldKey;
            }
            else if (businessInfo.GetForm().ElementType == BillFormElementType)
            {
                if (businessInfo.MainOrgField != null)
                {
                    orgFieldKey = businessInfo.MainOrgField.Key;
                }
            }
            return orgFieldKey;
        }

        private static string GetItemClassType(BusinessInfo businessInfo,
            ItemClassField itemClassField, RelateRowData relateRow, ref string errMsg)
        {
            // errMsg is reset first, so callers can read a non-blank errMsg as failure; every
            // error branch sets it and returns null.
            errMsg = "";
            string itemTypeFormId = null;

            string tableName = relateRow.Row.Table.TableName;
            string identify = Convert.ToString(relateRow.Row[0]);

            //关联的小类类别控制字段
            var itemTypeTypeField = itemClassField.ControlField as ItemClassTypeField;
            if (itemTypeTypeField == null)
            {
                errMsg = MessageFormat.NoControlFieldMsg(tableName, identify, itemClassField.Key);
                return null;
            }

            //小类字段值
            string itemTypeName = null;
            // The category value may come from the current row, a parent or a header sibling row,
            // found through TryGetColValueWithParent.
            if (!TryGetColValueWithParent(businessInfo, relateRow, itemTypeTypeField.Key, out itemTypeName))
            {
                errMsg = String.Format(ResManager.LoadKDString("{0}的类别列({1})在实体({2})中未找到", "002002030007777", SubSystemType.BOS), itemClassField.Name.ToString(),
                     itemTypeTypeField.Name.ToString(), GetTableName(itemTypeTypeField.Entity));
                return null;
            }
            if (string.IsNullOrWhiteSpace(itemTypeName))
            {
                errMsg = String.Format(ResManager.LoadKDString("{0}的类别列({1})不允许为空", "002002030007780", SubSystemType.BOS), itemClassField.Name.ToString(), itemTypeTypeField.Name);
                return null;
            }

            //小类类别名称是否存在小类内码列表
            var list = itemTypeTypeField.LookUpObjectList.Where(p => p.Name.EqualsIgnoreCase(itemTypeName)).Select(p => p.FormId);
            itemTypeFormId = list.FirstOrDefault();

            if (string.IsNullOrWhiteSpace(itemTypeFormId))
            {
                errMsg = String.Format(ResManager.LoadKDString("{0}的类别({1}的值{2})超出可选范围", "002002030007783", SubSystemType.BOS),
                    itemClassField.Name.ToString(), itemTypeTypeField.Name, itemTypeName);
                return null;
            }
            return itemTypeFormId;
        }

        internal static object GetUserConfigData(Context ctx, string parentFormID)
        {
            long userId = ctx.UserId;
            // TOP 1 with no ORDER BY returns one arbitrary row when the user saved several
            // settings for the form. Both values are bound as parameters.
            string checkStr = "SELECT TOP 1 FCONFIGDATA FROM T_BAS_IMPORTTEMPLATESETS WHERE FFORMID = @FFORMID AND FCREATORID = @FCREATORID";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FFORMID", KDDbType.String, parentFormID));
            paramList.Add(new SqlParam("@FCREATORID", KDDbType.Int64, userId));
            object obj = DBUtils.ExecuteScalar(ctx, checkStr, paramList);
            // A found row is deserialized from JSON into a JSONObject; otherwise the null from
            // ExecuteScalar is returned.
            if (obj != null)
            {
                string jsonStr = obj.ToString();
                JSONObject jsObj = new JSONObject();
                jsObj = KDObjectConverter.DeserializeObject<JSONObject>(jsonStr);
                return jsObj;
            }
            return obj;
        }
    }
}
