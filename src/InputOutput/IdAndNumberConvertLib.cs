/*
 * Resolves the numbers typed into import sheets for base-data fields into loaded data objects.
 * GetIdAndNumMapList first checks that the main organization column is present and loads every
 * organization into orgMap. It then walks the related rows recursively and collects each sheet
 * number into a NumberAndIDMap. Each map describes one lookup table and one using organization.
 * The distinct (table, number) pairs are written to an indexed session temp table. Each map then
 * queries its lookup table through that table and puts the matched objects into
 * NumberAndKeyRelation. Errors build up in result, and any recorded error makes the entry point
 * return null.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.InputOutput
{
    class IdAndNumberConvertLib
    {
        /// <summary>
        /// Returns null when the main organization column is missing or when result holds any entry
        /// after collection, including entries that were already there before this call. Otherwise
        /// it returns the resolved maps with orgMap appended last, so callers can reach
        /// organizations and base data from one list.
        /// </summary>
        internal List<NumberAndIDMap> GetIdAndNumMapList(Context ctx, InputOutputParameter parameter, Dictionary<string, RelateRowData> relateRows, ref IOperationResult result, out OrgField mainOrgField, out NumberAndIDMap orgMap)
        {
            // The out parameter must be assigned before the early return below.
            orgMap = null;

            if (!MainOrgFieldIsExists(parameter, out mainOrgField, ref result))
            {
                return null;
            }
            List<NumberAndIDMap> maplist = null;
            // The org map is built before collecting numbers because GetOrgId turns the
            // organization numbers in each row into ids by looking them up here.
            orgMap = this.InitOrgMap(ctx, parameter.Info);
            maplist = this.InitMapOnlyNumber(ctx, parameter, orgMap, mainOrgField, relateRows, ref result);
            if (result.OperateResult.Count > 0)
            {
                return null;
            }
            // The temp table lives inside a session scope. It is dropped once FillIDAndNumMapData
            // has read from it.
            using (SessionScope scope = new SessionScope())
            {
                string templateTableName = DBUtils.CreateSessionTemplateTable(ctx, "TM_BOS_IMPORTNUMBERMAP", "(ftableName varchar(32) DEFAULT('') NOT NULL,fnumber nvarchar(255) DEFAULT('') NOT NULL)");
                InitTemplateTable(ctx, templateTableName, maplist);
                this.FillIDAndNumMapData(ctx, templateTableName, ref maplist);
                DBUtils.DropSessionTemplateTable(ctx, templateTableName);
            }
            if (orgMap != null)
            {
                maplist.Add(orgMap);
            }
            return maplist;
        }

        /// <summary>
        /// Works out the field keys per entity once. For each top-level row it turns the main
        /// organization number in that row into an id. The id is null if the column is absent, the
        /// cell is blank or the number is unknown. That id is stored on the shared wrapper before
        /// the recursive walk.
        /// </summary>
        private List<NumberAndIDMap> InitMapOnlyNumber(Context ctx, InputOutputParameter parameter, NumberAndIDMap orgMap, OrgField mainOrgField, Dictionary<string, RelateRowData> relateRows, ref IOperationResult result)
        {
            List<NumberAndIDMap> maplist = new List<NumberAndIDMap>();
            BusinessInfo businessInfo = parameter.Info;
            Dictionary<Entity, List<string>> entityBaseDataList = this.GetBaseDataList(businessInfo);
            BuildIdAndNumMapWrapper wrapper = new BuildIdAndNumMapWrapper
            {
                BaseDataDic = entityBaseDataList,
                Info = businessInfo,
                NumAndIDMapList = maplist,
            };
            foreach (string entryKey in relateRows.Keys)
            {
                var relateRow = relateRows[entryKey];
                long? mainOrgValue = null;
                // mainOrgField is null when the form has no main organization. Every base-data
                // lookup then gets a null main organization id.
                if (mainOrgField != null && relateRow.Row.Table.Columns.Contains(mainOrgField.Key))
                {
                    var tempMainOrgNum = Convert.ToString(relateRow.Row[mainOrgField.Key]);
                    mainOrgValue = GetOrgId(orgMap, tempMainOrgNum);
                }
                wrapper.MainOrgValue = mainOrgValue;
                this.InitMapOnlyNumberEachRow(wrapper, relateRow, orgMap, mainOrgField, ref result);
            }
            return maplist;
        }

        /// <summary>
        /// Child rows reuse wrapper.MainOrgValue unchanged, because only the outer loop sets it. A
        /// child row is therefore resolved under its top-level row's main organization.
        /// </summary>
        private void InitMapOnlyNumberEachRow(BuildIdAndNumMapWrapper wrapper, RelateRowData relateRow, NumberAndIDMap orgMap, OrgField mainOrgField, ref IOperationResult result)
        {
            List<string> entityBaseDataList = null;
            BusinessInfo businessInfo = wrapper.Info;
            long? mainOrgValue = wrapper.MainOrgValue;
            List<NumberAndIDMap> maplist = wrapper.NumAndIDMapList;
            Entity entity = businessInfo.GetEntity(relateRow.EntryKey);
            // Entities with no qualifying field are absent from the dictionary. Their rows add no
            // numbers, but their child rows are still visited.
            if (wrapper.BaseDataDic.TryGetValue(entity, out entityBaseDataList))
            {
                foreach (var key in entityBaseDataList)
                {
                    var baseDataField = businessInfo.GetField(key) as BaseDataField;
                    this.AddNumberToBaseDataMap(businessInfo, relateRow, baseDataField, orgMap, mainOrgField, mainOrgValue, ref maplist, ref result);
                }
            }

            foreach (RelateRowData childRow in relateRow.ChildRows)
            {
                this.InitMapOnlyNumberEachRow(wrapper, childRow, orgMap, mainOrgField, ref result);
            }
        }

        /// <summary>
        /// Maps each entry entity to the keys of its importable base-data fields. Entities with
        /// none are left out, so lookups can use TryGetValue.
        /// </summary>
        private Dictionary<Entity, List<string>> GetBaseDataList(BusinessInfo businessInfo)
        {
            Dictionary<Entity, List<string>> dicBaseData = new Dictionary<Entity, List<string>>();
            foreach (Entity entity in businessInfo.Entrys)
            {
                var list = entity.Fields.Where(p => IsImportBaseDataField(p)).Select(p => p.Key).ToList();
                if (list.Count > 0)
                {
                    dicBaseData.Add(entity, list);
                }
            }
            return dicBaseData;
        }

        /// <summary>
        /// Organization fields are excluded because they are resolved through the separate org map.
        /// Other base-data fields qualify only if they are import-controlled or must be filled in.
        /// </summary>
        private bool IsImportBaseDataField(Field field)
        {
            if (!(field is BaseDataField))
            {
                return false;
            }
            if (field is OrgField)
            {
                return false;
            }
            if (field.IsImportFieldControl())
            {
                return true;
            }
            if (field.IsMustInput())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers one cell's number against the map for its lookup table and organization. It
        /// returns null and adds nothing when the column is absent or the cell is blank. It records
        /// an error and returns null when the lookup has no table name or the field has no number
        /// property.
        /// </summary>
        private NumberAndIDMap AddNumberToBaseDataMap(BusinessInfo businessInfo, RelateRowData relateRow, BaseDataField baseDataField, NumberAndIDMap orgMap, OrgField mainOrgField, long? mainOrgId, ref List<NumberAndIDMap> mapList, ref IOperationResult result)
        {
            string key = baseDataField.Key;
            DataRow row = relateRow.Row;
            if (!row.Table.Columns.Contains(key))
            {
                return null;
            }
            string number = row[key].ToString();
            // The first column's value is used only to identify the row in error messages.
            string numStr = Convert.ToString(row[0]);
            string sheetName = row.Table.TableName;
            string errMsg = "";

            if (string.IsNullOrWhiteSpace(number))
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(baseDataField.LookUpObject.TableName))
            {
                errMsg = MessageFormat.NoFindMathTableMsg(sheetName, numStr, baseDataField.Key);
                InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料", "002002030007762", SubSystemType.BASE), result);
                return null;
            }
            if (baseDataField.NumberProperty == null)
            {
                errMsg = MessageFormat.NoNumberPropertyMsg(sheetName, numStr, baseDataField.Key);
                InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料", "002002030007762", SubSystemType.BASE), result);
                return null;
            }
            var orgId = GetBaseDataUseOrgId(businessInfo, relateRow, baseDataField, orgMap, mainOrgField, mainOrgId, ref result);

            // GetBaseDataUseOrgId may have recorded an error. In that case no number is registered
            // for this cell.
            if (result.OperateResult.Count > 0)
            {
                return null;
            }
            string itemTypeValue = null;
            var idAndNumMap = InputOutputHelper.GetIdAndNumMap(
                businessInfo, baseDataField, mapList, relateRow, orgId, result, ref itemTypeValue);

            // When no existing map is returned, a new one is built from the lookup object's
            // metadata and carries the resolved organization id.
            if (idAndNumMap == null)
            {
                idAndNumMap = new NumberAndIDMap
                {
                    IsOrgControl = BaseDataField.CheckOrgSeprStrategyType(baseDataField.LookUpObject.StrategyType),
                    OrgFieldKey = baseDataField.LookUpObject.OrgFieldName,
                    TableName = baseDataField.LookUpObject.TableName,
                    baseObjtType = baseDataField.RefFormDynamicObjectType,
                    IDFieldKey = baseDataField.LookUpObject.PkFieldName,
                    ItemTypeValue = itemTypeValue,
                    NumberProperty = baseDataField.NumberProperty,
                    NumberFieldKey = baseDataField.LookUpObject.NumberFieldName,
                    OrgId = orgId,
                };
                // A null value means the number is not yet resolved. FillIDAndNumMapData later
                // replaces it with the matched object, and numbers with no match stay null.
                idAndNumMap.NumberAndKeyRelation.Add(number, null);
                mapList.Add(idAndNumMap);
            }
            else
            {
                // The same number met again in a later row is kept only once per map.
                if (!idAndNumMap.NumberAndKeyRelation.ContainsKey(number))
                {
                    idAndNumMap.NumberAndKeyRelation.Add(number, null);
                }
            }
            return idAndNumMap;
        }

        /// <summary>
        /// The index is created straight away in BuildTemplateTableIndexSql. The batched inserts
        /// therefore run against a table that is already indexed.
        /// </summary>
        private void InitTemplateTable(Context ctx, string tmTableName, List<NumberAndIDMap> NumAndIDMapList)
        {
            List<SqlObject> sqlList = new List<SqlObject>();

            this.BuildTemplateTableInsetSql(NumAndIDMapList, tmTableName, sqlList);
            this.BuildTemplateTableIndexSql(ctx, sqlList, tmTableName);
            DBUtils.ExecuteBatch(ctx, sqlList);
        }

        private void BuildTemplateTableIndexSql(Context ctx, List<SqlObject> sqlList, string tableName)
        {
            // The name is cut to its first 30 characters. For example, a 28-character table name
            // gives "Idx_" plus 28 = 32 characters, which is shortened to 30.
            string indexName = string.Format("Idx_{0}", tableName);
            if (indexName.Length > 30)
            {
                indexName = indexName.Substring(0, 30);
            }
            string indexSql = string.Format("create index {0} on {1} (ftableName ASC,fnumber ASC)", indexName, tableName);
            DBUtils.CreateSessionTemplateTableIndex(ctx, indexSql);
        }

        private void BuildTemplateTableInsetSql(List<NumberAndIDMap> mapList, string tableName, List<SqlObject> sqlList)
        {
            HashSet<string> addedRows = new HashSet<string>();
            foreach (var numAndIDmap in mapList)
            {
                var numAndKeyRelation = numAndIDmap.NumberAndKeyRelation;
                foreach (string number in numAndKeyRelation.Keys)
                {
                    var insertSql = string.Format("Insert Into {0} (ftableName,fnumber) values(@FTABLENAME,@FNUMBER)", tableName);
                    if (addedRows.Add((numAndIDmap.TableName ?? string.Empty) + "\u0001" + number))
                    {
                        List<SqlParam> paramList = new List<SqlParam>();
                        paramList.Add(new SqlParam("@FTABLENAME", KDDbType.String, numAndIDmap.TableName ?? string.Empty));
                        paramList.Add(new SqlParam("@FNUMBER", KDDbType.String, number));
                        sqlList.Add(new SqlObject(insertSql, paramList));
                    }
                }
            }
        }

        private void BuildCreatTemplateTableSql(List<SqlObject> sqlList, String tableName)
        {
            string createTableSql = string.Format("create table {0} (ftableName varchar(32) DEFAULT('') NOT NULL,fnumber nvarchar(255) DEFAULT('') NOT NULL)", tableName);
            sqlList.Add(new SqlObject(createTableSql, new List<SqlParam>()));
        }


        private void DeleteTemplateTable(string templateTableName, Context ctx)
        {
            TemporaryTableUtil.DeleteTemporaryTableName(ctx, new string[] { templateTableName });
        }

        /// <summary>
        /// For each map it builds a subquery that selects lookup ids by joining the lookup table to
        /// the temp rows tagged with that table's name. It then loads the full objects through the
        /// data manager and stores each one under the value of its number property.
        /// </summary>
        private void FillIDAndNumMapData(Context ctx, string templateTableName, ref List<NumberAndIDMap> mapList)
        {
            foreach (var map in mapList)
            {
                IDbDriver idbDriver = new OLEDbDriver(ctx);
                IDataManager dataManager = DataManagerUtils.GetDataManager((IDataEntityType)map.baseObjtType, idbDriver, (OperateOption)null);

                string queryTemplate =
               string.Format("select {2}.{0} from {1} inner join {2}  On {1}.fnumber = {2}.{3} where {1}.ftableName = '{2}'", map.IDFieldKey, templateTableName, map.TableName, map.NumberFieldKey);

                // Organization-separated lookups are limited to the map's OrgId, or to the current
                // organization when OrgId is null. For example, a null OrgId with current
                // organization 100001 adds "and table.orgfield=100001".
                if (map.IsOrgControl)
                {
                    long organizationId = ctx.CurrentOrganizationInfo.ID;
                    if (map.OrgId != null)
                    {
                        organizationId = Convert.ToInt64(map.OrgId);
                    }
                    queryTemplate = string.Format("{0} and {1}.{2}={3}", queryTemplate, map.TableName, map.OrgFieldKey, organizationId);
                }

                // ItemTypeValue further limits the match to rows whose FFORMID equals it.
                if (!string.IsNullOrWhiteSpace(map.ItemTypeValue))
                {
                    queryTemplate = string.Format("{0} and {1}.FFORMID = '{2}'", queryTemplate, map.TableName, map.ItemTypeValue);
                }
                string fitler = string.Format("{2}.{0} in ({1})", map.IDFieldKey, queryTemplate, map.TableName);

                IList results = dataManager.Select(fitler, (OperateOption)null);
                foreach (DynamicObject dynamicObject in results)
                {
                    // Each result is keyed by its own number. Only numbers present in the temp
                    // table can match, so this fills the null entries added during collection.
                    map.NumberAndKeyRelation[dynamicObject[map.NumberProperty.PropertyName].ToString()] = dynamicObject;
                }

                // For user lookups a second pass matches the sheet text against FNAME. It only
                // fills entries still null after the number pass, so a match by number wins over a
                // match by name.
                if (map.baseObjtType.ToString().Equals("User", StringComparison.OrdinalIgnoreCase))
                {
                    queryTemplate =
                       string.Format("select {2}.{0} from {1} inner join {2}  On {1}.fnumber = {2}.{3} where {1}.ftableName = '{2}'", map.IDFieldKey, templateTableName, map.TableName, "FNAME");
                    fitler = string.Format("{2}.{0} in ({1})", map.IDFieldKey, queryTemplate, map.TableName);
                    results = dataManager.Select(fitler, (OperateOption)null);
                    foreach (DynamicObject dynamicObject in results)
                    {
                        string name = dynamicObject["Name"] == null ? "" : dynamicObject["Name"].ToString();
                        if (map.NumberAndKeyRelation.ContainsKey(name) && map.NumberAndKeyRelation[name] == null)
                        {
                            map.NumberAndKeyRelation[name] = dynamicObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the form has no main organization. Otherwise it takes the first sheet
        /// whose entity key, derived from the sheet name, matches the main organization's entity,
        /// ignoring case. It records an error and returns false if there is no such sheet or the
        /// sheet lacks the main organization column.
        /// </summary>
        private bool MainOrgFieldIsExists(InputOutputParameter parameter, out OrgField mainOrgField, ref IOperationResult result)
        {
            mainOrgField = InputOutputHelper.GetMainOrg(parameter.Info);
            if (mainOrgField == null)
            {
                return true;
            }

            DataTable mainSheet = null;
            foreach (DataTable sheet in parameter.Source.Tables)
            {
                if (string.Equals(mainOrgField.Entity.Key, InputOutputHelper.GetEntityKeyFromTableName(sheet.TableName), StringComparison.OrdinalIgnoreCase))
                {
                    mainSheet = sheet;
                    break;
                }
            }

            if (mainSheet == null)
            {
                string errMsg = string.Format(ResManager.LoadKDString("引入模板里面不存在主业务组织字段{0}", "002002030001840", SubSystemType.BASE), mainOrgField.Key);
                InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料", "002002030007762", SubSystemType.BASE), result);
                return false;
            }

            if (!mainSheet.Columns.Contains(mainOrgField.Key))
            {
                string errMsg = string.Format(ResManager.LoadKDString("引入模板里面不存在主业务组织字段{0}", "002002030001840", SubSystemType.BASE), mainOrgField.Key);
                InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料", "002002030007762", SubSystemType.BASE), result);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the first OrgField in the field list and loads every organization object with the
        /// filter 1=1, keyed by number. Organizations with blank numbers are skipped. If the form
        /// has no organization field, the map returned has no table metadata and no entries.
        /// </summary>
        private NumberAndIDMap InitOrgMap(Context ctx, BusinessInfo businessInfo)
        {
            NumberAndIDMap orgMap = new NumberAndIDMap();

            OrgField field = businessInfo.GetFieldList().FirstOrDefault(item => item is OrgField) as OrgField;
            if (field == null)
            {
                return orgMap;
            }
            orgMap.TableName = field.LookUpObject.TableName;
            orgMap.NumberFieldKey = field.LookUpObject.NumberFieldName;
            orgMap.NumberProperty = field.NumberProperty;
            orgMap.IDFieldKey = field.LookUpObject.PkFieldName;
            orgMap.baseObjtType = field.RefFormDynamicObjectType;

            IViewService service = ServiceHelper.GetService<IViewService>();

            QueryBuilderParemeter buildParam = new QueryBuilderParemeter();
            buildParam.FormId = field.LookUpObject.FormId;
            buildParam.FilterClauseWihtKey = "1=1";

            DynamicObject[] orgObjs = service.Load(ctx, orgMap.baseObjtType, buildParam);

            foreach (var orgObj in orgObjs)
            {
                var orgNumber = Convert.ToString(orgObj[field.NumberProperty.PropertyName]);
                if (!string.IsNullOrWhiteSpace(orgNumber))
                {
                    orgMap.NumberAndKeyRelation[orgNumber] = orgObj;
                }
            }
            return orgMap;
        }


        /// <summary>
        /// Returns null for lookups that are not organization-separated. It returns the main
        /// organization id when the field has no organization key, when its key is the main
        /// organization or when the key names no OrgField. In every other case it reads the
        /// organization number from the row or its parents and resolves it through orgMap.
        /// </summary>
        internal static long? GetBaseDataUseOrgId(BusinessInfo businessInfo, RelateRowData relateRow, BaseDataField baseDataField, NumberAndIDMap orgMap, OrgField mainOrgField, long? mainOrgId, ref IOperationResult result)
        {
            if (!BaseDataField.CheckOrgSeprStrategyType(baseDataField.LookUpObject.StrategyType))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(baseDataField.OrgFieldKey))
            {
                return mainOrgId;
            }

            if (mainOrgField != null && StringUtils.EqualsIgnoreCase(baseDataField.OrgFieldKey, mainOrgField.Key))
            {
                return mainOrgId;
            }

            var numStr = Convert.ToString(relateRow.Row[0]);
            var sheetName = relateRow.Row.Table.TableName;

            var orgField = businessInfo.GetField(baseDataField.OrgFieldKey) as OrgField;
            if (orgField == null)
            {
                return mainOrgId;
            }

            long? orgId = null;
            string orgNum = null;
            string errMsg = string.Empty;

            // Each failure case fills errMsg and leaves orgId null: the column was not found, the
            // cell was blank, or the number is not in orgMap.
            if (InputOutputHelper.TryGetColValueWithParent(businessInfo, relateRow, orgField.Key, out orgNum))
            {
                if (string.IsNullOrWhiteSpace(orgNum))
                {
                    errMsg =  string.Format(ResManager.LoadKDString("实体{0}中，序号为{1}的行，[{2}]的使用组织[{3}]未填入值", "002002030007765", SubSystemType.BASE), sheetName, numStr, baseDataField.Name.ToString(), orgField.Name.ToString());
                }
                else
                {
                    orgId = GetOrgId(orgMap, orgNum);
                    if (orgId == null)
                    {
                        errMsg = string.Format(ResManager.LoadKDString("实体{0}中，序号为{1}的行，组织[{2}]在目标账套不存在", "002002030007768", SubSystemType.BASE), sheetName, numStr, orgNum);
                    }
                }
            }
            else
            {
                errMsg = string.Format(ResManager.LoadKDString("实体{0}中，序号为{1}的行，[{2}]的使用组织[{3}]在引入文件中未找到", "002002030007771", SubSystemType.BASE), sheetName, numStr, baseDataField.Name.ToString(), orgField.Name.ToString());
            }

            // Errors are only recorded when a result object is supplied. Callers passing null
            // still get a null id on failure.
            if (!string.IsNullOrWhiteSpace(errMsg) && result != null)
            {
                InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料", "002002030007762", SubSystemType.BASE), result);
            }
            return orgId;
        }

        /// <summary>
        /// Returns null for a blank number or one missing from the map. Otherwise it returns the
        /// object's "Id" as long. For example, "101" mapped to an object with Id 1 returns 1.
        /// </summary>
        internal static long? GetOrgId(NumberAndIDMap orgMap, string orgNum)
        {
            long? orgId = null;
            DynamicObject orgObj = null;
            if (string.IsNullOrWhiteSpace(orgNum))
            {
                return orgId;
            }
            if (orgMap.NumberAndKeyRelation.TryGetValue(orgNum, out orgObj))
            {
                orgId = Convert.ToInt64(orgObj["Id"]);
            }
            return orgId;
        }
    }
}
