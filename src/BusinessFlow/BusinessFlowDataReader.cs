/*
 * Reads business flow instance data and answers whether bill rows have been pushed. A static
 * instance type built over the formal tables T_BF_Instance, T_BF_InstanceEntry and
 * T_BF_InstanceAmount is shared by every reader and used by LoadSubFlowInstance.
 * LoadInstancesByEntityId first resolves the entity's table number through the metadata reader.
 * The history repository then fills session temp tables, from which instance ids are selected and
 * loaded through a type built over those temp tables. IsPush turns a header or entry row into
 * table-number and id pairs and asks the history repository per table. GetBFTbNumber is static and
 * maps master ids to instance ids, then to the distinct table names their entries reference.
 */
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using kd = Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    internal class BusinessFlowDataReader : AppServerObject
    {
        /// <summary>
        /// Built the first time any reader is constructed, then reused by every later reader in the
        /// process because the field is static.
        /// </summary>
        protected static BusinessFlowInstanceType _formallyInstanceType;
        /// <summary>
        /// Compared against Entity.ElementType; a match is treated as the bill header, so IsPush
        /// and SearchCanPushEntityIds take the header branch.
        /// </summary>
        private const int HeadElementType = 34;
        /// <summary>
        /// Column list passed to CreateMasterIdTmpTable: an integer FID and a 36-character
        /// FINSTANCEID per row.
        /// </summary>
        private const string _masterIdFields = @"
(
    FID INT, 
    FINSTANCEID VARCHAR(36)
)
";

        public BusinessFlowDataReader(Context ctx)
            : base(ctx)
        {
            // The lazy initialisation means LoadSubFlowInstance can rely on the formal type being
            // set once any reader exists.
            if (_formallyInstanceType == null)
            {
                _formallyInstanceType = BuildInstanceType("T_BF_Instance", "T_BF_InstanceEntry", "T_BF_InstanceAmount");
            }
        }

        /// <summary>
        /// Tracker temp tables are built entirely by InstanceTrackRepository; this reader only
        /// forwards the arguments and the result.
        /// </summary>
        public BuildBFTrackerTempTableResult BuildBFTrackerTempTable(BuildBFTrackerTempTableArgs args)
        {
            InstanceTrackRepository repository = new InstanceTrackRepository(Context);
            return repository.BuildBFTrackerTempTable(args);
        }

        /// <summary>
        /// 根据源单Ids从源单视图查询对应源单实体的所有状态流实例
        /// </summary>
        /// <param name="args">表单标识、实体标识、实体内码及是否按单据整单视图查询</param>
        /// <returns></returns>
        public BusinessFlowInstanceCollection LoadInstancesByEntityId(LoadInstancesByEntityIdArgs args)
        {
            // Null args, a blank form or entity key, or no entity ids all yield an empty
            // collection rather than an exception.
            if (args == null)
            {
                return new BusinessFlowInstanceCollection();
            }
            if (string.IsNullOrWhiteSpace(args.FormId) || string.IsNullOrWhiteSpace(args.EntityKey))
            {
                return new BusinessFlowInstanceCollection();
            }
            if (args.EntityIds == null || args.EntityIds.Length == 0)
            {
                return new BusinessFlowInstanceCollection();
            }

            BusinessFlowMetadataReader metaReader = new BusinessFlowMetadataReader(Context);
            // Without a table definition the entity has no table number to match in the flow
            // tables, so nothing can be found.
            TableDefine tableDefine = metaReader.GetTableDefine(args.FormId, args.EntityKey, false);
            if (tableDefine == null)
            {
                return new BusinessFlowInstanceCollection();
            }
            // This table number is what instance entries store in FTTableName, and it is the key
            // the repository and the join below filter on.
            string bfTableNumber = tableDefine.TableNumber;
            // Every temp table named in the repository result is dropped before this scope ends.
            using (SessionScope scope = new SessionScope())
            {
                BFHisDataRepository repository = new BFHisDataRepository(Context);
                ReadInstDatasWithHisArgs readArgs = new ReadInstDatasWithHisArgs(bfTableNumber, args.EntityIds);
                // The result carries the names of the session temp tables (master ids, instances,
                // entries, amounts) filled for this table number and these ids.
                ReadInstDatasWithHisResult tmpTableResult = repository.ReadInstDatasWithHis(readArgs);
                List<string> instanceIds = new List<string>();
                string sqlQuery = string.Empty;
                List<SqlParam> sqlParams = new List<SqlParam>();
                // With LoadByMasterId every instance gathered into the temp instance table is
                // taken; otherwise only instances whose entries point at one of the given rows.
                if (args.LoadByMasterId)
                {
                    sqlQuery = string.Format(@"SELECT Distinct FInstanceId from {0}", tmpTableResult.TmpTableInst);
                }
                else
                {
                    // Duplicates are removed before building the table parameter, e.g. ids {5, 5,
                    // 7} become {5, 7}, so the cardinality hint gets 2.
                    long[] entityIds = args.EntityIds.Distinct().ToArray();
                    // Produces the SQL fragment that reads the rows of the @FCID table-valued
                    // parameter, sized by the id count.
                    string cardinality = StringUtils.GetSqlWithCardinality(entityIds.Length, "@FCID", 1, true);
                    sqlParams.Add(new SqlParam("@FCID", KDDbType.udt_inttable, entityIds));
                    // An entry matches only when both its table name equals this entity's table
                    // number and its FTId is one of the ids, because ids from different tables can
                    // coincide.
                    sqlQuery = string.Format(@"SELECT Distinct FInstanceId FROM {0} TEntry INNER JOIN {1} TIds ON (TEntry.FTTableName = @FTTableName AND TEntry.FTId = TIds.FID ) ", tmpTableResult.TmpTableEntry, cardinality);
                    sqlParams.Add(new SqlParam("@FTTableName", KDDbType.AnsiString, bfTableNumber));
                }

                // Only the first column is read, which is FInstanceId in both query forms.
                using (IDataReader rd = DBUtils.ExecuteReader(Context, sqlQuery, sqlParams))
                {
                    while (rd.Read())
                    {
                        instanceIds.Add(Convert.ToString(rd[0]));
                    }
                    rd.Close();
                }
                List<BusinessFlowInstance> instanceList = new List<BusinessFlowInstance>();
                // Loading is skipped when no instance was found, so an empty collection is
                // returned without touching the temp tables again.
                if (instanceIds.Count > 0)
                {
                    // The type is built over the temp tables, not the formal ones, so
                    // BusinessDataReader reads the rows the repository gathered.
                    BusinessFlowInstanceType instanceType = BuildInstanceType(tmpTableResult.TmpTableInst, tmpTableResult.TmpTableEntry, tmpTableResult.TmpTableAmount);
                    BusinessDataReader reader = new BusinessDataReader(Context);
                    DynamicObject[] rows = reader.Load(instanceIds.ToArray(), instanceType, false);
                    foreach (DynamicObject row in rows)
                    {
                        instanceList.Add(new BusinessFlowInstance(row));
                    }
                }
                BusinessFlowInstanceCollection instances = new BusinessFlowInstanceCollection(instanceList);
                //清除内部表
                DBUtils.DropSessionTemplateTable(Context, tmpTableResult.TmpTableMasterIds);
                DBUtils.DropSessionTemplateTable(Context, tmpTableResult.TmpTableInst);
                DBUtils.DropSessionTemplateTable(Context, tmpTableResult.TmpTableEntry);
                DBUtils.DropSessionTemplateTable(Context, tmpTableResult.TmpTableAmount);
                return instances;
            }
        }

        /// <summary>
        /// 对固定模板ID查询子流程实例
        /// </summary>
        /// <param name="flowVersionId"></param>
        /// <param name="fSourceId"></param>
        /// <returns></returns>
        public BusinessFlowInstanceCollection LoadSubFlowInstance(string flowVersionId, string fSourceId)
        {
            MetaDataService metaService = new MetaDataService();

            #region 查询该源实例ID是否存在数据

            // Instances of one flow started from one source; a null argument is sent as an empty
            // string, matching only rows stored with an empty value.
            string sql = "SELECT FINSTANCEID FROM T_BF_INSTANCE WHERE FFLOWID=@FFLOWID and FSOURCEID=@FSOURCEID";
            SqlParam[] sqlParams = new SqlParam[]
            {
                new SqlParam("@FFLOWID", KDDbType.String, flowVersionId ?? string.Empty),
                new SqlParam("@FSOURCEID", KDDbType.String, fSourceId ?? string.Empty)
            };
            List<string> instanceIds = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, sqlParams).Select(o => o["FInstanceId"].ToString()).ToList();
            BusinessFlowInstanceType instanceType;
            #endregion

            #region 根据源实例查询流程实例
            BusinessDataReader reader = new BusinessDataReader(Context);
            // Uses the shared formal type, so rows are read straight from T_BF_Instance and its
            // entry and amount tables.
            instanceType = _formallyInstanceType ;
            
        

                DynamicObject[] rows = reader.Load(instanceIds.ToArray(), instanceType, false);
                // Capacity is the loaded row count, since each row becomes exactly one
                // BusinessFlowInstance.
                List<BusinessFlowInstance> instanceList = new List<BusinessFlowInstance>(rows.Count());


                #endregion
                foreach (var row in rows)
                {
                    instanceList.Add(new BusinessFlowInstance(row));
                }
                {
                    BusinessFlowInstanceCollection instances = new BusinessFlowInstanceCollection(instanceList);
                    return instances;
                }
            }

        /// <summary>
        /// A header row is checked together with all its entry rows, and it counts as pushed if any
        /// of them was; any other entity checks only the active row by its Id.
        /// </summary>
        public bool IsPush(IsPushArgs args)
        {
            BusinessInfo info = args.BusinessInfo;
            DynamicObject dataEntity = args.ActiveRow;
            Entity entity = info.GetEntity(args.EntityKey);
            //如果是单据头，搜集模型下满足实体定义的所有实体进行是否下推的检查
            if (entity.ElementType == HeadElementType)
            {
                // Ids are grouped by table number so the repository can check each flow table in
                // one call.
                Dictionary<string, List<long>> canPushTableIds = SearchCanPushEntityIds(info, dataEntity);
                return EntityRowsIsPush(canPushTableIds);
            }
            return EntityRowIsPush(info.GetForm().Id, entity.Key, Convert.ToInt64(dataEntity["Id"]));
        }

        /// <summary>
        /// Builds table number to row id lists for every entity of the form that has a table
        /// definition. For example, a header table with bill 100 and an entry table with rows 1, 2
        /// and 3 give {header: [100], entry: [1, 2, 3]}.
        /// </summary>
        private Dictionary<string, List<long>> SearchCanPushEntityIds(Kingdee.BOS.Core.Metadata.BusinessInfo info, DynamicObject activeRow)
        {
            string formId = info.GetForm().Id;
            BusinessFlowMetadataReader reader = new BusinessFlowMetadataReader(this.Context);
            Dictionary<string, List<long>> dctTableIds = new Dictionary<string, List<long>>();
            foreach (Entity entity in info.Entrys)
            {
                List<long> ids = new List<long>();
                TableDefine tableDefine = reader.GetTableDefine(formId, entity.Key, false);
                if (tableDefine == null)
                {
                    continue;
                }
                string tableNumber = tableDefine.TableNumber;
                if (entity.ElementType == HeadElementType)
                {
                    ids.Add(Convert.ToInt64(activeRow["Id"]));
                }
                else
                {
                    // Entities whose property is not on the active row's type are skipped, so only
                    // collections actually present are read.
                    if (activeRow.DynamicObjectType.Properties.ContainsKey(entity.DynamicProperty.Name))
                    {
                        DynamicObjectCollection ropws = entity.DynamicProperty.GetValue(activeRow) as DynamicObjectCollection;
                        foreach (DynamicObject row in ropws)
                        {
                            ids.Add(Convert.ToInt64(row["Id"]));
                        }
                    }
                }
                // Entities with no rows are left out, so an empty dictionary means nothing can
                // have been pushed.
                if (ids.Count > 0)
                {
                    // Keyed by table number, so an entity sharing a table number with an earlier
                    // one replaces its ids.
                    dctTableIds[tableNumber] = ids;
                }
            }
            return dctTableIds; ;
        }

   
        /// <summary>
        /// 检查单据行是否已经被下推过
        /// </summary>
        /// <param name="formId">单据标识</param>
        /// <param name="entityKey">实体标识</param>
        /// <param name="entityId">实体行标识</param>
        /// <returns></returns>
        private bool EntityRowIsPush(string formId, string entityKey, long entityId)
        {
            bool isPush = false;
            BusinessFlowMetadataReader reader = new BusinessFlowMetadataReader(Context);
            // No table definition means the row is not tracked, so it is reported as not pushed.
            TableDefine tableDefine = reader.GetTableDefine(formId, entityKey, false);
            if(null == tableDefine) {
                return isPush;
            }
         
            string tableNumber = tableDefine.TableNumber;
            BFHisDataRepository repository = new BFHisDataRepository(Context);
            isPush = repository.EntityRowsIsPush(tableNumber, entityId);
            return isPush;
        }

        /// <summary>
        /// Returns true as soon as any table reports a pushed row and skips the remaining tables;
        /// an empty dictionary gives false.
        /// </summary>
        internal bool EntityRowsIsPush(Dictionary<string, List<long>> dctTableAndIds)
        {
            bool isPush = false;
            if (dctTableAndIds.Count == 0)
            {
                return isPush;
            }
            BFHisDataRepository repository = new BFHisDataRepository(Context);
            foreach (var kvp in dctTableAndIds)
            {
                // A single id goes to the scalar overload and several ids to the list overload.
                if (kvp.Value.Count == 1)
                {
                    isPush = repository.EntityRowsIsPush(kvp.Key, kvp.Value[0]);
                }
                else
                {
                    isPush = repository.EntityRowsIsPush(kvp.Key, kvp.Value);
                }
                if (isPush)
                {
                    break;
                }
            }
            return isPush;
        }

        /// <summary>
        /// 此接口给删除使用
        /// </summary>
        /// <param name="context"></param>
        /// <param name="masterIds"></param>
        /// <returns></returns>
        public static List<string> GetBFTbNumber(Context context, List<string> masterIds)
        {
            List<string> instids = new List<string>();
            List<SqlParam> parameters = new List<SqlParam>();
            StringBuilder sqlBuilder = new StringBuilder();
            Tuple<string, string> tpTempTbName = null;
            sqlBuilder.AppendLine("SELECT Distinct t0.FINSTANCEID ");
            // Over 500 ids go through a temp table: Item1 of the tuple is the table to drop
            // afterwards and Item2 the SQL fragment joined as t1. For example, 501 ids take this
            // path, one id takes the equality filter, and 3 ids take the QueryUtil filter.
            if (masterIds.Count > 500)
            {
                tpTempTbName = BFUtils.CreateTempTbWithCardinality(context, masterIds, null);
                sqlBuilder.AppendFormat(" FROM ({0}) t1 ", tpTempTbName.Item2).AppendLine();
                sqlBuilder.AppendFormat(" INNER JOIN {0} t0 ON t0.FMasterId = t1.FID ", "T_BF_Instance").AppendLine();
            } else if (masterIds.Count == 1)
            {
                var tpFilter = BFUtils.GetEqualsFilter("t0.FMasterId", masterIds[0]);
                parameters.Add(tpFilter.Item2);
                sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_Instance").AppendLine();
                sqlBuilder.AppendFormat(" Where {0} ", tpFilter.Item1).AppendLine();
            } else
            {
                // If the filter carries a parameter, Item1 is a row source joined on FID; without
                // one, Item1 is a plain WHERE condition. A null filter ends the method with an
                // empty list.
                var tpFilter = Kingdee.BOS.Core.Util.QueryUtil.GetFilterByPkName("t0.FMasterId", masterIds, true);
                if (tpFilter != null)
                {
                    if (tpFilter.Item2 != null)
                    {
                        sqlBuilder.AppendFormat(" FROM {0} t1 ", tpFilter.Item1).AppendLine();
                        sqlBuilder.AppendFormat(" INNER JOIN {0} t0 ON t0.FMasterId = t1.FID ", "T_BF_Instance").AppendLine();
                        parameters.Add(tpFilter.Item2);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_Instance").AppendLine();
                        sqlBuilder.AppendFormat(" Where {0} ", tpFilter.Item1).AppendLine();
                    } 
                } else
                {
                    return instids;
                }
            }
            List<string> instanceIds = new List<string>();
            BFLogger.Info("SaveConvertData", "BusinessFlowDataReader.GetBFTbNumber:" + sqlBuilder.ToString());
            using (IDataReader reader = DBUtils.ExecuteReader(context, sqlBuilder.ToString(), 
                parameters))
            {
                while (reader.Read())
                {
                    instanceIds.Add(reader["FINSTANCEID"].ToString());
                }
            }
            // The temp table holding the master ids is dropped once the reader is closed, before
            // the builder is reused.
            if (tpTempTbName != null && !string.IsNullOrWhiteSpace(tpTempTbName.Item1))
            {
                DBUtils.DropSessionTemplateTable(context, tpTempTbName.Item1);
            }
          

            // Both are cleared so the second query starts with no leftover SQL or parameters.
            parameters.Clear();
            sqlBuilder.Clear();

            sqlBuilder.AppendLine("SELECT Distinct t0.FTTableName ");
            Tuple<string, string> dtTempTbName = null;
            // Same three-way choice as pass one, now keyed on instance ids against
            // T_BF_InstanceEntry.
            if (instanceIds.Count > 500)
            {
                dtTempTbName = BFUtils.CreateTempTbWithCardinality(context, instanceIds, null);
                sqlBuilder.AppendFormat(" FROM ({0}) t1 ", dtTempTbName.Item2).AppendLine();
                sqlBuilder.AppendFormat(" INNER JOIN {0} t0 ON t0.FInstanceId = t1.FID ", "T_BF_InstanceEntry").AppendLine();
            } else if (instanceIds.Count == 1)
            {
                var tpFilter = BFUtils.GetEqualsFilter("t0.FInstanceId", instanceIds[0]);
                parameters.Add(tpFilter.Item2);
                sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceEntry").AppendLine();
                sqlBuilder.AppendFormat(" Where {0} ", tpFilter.Item1).AppendLine();
            } 
            else
            {
                var tpFilter = Kingdee.BOS.Core.Util.QueryUtil.GetFilterByPkName("t0.FInstanceId", instanceIds, true);
                if (tpFilter != null)
                {
                    if (tpFilter.Item2 != null)
                    {
                        sqlBuilder.AppendFormat(" FROM {0} t1 ", tpFilter.Item1).AppendLine();
                        sqlBuilder.AppendFormat(" INNER JOIN {0} t0 ON t0.FInstanceId = t1.FID ", "T_BF_InstanceEntry").AppendLine();
                        parameters.Add(tpFilter.Item2);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(" FROM {0} t0 ", "T_BF_InstanceEntry").AppendLine();
                        sqlBuilder.AppendFormat(" Where {0} ", tpFilter.Item1).AppendLine();
                    }
                } else
                {
                    return instids;
                }
            } 
            BFLogger.Info("SaveConvertData", "BusinessFlowDataReader.GetBFTbNumber:" + sqlBuilder.ToString());
            using (IDataReader reader = DBUtils.ExecuteReader(context, sqlBuilder.ToString(), 
                parameters))
            {
                while (reader.Read())
                {
                    instids.Add(reader["FTTableName"].ToString());
                }
            }
            // Only the temp table made in the large-list branch needs dropping; the other branches
            // create none.
            if (dtTempTbName != null && !string.IsNullOrWhiteSpace(dtTempTbName.Item1))
            {
                DBUtils.DropSessionTemplateTable(context, dtTempTbName.Item1);
            }
            return instids;
        }

        /// <summary>
        /// 构造业务流程数据类型
        /// </summary>
        /// <param name="instTable"></param>
        /// <param name="entryTable"></param>
        /// <param name="amountTable"></param>
        /// <returns></returns>
        private BusinessFlowInstanceType BuildInstanceType(string instTable, string entryTable, string amountTable)
        {
            BusinessFlowInstanceType instanceType = new BusinessFlowInstanceType(instTable, entryTable, amountTable);
            return instanceType;
        }


        // ============================================================
        // 临时表
        // ============================================================

        /// <summary>
        /// 将批量ID写到临时表
        /// </summary>
        /// <param name="tempTable"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        private void InsertIdsToTempTable(string tempTable, Array ids)
        {
            DataTable table = new DataTable();
            DataColumn idcol = table.Columns.Add("FID");
            idcol.DataType = typeof(long);
            table.BeginLoadData();
            foreach (var id in ids)
            {
                table.LoadDataRow(new object[] { id }, true);
            }
            table.EndLoadData();
            table.TableName = tempTable;
            DBUtils.BulkInserts(Context, table);     
            // The index on FID is created after the bulk insert, named IDX_ plus the temp table
            // name.
            DBUtils.CreateSessionTemplateTableIndex(Context, 
                string.Format("CREATE  INDEX IDX_{0} ON {0}(FID)", tempTable));
        }
        
        /// <summary>
        /// 创建主键ID临时表
        /// </summary>
        /// <returns></returns>
        private string CreateMasterIdTmpTable()
        {
            string tmpTableName = DBUtils.CreateSessionTemplateTable(Context, "TM_BF_CHANGEDINSTANCE", _masterIdFields);
            return tmpTableName;
        }
    }
}
