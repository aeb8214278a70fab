/*
 * Generates SQL export scripts and tracks which metadata objects are checked out for editing.
 * Script and metadata methods are thin wrappers: each builds a new builder or MetaDataManager from
 * the passed context and returns its result. Check-out state lives in T_BOS_METADATAMANAGER, one
 * row per object ID: check-out inserts the row, check-in deletes it, and status methods compare
 * the stored user with a given user case-insensitively, reporting 0 for free, 1 for that user and
 * 2 for another. GenInsertSQLScriptForParallelEx walks the object-type tree first, then passes the
 * collected IDs to GenInsertSQLScript.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.SQLScript;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Has no fields; every method works only from its arguments and the database, so no call
    /// depends on an earlier one on the same instance.
    /// </summary>
    public class SQLScriptService : ISQLScriptService
    {
        /// <summary>
        /// 产生Insert脚本
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="strTableName">表名</param>
        /// <param name="strFilter">条件</param>
        /// <param name="strOder">排序</param>
        /// <param name="strDesc">备注</param>
        /// <param name="strFieldList">字段列表</param>
        /// <param name="dctNoOutFields"></param>
        /// <returns></returns>
        public Dictionary<string, string> GenInsertSQLScript(Kingdee.BOS.Context ctx, string dbType, string strTableName, string strFilter,
                                                             string strOder, string strDesc, string strFieldList,
                                                             Dictionary<string, string> dctNoOutFields)
        {
            // A new builder bound to ctx is made for each call, and its dictionary is returned
            // unchanged.
            InsertSQLScriptBuilder doScriptHelper = new InsertSQLScriptBuilder(ctx);
            return doScriptHelper.GenInsertSQLScript(dbType, strTableName, strFilter, strOder, strDesc, strFieldList, dctNoOutFields);
        }

        /// <summary>
        /// 产生Insert脚本（用于 - 顺序并行构建方案）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="rootNodeId"></param>
        /// <returns></returns>
        public Dictionary<string, string> GenInsertSQLScriptForParallelEx(Kingdee.BOS.Context ctx, string rootNodeId)
        {
            List<string> nodeTreeIdList = new List<string>();
            // Fills nodeTreeIdList with descendants of rootNodeId, depth first; the root itself is
            // never added, only its children and deeper levels.
            this.GetTotalNodeTreeIdList(ctx, rootNodeId, nodeTreeIdList);

            // Joins the IDs into an IN list, e.g. IDs A and B give FID IN ('A','B'); with no IDs
            // the filter becomes FID IN ('').
            string strFilter = string.Format("FID IN ('{0}')", string.Join("','", nodeTreeIdList));
            // Exports all columns of T_META_OBJECTTYPE_E for the collected IDs, with empty
            // database type, order and description and no excluded fields.
            return this.GenInsertSQLScript(ctx, "", "T_META_OBJECTTYPE_E", strFilter, "", "", "*", null);
        }

        /// <summary>
        /// Reads the direct children of currentNodeId into a local list and recurses into them only
        /// after the reader is disposed, so just one reader is open at a time during the walk.
        /// </summary>
        private void GetTotalNodeTreeIdList(Context ctx, string currentNodeId, List<string> nodeTreeIdList)
        {
            List<string> childrenNodeIdList = new List<string>();

            // A.FID <> A.FBASEOBJECTID drops rows that name themselves as their base; such a row
            // would return itself on every level and recurse without end. The LEFT JOIN keeps
            // children that have no _E row.
            string sql = "SELECT A.FID, E.FSEQ FROM T_META_OBJECTTYPE A \r\n" +
                        "LEFT JOIN T_META_OBJECTTYPE_E E ON A.FID = E.FID WHERE A.FID <> A.FBASEOBJECTID AND A.FDEVTYPE = 2 AND A.FBASEOBJECTID = @BaseObjectId";
            List<SqlParam> paramString = new List<SqlParam>() { 
                new SqlParam("@BaseObjectId", KDDbType.String, currentNodeId)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramString)) {
                while (reader.Read()) {
                    string nodeId = reader.GetValue<string>("FID");

                    // 若对象树有序，则添加到集合中
                    if (!((string)reader.GetValue<string>("FSEQ")).IsNullOrEmptyOrWhiteSpace()) {
                        nodeTreeIdList.Add(nodeId);
                    }

                    childrenNodeIdList.Add(nodeId);
                }
            }

            foreach (string childNodeId in childrenNodeIdList) {
                this.GetTotalNodeTreeIdList(ctx, childNodeId, nodeTreeIdList);
            }
        }

        /// <summary>
        /// 根据指定的表，生成建表脚本，要求ODBC标准
        /// </summary>
        /// <returns></returns>
        public string GenCreateTableSQL(Kingdee.BOS.Context ctx, string[] tableNams)
        {
            // A fresh CreateTableSQLScriptBuilder is made per call here and in GetTableBySQL.
            CreateTableSQLScriptBuilder scriptBuilder = new CreateTableSQLScriptBuilder(ctx);
            return scriptBuilder.GenCreateTableSQL(tableNams);
        }

        /// <summary>
        /// 根据SELECT语句返回DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetTableBySQL(Kingdee.BOS.Context ctx, string statement)
        {
            CreateTableSQLScriptBuilder scriptBuilder = new CreateTableSQLScriptBuilder(ctx);
            return scriptBuilder.GetTableBySQL(statement);
        }

        /// <summary>
        /// 元数据加载
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strBusinessObjectID">业务对象ID</param>
        /// <param name="localeIDs">语言Id</param>
        /// <returns></returns>
        public Dictionary<string, string> GetBusinessObjectMetaData(Kingdee.BOS.Context ctx, string strBusinessObjectID, params int[] localeIDs)
        {
            // A new MetaDataManager per call, as in GetBusinessDataXMLScript; localeIDs pass
            // through as given.
            MetaDataManager metaDataManager = new MetaDataManager(ctx);
            return metaDataManager.GetBusinessObjectMetaData(strBusinessObjectID, localeIDs);

        }

        /// <summary>
        /// 业务数据加载
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="type">类型</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public string GetBusinessDataXMLScript(Kingdee.BOS.Context ctx, string type, object para)
        {
            MetaDataManager metaDataManager = new MetaDataManager(ctx);
            return metaDataManager.GetBusinessDataXMLScript(type, para);
        }
        /// <summary>
        /// 元数据签入
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strBusinessObjectID">业务对象ID</param>
        public void CheckInBusinessObject(Kingdee.BOS.Context ctx, string strBusinessObjectID)
        {
            StringBuilder strSql = new StringBuilder();

            // Check-in just removes the object's lock rows; for an object that is not checked out
            // the delete affects nothing.
            strSql.Append("DELETE FROM T_BOS_METADATAMANAGER WHERE  FObjectID = @FObjectID");

            DBUtils.Execute(ctx, strSql.ToString(), new List<SqlParam>() { new SqlParam("@FObjectID", KDDbType.String, strBusinessObjectID) });
        }
        /// <summary>
        /// 元数据签出
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strBusinessObjectID">业务对象ID</param>
        /// <param name="strUser">用户Id</param>
        /// <returns></returns>
        public Dictionary<string, object> CheckOutBusinessObject(Context ctx, string strBusinessObjectID, string strUser)
        {
            Dictionary<string, object> dctCheckOutResult = new Dictionary<string, object>();
            StringBuilder strSql = new StringBuilder();
            // Returns 1 if any lock row exists and 0 otherwise, so several rows for one object
            // still read as checked out and cnt == 1 means already checked out.
            strSql.Append("SELECT CASE WHEN COUNT(1) >0 THEN 1 ELSE 0 END AS FHaveCheckedOut FROM T_BOS_METADATAMANAGER WHERE FObjectID = @FObjectID");

            int cnt = DBUtils.ExecuteScalar(ctx, strSql.ToString(), 0, new SqlParam("@FObjectID", KDDbType.String, strBusinessObjectID));

            bool bHaveCheckedOut = (cnt == 1);
            // Already checked out: the existing row is read back untouched, whoever holds it, and
            // the caller learns the holder from FCheckedOutFUser and FSameUser.
            if (bHaveCheckedOut)
            {
                strSql.Clear();
                strSql.Append("SELECT * FROM T_BOS_METADATAMANAGER WHERE FObjectID = @FObjectID \n");
            }
            else
            {
                // 签出，写一笔
                strSql.Clear();
                strSql.AppendLine("  INSERT INTO T_BOS_METADATAMANAGER(FObjectID,FCheckedOutFUser,FCheckedOutData)");
                // The local server time is written into the text as an ODBC {ts '...'} literal;
                // the doubled braces are AppendFormat's escape for literal braces.
                strSql.AppendFormat("  VALUES(@FObjectID,@FUser,{{ts'{0}'}})\n", DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss"));
                DBUtils.Execute(ctx, strSql.ToString(), new List<SqlParam>() {
                    new SqlParam("@FObjectID", KDDbType.String, strBusinessObjectID),
                    new SqlParam("@FUser", KDDbType.String, strUser)
                });

                strSql.Clear();
                // Reads back the row just inserted so both branches fill the result from the same
                // query.
                strSql.Append("SELECT * FROM T_BOS_METADATAMANAGER WHERE FObjectID = @FObjectID \n");
            }

            DataSet ds = DBUtils.ExecuteDataSet(ctx, CommandType.Text, strSql.ToString(),
                new List<SqlParam>() { new SqlParam("@FObjectID", KDDbType.String, strBusinessObjectID) });

            DataTable dt = ds.Tables[0];
            // Only the first row is used; if the query finds none, the dictionary comes back
            // empty, so callers should check for keys before reading them.
            foreach (DataRow dr in dt.Rows)
            {
                dctCheckOutResult["FHaveCheckedOut"] = bHaveCheckedOut;
                dctCheckOutResult["FObjectID"] = dr["FObjectID"];
                dctCheckOutResult["FCheckedOutFUser"] = dr["FCheckedOutFUser"];
                dctCheckOutResult["FCheckedOutData"] = dr["FCheckedOutData"];
                // Case-insensitive, e.g. a stored Admin and strUser admin give true; after a fresh
                // check-out the row is compared with the user just written.
                dctCheckOutResult["FSameUser"] = dctCheckOutResult["FCheckedOutFUser"].ToString().Equals(strUser, StringComparison.OrdinalIgnoreCase);
                break;
            }
            return dctCheckOutResult;
        }
        /// <summary>
        /// 是否已经签出
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strSubSysID">子系统ID</param>
        /// <param name="strBusinessObjectID">业务对象的ID</param>
        /// <param name="strCurrentUser">当前用户Id</param>
        /// <returns></returns>
        public int IsBusinessObjectCheckedOut(Kingdee.BOS.Context ctx, string strSubSysID, string strBusinessObjectID, string strCurrentUser)
        {
            // Stays 0 when no lock row exists; strSubSysID plays no part in the query.
            int iCheckedOutResult = 0;
            StringBuilder strSql = new StringBuilder();
            strSql.Append("  SELECT * FROM T_BOS_METADATAMANAGER WHERE FObjectID = @FObjectID \n");

            DataSet ds = DBUtils.ExecuteDataSet(ctx, CommandType.Text, strSql.ToString(),
                new List<SqlParam>() { new SqlParam("@FObjectID", KDDbType.String, strBusinessObjectID) });

            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                string FCheckedOutFUser = dr["FCheckedOutFUser"].ToString();
                // Held by strCurrentUser, ignoring case, gives 1, any other holder gives 2; only
                // the first row is read.
                iCheckedOutResult = FCheckedOutFUser.Equals(strCurrentUser, StringComparison.OrdinalIgnoreCase) ? 1 : 2;
                break;
            }
            return iCheckedOutResult;
        }
        /// <summary>
        /// 元数据级取得当前环境下所有被挂出的业务对象的状态
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strSubSysID">系统Id</param>
        /// <param name="strUser">用户Id</param>
        /// <returns></returns>
        public Dictionary<string, int> GetAllCheckedOutBusinessObjects(Kingdee.BOS.Context ctx, string strSubSysID, string strUser)
        {
            Dictionary<string, int> dctRrturnVal = new Dictionary<string, int>();
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT T1.FID AS FObjectID,T2.FCheckedOutFUser");
            strSql.AppendLine(" FROM T_META_ObjectType T1");
            // The LEFT JOIN lists every object type of the subsystem whether locked or not;
            // unlocked ones bring a DBNull user.
            strSql.AppendLine("      LEFT JOIN T_BOS_METADATAMANAGER T2 ON T1.FID = T2.FObjectID");
            strSql.Append(" WHERE T1.FSUBSYSID = @FSubSysID \n");

            DataSet ds = DBUtils.ExecuteDataSet(ctx, CommandType.Text, strSql.ToString(),
                new List<SqlParam>() { new SqlParam("@FSubSysID", KDDbType.String, strSubSysID) });

            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                string FObjectID = dr["FObjectID"].ToString();
                object objFCheckedOutFUser = dr["FCheckedOutFUser"];
                // DBNull becomes null so the check below treats it like an empty user, and both
                // map the object to 0.
                string FCheckedOutFUser = object.Equals(System.DBNull.Value, objFCheckedOutFUser) ? null : objFCheckedOutFUser.ToString();

                if (string.IsNullOrEmpty(FCheckedOutFUser))
                {
                    dctRrturnVal[FObjectID] = 0;
                }
                else
                {
                    // If one object has several lock rows, the last row read sets its code because
                    // the indexer overwrites earlier entries.
                    dctRrturnVal[FObjectID] = FCheckedOutFUser.Equals(strUser, StringComparison.OrdinalIgnoreCase) ? 1 : 2;
                }
            }
            return dctRrturnVal;
        }
        /// <summary>
        /// 是否开启元数据管理
        /// </summary>
        /// <param name="mgmtCtx">上下文对象</param>
        /// <param name="iDataCenterID">数据中心ID</param>
        /// <returns></returns>
        public bool IsEnableMetaDataManagement(Kingdee.BOS.Context mgmtCtx, int iDataCenterID)
        {
            bool bIsEnableMetaDataManagement = false;
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT T1.FDATACENTERID,T1.FEnableMetaDataManager");
            strSql.AppendLine(" FROM T_BAS_DATACENTER T1");
            // Returns false when no data-center row matches; if several match, the last row read
            // decides.
            strSql.AppendFormat("WHERE T1.FDATACENTERID = {0} \n", iDataCenterID);

            DataSet ds = DBUtils.ExecuteDataSet(mgmtCtx, strSql.ToString());

            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // Only the value 1 enables management, e.g. 2 reads as false; a NULL in the column
                // makes Convert.ToInt32 throw InvalidCastException.
                int iEnableMeta = Convert.ToInt32(dr["FEnableMetaDataManager"]);
                bIsEnableMetaDataManagement = (iEnableMeta == 1);
            }
            return bIsEnableMetaDataManagement;
        }
        /// <summary>
        /// 根据DataSet生成Update脚本
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="dbType">数据类型</param>
        /// <param name="strTableName">表名</param>
        /// <param name="strFilter">条件</param>
        /// <param name="strOder">排序</param>
        /// <param name="strDesc">备注</param>
        /// <param name="strFieldList">字段列表</param>
        /// <param name="dctNoOutFields">不生成脚本输出说明的特殊表特殊列</param>
        /// <returns></returns>
        public Dictionary<string, string> GenUpdateSQLScript(Context ctx, string dbType, string strTableName, string strFilter,
                                                             string strOder, string strDesc, string strFieldList, Dictionary<string, string> dctNoOutFields)
        {
            UpdateSQLScriptBuilder doScriptHelper = new UpdateSQLScriptBuilder(ctx);
            // Same builder pattern as the insert script: a new UpdateSQLScriptBuilder per call,
            // returning its dictionary.
            return doScriptHelper.GenUpdateSQLScript(dbType, strTableName, strFilter, strOder, strDesc, strFieldList, dctNoOutFields);
        }

        /// <summary>
        /// 产生菜单脚本
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public Dictionary<string, string> CreateMenuScriptByBO(Context ctx, string[] objIds)
        {
            InsertSQLScriptBuilder doScriptHelper = new InsertSQLScriptBuilder(ctx);
            // The builder already holds ctx from its constructor and receives it again as an
            // argument.
            return doScriptHelper.CreateMenuScriptByBO(ctx, objIds);
        }

        /// <summary>
        /// 通过存储过程获取动态报表数据集
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="storedProcStr">存储过程名系语句</param>
        /// <param name="paramList">执行参数</param>
        /// <returns></returns>
        public DataTable GetDataFromStoredProc(Context ctx, DatabaseType dbType, string storedProcStr, List<SqlParam> paramList)
        {
            DataSet dataSet = null;
            //根据数据库类型，执行不同的语句获取查询结果
            if (dbType == DatabaseType.Oracle)
            {
                dataSet = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, storedProcStr);   //oracle查询，带入了参数名称，语句在使用sqlparam参数的时候报错
            }
            else
            {
                dataSet = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, System.Data.CommandType.StoredProcedure, storedProcStr, paramList);
            }
            // Falls back to an empty DataTable, so callers get a table, not null, when nothing
            // comes back.
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                return dataSet.Tables[0];
            }
            else
            {
                return new DataTable();
            }
        }
    }
}
