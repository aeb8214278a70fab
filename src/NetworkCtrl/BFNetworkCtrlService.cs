/*
 * Manages claims on source bills during write-back as rows in T_BF_NETWORKCTRL, keyed by object
 * type, write-back rule and bill id. BeginNetworkCtrl first purges this rule's records that are
 * older than two hours, then looks for records on the requested bills. If there are none, it
 * inserts them outside any ambient transaction and marks the request started. If another request
 * holds them, it polls a few times and then throws a conflict. CommitNetworkCtrl deletes the
 * records listed in the request's results, and CommitNetCtrByUserID deletes every record of the
 * current user; records not deleted that way linger until the two-hour purge.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Transactions;

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    internal class BFNetworkCtrlService
    {
        /// <summary>
        /// Throws for an empty request. When every existing record already belongs to this request
        /// id, it returns without inserting anything or adding results.
        /// </summary>
        public void BeginNetworkCtrl(BusinessFlow.WriteBackEngineContext wbectx, BFNetworkCtrlRequest request)
        {
            Context ctx = wbectx.Context;
            if (request == null || request.NetworkCtrlObjects == null || request.NetworkCtrlObjects.Count == 0)
            {
                throw new KDExceptionValidate("BF", "BFNetworkCtrl", "requst is null");
            }
            List<string> ids = GetNetworkCtrlIds(ctx, request.NetworkCtrlObjects);
            BFNetworkCtrlObjRepository repository = new BFNetworkCtrlObjRepository(ctx);
            if (ids == null || ids.Count == 0)
            {
                BeginNetworkCtrl(request, repository);
                return;
            }
            BFNetworkCtrlObject[] heldObjects = repository.GetNetworkCtrlObjs(ids.ToArray());
            // Example: request A asks for bills 1001 and 1002 while request B holds a record for
            // 1002, so the wait-and-retry path runs.
            if (heldObjects.Any(t => !StringUtils.EqualsIgnoreCase(t.RequstId, request.RequstId)))
            {
                if (!TryBeginNetworkCtrlAgain(ctx, request, repository))
                {
                    string networkCtrlMessage = GetNetworkCtrlMessage(wbectx, heldObjects);
                    throw new KDNetCtrlConflictException(networkCtrlMessage);
                }
            }

        }
        public bool CommitNetworkCtrl(Context ctx, BFNetworkCtrlRequest requst)
        {
            // The ids come from the results that BeginNetworkCtrl added, deduplicated so each is
            // deleted once; the method returns true even when the list is empty.
            string[] netCtrlIds = (from t in requst.NetworkCtrlResults
                              select t.NetCtrlID).Distinct().ToArray();
            if (netCtrlIds.Length > 0)
            {
                BFNetworkCtrlObjRepository repository = new BFNetworkCtrlObjRepository(ctx);
                repository.Delete(netCtrlIds);
            }
            return true;
        }
        public void CommitNetCtrByUserID(Context ctx)
        {
            List<string> netCtrlNoLists = new List<string>();
            // Matches every record of the current user, whatever the rule or object type.
            string querySql = "SELECT FID FROM T_BF_NETWORKCTRL WHERE FUSERID = @FUSERID";
            List<SqlParam> sqlParam = new List<SqlParam>();
            sqlParam.Add(new SqlParam("@FUSERID", KDDbType.Int32, ctx.UserId));
            using (IDataReader dTable = DBUtils.ExecuteReader(ctx, querySql, sqlParam))
            {
                while (dTable.Read())
                {
                    string fid = Convert.ToString(dTable[0]);
                    netCtrlNoLists.Add(fid);
                }
                dTable.Close();
            }
            if (netCtrlNoLists.Count > 0)
            {
                BFNetworkCtrlObjRepository repository = new BFNetworkCtrlObjRepository(ctx);
                repository.Delete(netCtrlNoLists.ToArray());
            }
        }
        private static string GetNetworkCtrlMessage(BusinessFlow.WriteBackEngineContext wbectx, BFNetworkCtrlObject[] nwCtrlObjects)
        {
            string displayName = wbectx.SourceBusinessInfo.GetForm().Name.ToString();
            string name = wbectx.TargetBusinessInfo.GetForm().Name.ToString();
            // Names the rule, the target form and the source form in the same pattern as the
            // OperationDesc the helper stores on each record.
            string message = $"反写规则（{wbectx.Rule.Name}），执行【{name}】反写【{displayName}】时存在操作冲突，请稍后重试。";
            return message;
        }

        private static void BeginNetworkCtrl(BFNetworkCtrlRequest requst, BFNetworkCtrlObjRepository repository)
        {
            // The Suppress scope commits the inserts independently of any ambient transaction, so
            // other sessions see the claim at once and it stays even if the caller's work rolls
            // back.
            using (KDTransactionScope trans = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                repository.Create(requst.NetworkCtrlObjects.ToArray());
                trans.Complete();
            }
            requst.StartSuccess = true;
            foreach (BFNetworkCtrlObject item in requst.NetworkCtrlObjects)
            {
                // Each object gets a result carrying its id, which CommitNetworkCtrl later uses to
                // delete the record.
                requst.NetworkCtrlResults.Add(new BFNetworkCtrlResult()
                {
                    StartSuccess = true,
                    NetCtrlID = item.Id,
                    BillID = item.BillID
                });
            }
        }
        /// <summary>
        /// Returns null when there are no objects. Otherwise it returns the ids of records matching
        /// the first object's type and rule and any requested bill id; every object is taken to
        /// share that type and rule, as the helper builds them.
        /// </summary>
        private List<string> GetNetworkCtrlIds(Context ctx, List<BFNetworkCtrlObject> netCtrlObjs)
        {
            if (netCtrlObjs == null || netCtrlObjs.Count == 0)
            {
                return null;
            }
            string objTypeId = netCtrlObjs[0].ObjectTypeId;
            string wbRuleId = netCtrlObjs[0].WBRuleId;
            // Timed-out records are purged first so that a stale claim is not counted as a
            // conflict.
            CommitTimeOutNetworkCtrl(ctx, objTypeId, wbRuleId);
            string[] fids = (from t in netCtrlObjs
                             select t.BillID).Distinct().ToArray<string>();
            string querySql = "SELECT T0.FID FROM T_BF_NETWORKCTRL T0";
            using (new SessionScope())
            {
                List<SqlParam> sqlParam = new List<SqlParam>();
                sqlParam.Add(new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, objTypeId));
                sqlParam.Add(new SqlParam("@FWBRuleId", KDDbType.AnsiString, wbRuleId));
                Tuple<string, string> templateTableData = null;
                // The form of the bill-id filter depends on the count: one id uses equality, up to
                // 49 ids get one parameter each, up to 499 go through a table-valued parameter,
                // and 500 or more go through a session temp table.
                if (fids.Length == 1)
                {
                    querySql += " WHERE T0.FOBJECTTYPEID = @FOBJECTTYPEID AND T0.FWBRuleId = @FWBRuleId AND T0.FBILLID = @FBILLID";
                    sqlParam.Add(new SqlParam("@FBILLID", KDDbType.AnsiString, fids[0]));
                }
                else if (fids.Length < 50)
                {
                    string[] billIdParams = new string[fids.Length];
                    for (int index = 0; index < fids.Length; index++)
                    {
                        // For three ids the joined list becomes "@FBILLID0,@FBILLID1,@FBILLID2".
                        billIdParams[index] = "@FBILLID" + index;
                        sqlParam.Add(new SqlParam(billIdParams[index], KDDbType.AnsiString, fids[index]));
                    }
                    querySql += string.Format(" WHERE T0.FOBJECTTYPEID = @FOBJECTTYPEID AND T0.FWBRuleId = @FWBRuleId AND T0.FBILLID IN ({0})", string.Join(",", billIdParams));
                }
                else if (fids.Length < 500)
                {
                    string sqlWithCardinality = StringUtils.GetSqlWithCardinality(fids.Length, "@FBILLID", 2, true);
                    sqlParam.Add(new SqlParam("@FBILLID", KDDbType.udt_varchartable, fids));
                    querySql += string.Format(" INNER JOIN {0} T1 ON (T1.FID = t0.FBILLID) WHERE T0.FOBJECTTYPEID = @FOBJECTTYPEID AND T0.FWBRuleId = @FWBRuleId ", sqlWithCardinality);
                }
                else
                {
                    templateTableData = BFUtils.CreateTempTbWithCardinality(ctx, fids);
                    querySql += string.Format(" INNER JOIN ({0}) T1 ON (T1.FID = T0.FBILLID) WHERE T0.FOBJECTTYPEID = @FOBJECTTYPEID AND T0.FWBRuleId = @FWBRuleId ", templateTableData.Item2);
                }
                List<string> netCtrlIds = new List<string>();
                using (IDataReader dTable = DBUtils.ExecuteReader(ctx, querySql, sqlParam))
                {
                    while (dTable.Read())
                    {
                        string fid = Convert.ToString(dTable[0]);
                        netCtrlIds.Add(fid);
                    }
                    dTable.Close();
                }
                // The temp table exists only on the 500-or-more path, and it is dropped after the
                // ids are read.
                if (templateTableData != null)
                {
                    if (templateTableData.Item1 != null)
                    {
                        DBUtils.DropSessionTemplateTable(ctx, templateTableData.Item1);
                    }
                }
                return netCtrlIds;
            }
        }

        /// <summary>
        /// Sleeps 300 ms before each of up to five lookups, about 1.5 s in all. On the first empty
        /// lookup it inserts the claim and returns true; otherwise it returns false.
        /// </summary>
        private bool TryBeginNetworkCtrlAgain(Context ctx, BFNetworkCtrlRequest requst, BFNetworkCtrlObjRepository repository)
        {
            int pollCount = 0;
            List<string> networkCtrlIds = null;
            do
            {
                Thread.Sleep(300);
                networkCtrlIds = GetNetworkCtrlIds(ctx, requst.NetworkCtrlObjects);
                if (networkCtrlIds == null || networkCtrlIds.Count == 0)
                {
                    BeginNetworkCtrl(requst, repository);
                    return true;
                }
                pollCount++;
            } while (pollCount < 5);
            return false;
        }
        /// <summary>
        /// 删除该业务已经超时操作占用的网控记录
        /// </summary>
        private void CommitTimeOutNetworkCtrl(Context ctx, string objectTypeId, string wbRuleId)
        {
            // DATEDIFF(HH,...) counts hour boundaries crossed, so at 12:00 a record stamped 09:59
            // gives 3 and is deleted, while one stamped 10:00 gives 2 and stays.
            string sql = "Delete T_BF_NETWORKCTRL WHERE FOBJECTTYPEID = @FOBJECTTYPEID AND FWBRuleId = @FWBRuleId AND DATEDIFF(HH,FTIME,GETDATE()) > 2";
            List<SqlParam> sqlParam = new List<SqlParam>();
            sqlParam.Add(new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, objectTypeId));
            sqlParam.Add(new SqlParam("@FWBRuleId", KDDbType.AnsiString, wbRuleId));
            // Suppressed so the purge is committed even if the caller's transaction rolls back.
            using (new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                int rowsAffected = DBUtils.Execute(ctx, sql, sqlParam);
                if (rowsAffected > 0)
                {
                    BusinessFlow.BFLogger.Info("BusinessFlow", $"BFNetworkCtrlService.CommitTimeOutNetworkCtrl.Count({rowsAffected})");
                }
            }
        }
    }
}
