/*
 * Keeps two local lookup tables, one for industries and one for industry domains, in step with a
 * remote CDP service. Each public method pings the service, compares the remote version string
 * with the sum of FSTAMP in the local main table, and returns early when the service is down, the
 * version call failed or the two match. Otherwise it fetches the full list as a JSON array and,
 * inside one transaction scope, empties the main and multi-language tables and bulk-inserts every
 * record into both. SaveInfo and SaveMutInfo build DataTables whose column names match the insert
 * parameters, and the shared dbService field performs the bulk inserts.
 */
using System;
using System.Linq;
using Kingdee.BOS.Log;
using System.Transactions;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using System.Data;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Workflow.Contracts;
using KingdeeCDP = Kingdee.BOS.IK3Cloud.ServiceFacade.Contract;
using Kingdee.BOS.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Kingdee.BOS.IK3Cloud.ServiceFacade.KDServiceClient;
using System.ServiceModel;
using Kingdee.BOS.IBPM.Contracts;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.BASData
{
    public class DomainIndustryDate : IDomainIndustryDateService
    {
        #region 自定义字段
        private const string DomainTable = "T_BAS_DOMAIN";           // 行业领域表
        private const string DomainTable_L = "T_BAS_DOMAIN_L";    // 行业领域多语言表
        private const string IndustryTable = "T_BAS_INDUSTRY";      //所属行业表
        private const string IndustryTable_L = "T_BAS_INDUSTRY_L";//所属行业多语言表

        /// <summary>
        /// The local version is the sum of every row's FSTAMP, with nulls counted as 0; for example
        /// stamps 3 and 4 give "7", and a remote version of "7" means no sync is needed.
        /// </summary>
        private const string selectSql = "SELECT SUM(isnull(FSTAMP,0)) FROM {0}";
        /// <summary>
        /// Used for both the industry and domain main tables; {0} is the table name and each @
        /// parameter is filled from the DataTable column of the same name built in SaveInfo.
        /// </summary>
        private const string insertSql = "INSERT INTO {0} (FID, FNUMBER, FLEVELNO, FPARENTID, FORDER, FCREATEDATE, FDOCUMENTSTATUS, FFORBIDSTATUS, FCREATORID, FSTAMP) VALUES(@FID, @FNUMBER, @FLEVELNO, @FPARENTID, @FORDER, @FCREATEDATE, @FDOCUMENTSTATUS, @FFORBIDSTATUS, @FCREATORID, @FSTAMP)";
        private const string insertSql_L = "INSERT INTO {0} (FPKID, FID, FLOCALEID, FNAME, FREMARK) VALUES(@FPKID, @FID, @FLOCALEID, @FNAME, @FREMARK)";
        /// <summary>
        /// Has no WHERE clause, so every row in the table is removed before the new list is
        /// inserted.
        /// </summary>
        private const string delSql = "DELETE FROM {0}";

        IDBService dbService = ServiceHelper.GetService<IDBService>();
        #endregion


        #region 所属行业
        /// <summary>
        /// 获取所属行业信息
        /// </summary>
        /// <param name="ctx"></param>
        public void GetIndustryInfo(Context ctx)
        {
            if (!PingHost())
            {
                return;
            }

            // The remote version is compared as a string with the local stamp sum. A failed
            // version call returns an empty string, which skips the sync.
            string lastVer = GetIndustryLastVersion(ctx);
            if (string.IsNullOrEmpty(lastVer) || lastVer == GetVersion(ctx, IndustryTable))
            {
                return;
            }
            // On any remote or parse error this is null and the local tables are left as they
            // are.
            JSONArray mainInfo = GetIndustryFromCDP(ctx);
            if (mainInfo == null)
            {
                return;
            }

            // Both deletes and both inserts run in one scope, and Complete is reached only when
            // all four succeed, so the main and multi-language tables are replaced together.
            using (KDTransactionScope transactionScope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                DBUtils.Execute(ctx, string.Format(delSql, IndustryTable));
                DBUtils.Execute(ctx, string.Format(delSql, IndustryTable_L));

                SaveMainInfo(ctx, mainInfo, IndustryTable);
                // Fills the multi-language table from the same array as the main table, so each
                // FID in T_BAS_INDUSTRY_L refers to a row just inserted into T_BAS_INDUSTRY.
                GetMutInfo(ctx, mainInfo, IndustryTable_L);

                transactionScope.Complete();
            }
        }


        /// <summary>
        /// Swallows every error and returns null, so callers can tell failure from an empty list.
        /// </summary>
        private JSONArray GetIndustryFromCDP(Context ctx)
        {
            // The caller treats a null result as a failed fetch and skips the sync, which leaves
            // the existing local rows in place.
            string cdpResult = string.Empty;
            try
            {
                KingdeeCDP.ICDPServiceProxy cdpServiceProxy = GetCDPServiceProxy();
                cdpResult = cdpServiceProxy.GetIndustrytData(cdpServiceProxy.CurrentCDPCtx);
                return KDObjectConverter.DeserializeObject<JSONArray>(cdpResult);
            }
            catch
            {
                return null;
            }

        }
        #endregion

        #region 行业领
        /// <summary>
        /// 获取行业领域信息
        /// </summary>
        /// <param name="ctx"></param>
        public void GetDomainInfo(Context ctx)
        {
            if (!PingHost())
            {
                return;
            }

            // Same empty-string rule as for industries: a failed version call skips the sync.
            string lastVer = GetLastVersion(ctx);
            if (string.IsNullOrEmpty(lastVer) || lastVer == GetVersion(ctx, DomainTable))
            {
                return;
            }
            // Null means the fetch or JSON parsing failed, so the existing domain rows are kept.
            JSONArray mainInfo = GetDomainFromCDP(ctx);
            if (mainInfo == null)
            {
                return;
            }

            using (KDTransactionScope transactionScope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                DBUtils.Execute(ctx, string.Format(delSql, DomainTable));
                DBUtils.Execute(ctx, string.Format(delSql, DomainTable_L));

                SaveMainInfo(ctx, mainInfo, DomainTable);
                GetMutInfo(ctx, mainInfo, DomainTable_L);

                transactionScope.Complete();
            }
        }


        /// <summary>
        /// Same contract as GetIndustryFromCDP: any error during the call or during deserialization
        /// returns null instead of throwing.
        /// </summary>
        private JSONArray GetDomainFromCDP(Context ctx)
        {
            string cdpResult = string.Empty;
            try
            {
                KingdeeCDP.ICDPServiceProxy cdpServiceProxy = GetCDPServiceProxy();
                cdpResult = cdpServiceProxy.GetDomainIdtData(cdpServiceProxy.CurrentCDPCtx);
                return KDObjectConverter.DeserializeObject<JSONArray>(cdpResult);
            }
            catch
            {
                return null;
            }

        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 获取所属行业的最新版本
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private string GetIndustryLastVersion(Context ctx)
        {
            // Every error is caught and turned into an empty string, which the callers treat as
            // "no version" and use to skip the sync.
            string result = string.Empty;
            try
            {
                KingdeeCDP.ICDPServiceProxy cdpServiceProxy = GetCDPServiceProxy();
                result = cdpServiceProxy.GetIndustrytVer(cdpServiceProxy.CurrentCDPCtx);
                return result;
            }
            catch(Exception ex)
            {
                return result = string.Empty;
            }
        }

        /// <summary>
        /// 获取行业领域的最新版本
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private string GetLastVersion(Context ctx)
        {
            string result = string.Empty;
            try
            {
                KingdeeCDP.ICDPServiceProxy cdpServiceProxy = GetCDPServiceProxy();
                result = cdpServiceProxy.GetDomainIdtVer(cdpServiceProxy.CurrentCDPCtx);
                return result;
            }
            catch (Exception ex)
            {
                return result = string.Empty;
            }
        }

        /// <summary>
        /// 获取表版本号
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private string GetVersion(Context ctx, string table)
        {
            string result = string.Empty;
            // SUM returns a single row even on an empty table; its value is then a database null,
            // which becomes an empty string here, so it never matches a non-empty remote version.
            DataSet ds = DBUtils.ExecuteDataSet(ctx, string.Format(selectSql, table));

            if (ds.Tables[0].Rows.Count > 0)
            {
                result = ds.Tables[0].Rows[0][0].ToString();
            }

            return result;
        }

        /// <summary>
        /// 保存主表记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="mainInfos"></param>
        private void SaveMainInfo(Context ctx, JSONArray mainInfos, string table)
        {
            // SaveInfo supplies the empty typed table, this lambda adds one row per JSON object,
            // and SaveInfo then bulk-inserts all of them at once.
            SaveInfo(ctx, table, dt =>
            {
                DataRow row;
                foreach (JObject mainInfo in mainInfos)
                {
                    row = dt.NewRow();
                    row["FID"] = (Int64)mainInfo["Id"];
                    row["FNUMBER"] = Convert.ToString(mainInfo["Number"]);
                    row["FLEVELNO"] = Convert.ToString(mainInfo["LevelNo"]);
                    // A blank ParentId, as on a top-level record, is stored as 0; Order follows
                    // the same rule.
                    row["FPARENTID"] = string.IsNullOrWhiteSpace(mainInfo["ParentId"].ToString()) ? 0 : Convert.ToInt64(mainInfo["ParentId"].ToString());
                    row["FORDER"] = string.IsNullOrWhiteSpace(mainInfo["Order"].ToString()) ? 0 : Convert.ToInt64(mainInfo["Order"].ToString());
                    // Creation date, status "C", forbid status "A" and the administrator creator
                    // are fixed values, not taken from the remote data.
                    row["FCREATEDATE"] = DateTime.Now;
                    row["FDOCUMENTSTATUS"] = "C";
                    row["FFORBIDSTATUS"] = "A";
                    row["FCREATORID"] = FormConst.AdministratorID;
                    // A missing Stamp is stored as 0 and so adds nothing to the version sum read
                    // by GetVersion.
                    row["FSTAMP"] = mainInfo["Stamp"] == null ? 0 : Convert.ToInt64(mainInfo["Stamp"].ToString());

                    dt.Rows.Add(row);
                }
            });
        }

        /// <summary>
        /// 保存多语言表记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="mutInfos"></param>
        private void GetMutInfo(Context ctx, JSONArray mutInfos, string table)
        {
            SaveMutInfo(ctx, table, dt =>
            {
                IDBService dbService = ServiceHelper.GetService<IDBService>();
                // An empty list reserves no sequence numbers, and SaveMutInfo then bulk-inserts an
                // empty table.
                if (mutInfos.Count == 0)
                {
                    return;
                }
                // Reserves one FPKID per record in a single call; the record's position in the
                // array selects its id, so a 3-item array uses pkids[0] to pkids[2].
                var pkids = dbService.GetSequenceInt64(ctx, table, mutInfos.Count).ToList();//准备批量数据的序列号
                DataRow row;
                foreach (JObject mutInfo in mutInfos)
                {
                    row = dt.NewRow();
                    row["FPKID"] = pkids[mutInfos.IndexOf(mutInfo)];
                    row["FID"] = (Int64)mutInfo["Id"];
                    // Every name is stored under the current user's locale only, so the table
                    // holds one language per sync.
                    row["FLOCALEID"] = ctx.UserLocale.LCID;
                    row["FNAME"] = Convert.ToString(mutInfo["Name"].ToString());
                    row["FREMARK"] = Convert.ToString(mutInfo["Remark"].ToString());

                    dt.Rows.Add(row);
                }
            });
        }
        /// <summary>
        /// Attaches a guest context for the given org name, "Anonymous" by default, and the callers
        /// pass this context to each CDP data and version request.
        /// </summary>
        internal static KingdeeCDP.ICDPServiceProxy GetCDPServiceProxy(string orgName = "Anonymous")
        {
            KingdeeCDP.ICDPServiceProxy cdpService = IK3CloudClientProxyFactory.GetService<KingdeeCDP.ICDPServiceProxy>();
            cdpService.CurrentCDPCtx = cdpService.GetGuestCtx(orgName);
            return cdpService;
        }

        /// <summary>
        /// The service counts as reachable only when the greeting call returns a non-blank string;
        /// an exception is logged and treated as unreachable.
        /// </summary>
        private static bool PingHost()
        {
            try
            {
                KingdeeCDP.ICDPServiceProxy cdpService = IK3CloudClientProxyFactory.GetService<KingdeeCDP.ICDPServiceProxy>();
                return !string.IsNullOrWhiteSpace(cdpService.HelloKingdee(Environment.MachineName));
            }
            catch (Exception e)
            {
                Kingdee.BOS.Log.Logger.Error("", "Erro ping host:" + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Column names and order match the parameter list in insertSql, and FID and FSTAMP are
        /// Int64; the action fills the rows before the single bulk insert.
        /// </summary>
        private void SaveInfo(Context ctx, string table, Action<DataTable> action)
        {
            DataTable dt = new DataTable(table);
            DataColumn dc = new DataColumn();

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int64");
            dc.ColumnName = "FID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "FNUMBER";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "FLEVELNO";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ColumnName = "FPARENTID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ColumnName = "FORDER";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.DateTime");
            dc.ColumnName = "FCREATEDATE";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "FDOCUMENTSTATUS";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "FFORBIDSTATUS";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ColumnName = "FCREATORID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int64");
            dc.ColumnName = "FSTAMP";
            dt.Columns.Add(dc);

            action(dt);

            dbService.BulkInserts(ctx, string.Format(insertSql, table), string.Empty, dt);
        }

        /// <summary>
        /// Builds the five columns named by insertSql_L, lets the caller add rows, then writes them
        /// with one bulk insert.
        /// </summary>
        private void SaveMutInfo(Context ctx, string table, Action<DataTable> action)
        {
            DataTable dt = new DataTable(table);
            DataColumn dc = new DataColumn();


            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int64");
            dc.ColumnName = "FPKID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int64");
            dc.ColumnName = "FID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ColumnName = "FLOCALEID";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "FNAME";
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.ColumnName = "FREMARK";
            dt.Columns.Add(dc);

            action(dt);

            dbService.BulkInserts(ctx, string.Format(insertSql_L, table), string.Empty, dt);
        }
    }
    #endregion
}
