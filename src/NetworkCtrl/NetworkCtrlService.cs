/*
 * Manages locks built from stored records: control objects and their pairings are kept through
 * repositories, and each running use of a control is a monitor record in T_BAS_NETWORKCTRLRECORDS
 * that later requests are checked against. The begin and batch methods resolve the set of controls
 * paired with the requested one and look up existing records on those controls for the same
 * InterID. When none exist they insert a new record, query again, and delete their own record if
 * another holder shows up. Check methods only report conflicts, commit methods delete records by
 * task ID, user, session or FID, and conflict messages are built from user names, object names and
 * operation descriptions read back from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.DataBase;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Data;

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    /// <summary>
    /// Holds no instance state: every method builds its own repositories or SQL from the Context it
    /// is given, so results depend only on the arguments and the database.
    /// </summary>
    public class NetworkCtrlService : INetworkCtrlService
    {
        public static string SQL_BatchReadNetCtrl = "SELECT a.fid FROM {0} a INNER JOIN table(fn_StrSplit(@BillId, ',', 2)) b on a.FInterId = b.fid INNER JOIN table(fn_StrSplit(@MutexNetCtrl, ',', 2)) c on a.FNetCtrlId = c.fid ;";

        /// <summary>
        /// Returns whatever the repository's Create hands back, whereas AddNetCtrlObj further down
        /// returns the object it was passed.
        /// </summary>
        public NetworkCtrlObject CreateNetCtrl(Context ctx, NetworkCtrlObject netCtrlObj)
        {
            var netWorkCtrlRepository = new NetworkCtrlObjRepository(ctx);

            return netWorkCtrlRepository.Create(netCtrlObj);
        }

        public void UpdateNetCtrl(Context ctx, NetworkCtrlObject netCtrlObj)
        {
            var netWorkCtrlRepository = new NetworkCtrlObjRepository(ctx);
            netWorkCtrlRepository.Update(netCtrlObj);
        }

        /// <summary>
        /// Deletes controls one at a time through the private overload, so each ID has its pairing
        /// rows removed before the control row itself; an empty list deletes nothing.
        /// </summary>
        public void DelNetCtrl(Context ctx, List<string> ids)
        {
            foreach (var id in ids)
            {
                DelNetCtrl(ctx, id);
            }
           
        }

        /// <summary>
        /// Removes every pairing row that names the ID on either side, then deletes the control;
        /// clearing the pairings first means no remaining pairing row still names a control that no
        /// longer exists.
        /// </summary>
        private void DelNetCtrl(Context ctx, string id)
        {
            var m_repository = new NetworkCtrlMutexObjRepository(ctx);
            // 按照过滤条件删除
            var filter = " FNETCTRLID = @FNETCTRLID OR  FMUTEXOBJID = @FMUTEXOBJID";
            var sqlParams = new List<ISqlParam>()
            {
                new SqlParam("@FNETCTRLID", KDDbType.String, id),
                new SqlParam("@FMUTEXOBJID", KDDbType.String, id)
            };
            var result = m_repository.GetNetworkCtrlMutexObjs(filter, sqlParams).Select(p => { return p.Id; });
            // Delete is only called when at least one pairing matched, so the repository is never
            // given an empty ID array here.
            if (result.Count() > 0)
            {
                m_repository.Delete(result.ToArray());
            }
            var o_repository = new NetworkCtrlObjRepository(ctx);
            o_repository.Delete(new string[] { id });
        }

        /// <summary>
        /// The filter text is handed to the repository unchanged as its condition; the overload
        /// below does the same but also passes the parameter list.
        /// </summary>
        public List<NetworkCtrlObject> GetNetCtrlList(Context ctx, string filter)
        {
            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);

            return netCtrlRepository.GetNetworkCtrlObjs(filter).ToList();
        }

        public List<NetworkCtrlObject> GetNetCtrlList(Context ctx, string filter, List<ISqlParam> sqlParams)
        {
            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlObjs(filter, sqlParams).ToList();
        }

        /// <summary>
        /// The SQL condition is looked up from SafeDoService by sqlId rather than taken from the
        /// caller, and is then passed to the repository together with the caller's parameters.
        /// </summary>
        public List<NetworkCtrlObject> GetSafeNetCtrlList(Context ctx, string sqlId, List<ISqlParam> sqlParams)
        {
            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);
            string strSql = SafeDoService.GetSqlScriptById(sqlId);
            return netCtrlRepository.GetNetworkCtrlObjs(strSql, sqlParams).ToList();
        }

        /// <summary>
        /// Reads all controls of one type with a direct query and adds a MetaObjectName column
        /// whose source depends on the type: "5" takes names from detail functions, "6" from object
        /// types, and any other value falls back to the control's own localized name. For example,
        /// type "6" gives O.FNAME from T_META_OBJECTTYPE_L in the user's locale.
        /// </summary>
        public List<NetworkCtrlObject> GetNetCtrlList4IDE(Context ctx, String type)
        {
            String colStr = " O.FNAME AS MetaObjectName ";
            String tableStr = "";
            switch (type)
            {
                case "5":
                    tableStr = " INNER JOIN T_META_CONSOLEDETAIL_L O ON N.FMETAOBJECTID=O.FDETAILFUNCID AND O.FLOCALEID= " + ctx.UserLocale.LCID;
                    break;

                case "6":
                    tableStr = " INNER JOIN T_META_OBJECTTYPE_L O ON N.FMETAOBJECTID=O.FID AND O.FLOCALEID= " + ctx.UserLocale.LCID;
                    break;

                default:
                    colStr = " NL.FNAME AS MetaObjectName ";
                    break;
            }
            // {0} is the name column, {1} the optional type-specific join and {2} the locale ID
            // for the control's own name table; the LEFT JOIN keeps controls that have no
            // localized row, with their NL columns then null.
            String sql = string.Format(@" SELECT N.*,NL.*,{0} FROM T_BAS_NETWORKCTRLOBJECT N 
                                            LEFT JOIN T_BAS_NETWORKCTRLOBJECT_L NL ON N.FID=NL.FID AND NL.FLOCALEID={2}
                                            {1}  WHERE N.FTYPE=@FTYPE", colStr, tableStr, ctx.UserLocale.LCID);

            SqlParam[] para = new SqlParam[] { new SqlParam("@FTYPE", KDDbType.Int32, type) };

            // The rows, including the computed MetaObjectName alias, are turned into objects by
            // BuildNetworkCtrlObject.
            DynamicObjectCollection objs = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, para);
            return BuildNetworkCtrlObject(ctx, objs);
        }

        public List<NetworkCtrlObject> GetNetCtrlListByIds(Context ctx, List<string> ids)
        {
            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlObjs(ids.ToArray()).ToList();
        }

        public NetworkCtrlObject GetNetCtrl(Context ctx, string id)
        {
            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);
            return netCtrlRepository.Read(id);
        }

        public NetworkCtrlMutexObject CreateNetCtrlMutex(Context ctx, NetworkCtrlMutexObject netCtrlMutexObj)
        {
            var netCtrlMutexRepository = new NetworkCtrlMutexObjRepository(ctx);
            return netCtrlMutexRepository.Create(netCtrlMutexObj);
        }

        /// <summary>
        /// Every item gets a fresh sequential GUID before the bulk insert, replacing any ID the
        /// caller set, so the objects in the passed list carry their new IDs after the call.
        /// </summary>
        public List<NetworkCtrlMutexObject> BatchCreateNetCtrlMutex(Context ctx, List<NetworkCtrlMutexObject> netCtrlMutexObjList)
        {
            foreach (var item in netCtrlMutexObjList)
            {
                item.Id=SequentialGuid.NewGuid().ToString();
            }
            var netCtrlMutexRepository = new NetworkCtrlMutexObjRepository(ctx);
            return netCtrlMutexRepository.Create(netCtrlMutexObjList);
        }

        public void UpdateNetCtrlMutex(Context ctx, NetworkCtrlMutexObject netCtrlObj)
        {
            var netCtrlMutexRepository = new NetworkCtrlMutexObjRepository(ctx);

            netCtrlMutexRepository.Update(netCtrlObj);
        }

        public void DelNetCtrlMutex(Context ctx, List<string> ids)
        {
            var netCtrlMutexRepository = new NetworkCtrlMutexObjRepository(ctx);
            var list = ids.Select(p => { return p; });
            netCtrlMutexRepository.Delete(list.ToArray());
        }

        public NetworkCtrlMutexObject GetNetCtrlMutex(Context ctx, string id)
        {
            var netCtrlRepository = new NetworkCtrlMutexObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlMutexObj(id);
        }

        public List<NetworkCtrlMutexObject> GetNetCtrlMutexList(Context ctx, string filter)
        {
            var netCtrlRepository = new NetworkCtrlMutexObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlMutexObjs(filter).ToList();
        }

        public List<NetworkCtrlMutexObject> GetNetCtrlMutexList(Context ctx, string filter, List<ISqlParam> sqlParams)
        {
            var netCtrlRepository = new NetworkCtrlMutexObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlMutexObjs(filter, sqlParams).ToList();
        }

        public List<NetworkCtrlMutexObject> GetNetCtrlMutexListByIds(Context ctx, List<string> ids)
        {
            var netCtrlRepository = new NetworkCtrlMutexObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlMutexObjs(ids.ToArray()).ToList();
        }

        public List<NetworkCtrlMutexObject> GetSafeNetCtrlMutexList(Context ctx, string sqlId, List<ISqlParam> sqlParams)
        {
            var netCtrlRepository = new NetworkCtrlMutexObjRepository(ctx);
            string strSql = SafeDoService.GetSqlScriptById(sqlId);
            return netCtrlRepository.GetNetworkCtrlMutexObjs(strSql, sqlParams).ToList();
        }
        /// <summary>
        /// Tries to take a single lock. Bill, detail-function and subsystem controls are blocked by
        /// records on any paired control for the same InterID, while other types are blocked by any
        /// record of this control at all. With no blocker it inserts a record and reads again. If
        /// more than its own record is then found, its insert is deleted and a conflict is
        /// reported, so two starts that overlap cannot both succeed. On success TaskID holds the
        /// new record's ID for CommitNetCtrl.
        /// </summary>
        public NetworkCtrlResult BeginNetCtrl(Context ctx, NetworkCtrlObject netCtrlObj, NetWorkRunTimeParam para)
        {
            if (netCtrlObj == null) {
                throw new ArgumentNullException(ResManager.LoadKDString("网控对象为空", "002002030007945", SubSystemType.BOS));
            }
                
            NetworkCtrlResult result = new NetworkCtrlResult();
            result.NetCtrlID = netCtrlObj.Id;

            List<NetWorkCtrlMonitorInfo> mInfos = null;

            /* 获取网控互斥对象 */
            List<NetworkCtrlObject> mutexNetworkCtrlObjs = null;
            // mutexNetworkCtrlObjs stays null for the other types. GetMutexMonitorInfos answers
            // null with an empty list, so for those types the re-read after the insert never
            // reports a conflict.
            if (netCtrlObj.Type == NetworkCtrlType.BillAndOperation || netCtrlObj.Type == NetworkCtrlType.DetailsFunction || netCtrlObj.Type == NetworkCtrlType.SubSystem)
            {
                mutexNetworkCtrlObjs = GetMutexNetCtrlObjs(ctx, netCtrlObj);
                mInfos = GetMutexMonitorInfos(ctx, netCtrlObj, para, mutexNetworkCtrlObjs);
            }
            else
            {
                mInfos = CanUseCurFuncforMonopolize(ctx, netCtrlObj);
            }

            if (mInfos == null || mInfos.Count <= 0)
            {
                var mInfo = CreateNetWorkCtrlMonitorInfo(ctx, netCtrlObj, para);
                mInfo.StartTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx); // 启动时间，应该用服务器时间
                var reposit = new NetWorkCtrlMInfoRepository(ctx);

                reposit.Create(mInfo);

                // 冲突的监控记录有多条的话，只用一条来返回冲突的原因
                // 用户A先打开功能X，在用户B再打开功能X，这时可以打开两次，这时A、B报冲突的原因只要一个冲突信息
                mInfos = GetMutexMonitorInfos(ctx, netCtrlObj, para, mutexNetworkCtrlObjs);
                // More than one record means someone else holds a paired control on the same
                // InterID next to the record just inserted. For example, records {other user's,
                // new} give a count of 2: the new one is dropped from the reported list and then
                // deleted.
                if(mInfos.Count > 1)
                {
                    mInfos = mInfos.Where(e => { return e.Id != mInfo.Id; }).ToList();
                    result.StartSuccess = false;
                    result.ConflictUserName = GetConflictUserName(ctx, mInfos);
                    result.Message = GetMsg(ctx, netCtrlObj, mInfos, para);
                    result.ConflictMonitorInfos = mInfos;
                    reposit.Delete(mInfo.Id); // 已经冲突了，删除最新添加的记录
                }
                else
                {
                    result.StartSuccess = true;
                    // TaskID is the new record's GUID; passing this result to CommitNetCtrl
                    // deletes exactly that record and releases the lock.
                    result.TaskID = mInfo.Id.ToString(); // 任务ID
                }
            }
            else
            {
                // 登录操作，用于备注页面的操作描述
                if (para.OperationDesc != null 
                    && para.OperationDesc.Length > (mInfos[0].OperationDesc == null ? "" : mInfos[0].OperationDesc).Length
                    && mInfos[0].NetCtrlId == netCtrlObj.Id)
                {
                    // When the first blocking record belongs to this same control and the incoming
                    // description is longer, the stored description is replaced so the record
                    // shows the fuller text, whichever user owns it; the result still reports a
                    // conflict.
                    mInfos[0].OperationDesc = para.OperationDesc;
                    var reposit = new NetWorkCtrlMInfoRepository(ctx);
                    reposit.Update(mInfos[0]);
                }
                result.StartSuccess = false;
                result.ConflictUserName = GetConflictUserName(ctx, mInfos);
                result.Message = GetMsg(ctx, netCtrlObj, mInfos, para);
                result.ConflictMonitorInfos = mInfos;
            }

            return result;
        }


        /// <summary>
        /// 分组检查网控
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="netCtrlObj"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public List<NetworkCtrlResult> CheckNetCtrl(Context ctx, NetworkCtrlObject netCtrlObj, List<NetWorkRunTimeParam> paras)
        {
            if (netCtrlObj == null)
                throw new ArgumentNullException(ResManager.LoadKDString("网控对象为空", "002002030007945", SubSystemType.BOS));

            // Produces one result per monitor record found, not one per parameter. Records owned
            // by this context's token count as success and the rest as conflicts, so parameters
            // with no record get no entry and an empty search returns an empty list.
            List<NetworkCtrlResult> results = new List<NetworkCtrlResult>();
            List<NetWorkCtrlMonitorInfo> mInfos = null;

            /* 获取网控互斥对象 */
            if (netCtrlObj.Type == NetworkCtrlType.BillAndOperation
                || netCtrlObj.Type == NetworkCtrlType.DetailsFunction
                || netCtrlObj.Type == NetworkCtrlType.SubSystem)
            {
                List<NetworkCtrlObject> mutexNetworkCtrlObjs = GetMutexNetCtrlObjs(ctx, netCtrlObj);
                mInfos = this.GetMutexMonitorInfosBatch(ctx, netCtrlObj, paras, mutexNetworkCtrlObjs);
            }
            else
            {
                mInfos = CanUseCurFuncforMonopolize(ctx, netCtrlObj);
            }

            if (mInfos != null && mInfos.Count > 0)
            {
                foreach (var info in mInfos)
                {
                    var result = new NetworkCtrlResult();
                    result.NetCtrlID = netCtrlObj.Id;
                    result.InterID = info.InterID;
                    // Ownership is judged by the session token, not the user ID, so the same
                    // user's record from another session counts as a conflict.
                    if (info.Token != ctx.ContextId)//非当前用户的
                    {
                        // The matching parameter supplies the bill name for the message; when none
                        // matches, para is null and GetMsg uses its login wording with blank
                        // names.
                        var para = paras.Where(p => p.InterID.Equals(info.InterID)).FirstOrDefault();
                        result.StartSuccess = false;
                        // Names and message are built from the whole record list, so each conflict
                        // result lists every holder, including records owned by this context.
                        result.ConflictUserName = GetConflictUserName(ctx, mInfos);
                        result.Message = GetMsg(ctx, netCtrlObj, mInfos, para);
                        result.ConflictMonitorInfos = mInfos;
                    }
                    else
                    {
                        result.StartSuccess = true;
                    }
                    results.Add(result);
                }
            }

            return results;
        }

        /// <summary>
        /// 检测到冲突的网控监控任务，传入当前的功能时，如果自己的任务单据一样，则更新命令参数
        /// 登录有命令行参数的功能时，可以检查网控是否和服务器网控有冲突，并更新冲突记录的参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="netCtrlObj">网控对象</param>
        /// <param name="para">网控运行时参数</param>
        public NetworkCtrlResult CheckUpdateNetCtrl(Context ctx, NetworkCtrlObject netCtrlObj, NetWorkRunTimeParam para)
        {
            if (netCtrlObj == null)
                throw new ArgumentNullException(ResManager.LoadKDString("网控对象为空", "002002030007945", SubSystemType.BOS));

            // Starts as a success; only a record held by another token turns StartSuccess to
            // false, and no record is ever created here.
            var result = new NetworkCtrlResult();
            result.NetCtrlID = netCtrlObj.Id;
            result.StartSuccess = true;

            List<NetWorkCtrlMonitorInfo> mInfos = null;

            /* 获取网控互斥对象 */
            if (netCtrlObj.Type == NetworkCtrlType.BillAndOperation
                || netCtrlObj.Type == NetworkCtrlType.DetailsFunction
                || netCtrlObj.Type == NetworkCtrlType.SubSystem)
            {
                List<NetworkCtrlObject> mutexNetworkCtrlObjs = GetMutexNetCtrlObjs(ctx, netCtrlObj);
                mInfos = GetMutexMonitorInfos(ctx, netCtrlObj, para, mutexNetworkCtrlObjs);
            }
            else
            {
                mInfos = CanUseCurFuncforMonopolize(ctx, netCtrlObj);
            }

            List<NetWorkCtrlMonitorInfo> us = new List<NetWorkCtrlMonitorInfo>();
            if (mInfos != null && mInfos.Count > 0)
            {
                bool hasConflict = false;
                // The loop stops at the first foreign record, so only this context's records that
                // come before it are considered for the description update.
                foreach (var info in mInfos)
                {
                    if (info.Token != ctx.ContextId)//非当前用户的
                    {
                        hasConflict = true;
                        break;
                    }
                    else // 当前用户的，考虑参数更新的情况
                    {
                        // Same rule as in BeginNetCtrl: the stored description is replaced only
                        // when the new one is longer and the record is on this very control rather
                        // than on a paired one.
                        if (para.OperationDesc != null
                              && para.OperationDesc.Length > (info.OperationDesc == null ? "" : info.OperationDesc).Length
                              && info.NetCtrlId == netCtrlObj.Id)
                        {
                            info.OperationDesc = para.OperationDesc;
                            us.Add(info);
                        }
                    }
                }

                
                // Collected description updates are saved in one call, even when a conflict was
                // also found.
                if (us.Count > 0)
                {
                    var reposit = new NetWorkCtrlMInfoRepository(ctx);
                    reposit.Update(us.ToArray());
                }
                if (hasConflict)
                {
                    result.StartSuccess = false;
                    result.ConflictUserName = GetConflictUserName(ctx, mInfos);
                    result.Message = GetMsg(ctx, netCtrlObj, mInfos, para);
                    result.ConflictMonitorInfos = mInfos;
                }
            }

            return result;
        }


        /// <summary>
        /// 批量新增网控记录(判断是否有冲突的网控记录)
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="networkCtrlObj">网控对象</param>
        /// <param name="billParamList">网控运行时参数</param>
        /// <param name="isSingleFail">是否一个失败则退出</param>
        public List<NetworkCtrlResult> BatchCreateNetCtrlRecord(Context ctx, NetworkCtrlObject networkCtrlObj,
            List<NetWorkRunTimeParam> billParamList, bool isSingleFail = false, bool isIgnoreMutexRecord = false)
        {
            // With isIgnoreMutexRecord set, both the pre-insert and the post-insert conflict
            // queries are skipped for paired control types, so a record is created for every
            // parameter without looking at existing ones.
            return BatchNetCtrl(ctx, networkCtrlObj, billParamList, isSingleFail, isIgnoreMutexRecord);
        }

        /// <summary>
        /// 批量新增网控记录(判断是否有冲突的网控记录)
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="networkCtrlObj">网控对象</param>
        /// <param name="billParamList">网控运行时参数</param>
        /// <param name="isSingleFail">是否一个失败则退出</param>
        public List<NetworkCtrlResult> BatchBeginNetCtrl(Context ctx, NetworkCtrlObject networkCtrlObj,
            List<NetWorkRunTimeParam> billParamList, bool isSingleFail = false)
        {
            // Always checks for conflicts; this is the same as BatchCreateNetCtrlRecord with
            // isIgnoreMutexRecord false.
            return BatchNetCtrl(ctx, networkCtrlObj, billParamList, isSingleFail, false);
        }

        /// <summary>
        /// 批量新增网控记录(判断是否有冲突的网控记录)
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="networkCtrlObj">网控对象</param>
        /// <param name="billParamList">网控运行时参数</param>
        /// <param name="isSingleFail">是否一个失败则退出</param>
        private List<NetworkCtrlResult> BatchNetCtrl(Context ctx, NetworkCtrlObject networkCtrlObj,
            List<NetWorkRunTimeParam> billParamList, bool isSingleFail, bool isIgnoreMutexRecord)
        {
            // Batch form of BeginNetCtrl. One query finds existing records for all InterIDs, every
            // parameter gets a result, and accepted records are inserted together. A second query
            // over the accepted InterIDs then finds any InterID holding more than one record; that
            // result is marked failed and the records just inserted for it are deleted. With
            // isSingleFail the loop stops at the first failure, and later parameters get no result
            // and no record.
            var resultList = new List<NetworkCtrlResult>();

            // 监控任务列表
            var onLineMonitorInfos = new List<NetWorkCtrlMonitorInfo>();
            // Starts as an empty list rather than null, so the Count and GroupBy calls below work
            // for non-paired types and when conflict queries are skipped.
            List<NetWorkCtrlMonitorInfo> mInfos = new List<NetWorkCtrlMonitorInfo>();

            /* 获取网控互斥对象 */
            List<NetworkCtrlObject> mutexNetworkCtrlObjs = null;
            if (networkCtrlObj.Type == NetworkCtrlType.BillAndOperation
                || networkCtrlObj.Type == NetworkCtrlType.DetailsFunction
                || networkCtrlObj.Type == NetworkCtrlType.SubSystem)
            {
                mutexNetworkCtrlObjs = GetMutexNetCtrlObjs(ctx, networkCtrlObj);
                if (!isIgnoreMutexRecord)
                {
                    mInfos = GetMutexMonitorInfosBatch(ctx, networkCtrlObj, billParamList, mutexNetworkCtrlObjs);
                }
            }
            // 业务单据互斥批量加锁的时候，查询的是当前单据的冲突记录，但是查这条记录的时候会查出其他单据互斥的记录
            // 把其他单据互斥的冲突记录（关联的单据不是当前单据）单独取出
            var conflictMonitorInfos = new List<NetWorkCtrlMonitorInfo>();

            // 判断互斥记录关联的功能是不是它自己的
            if (mInfos.Count > 0)
            {
                // Looks up FMETAOBJECTID for each distinct control ID among the found records, so
                // records that belong to a different business object can be told apart from this
                // object's own.
                string[] ctrlIds = mInfos.Select(p => { return p.NetCtrlId; }).Distinct().ToArray();
                Dictionary<string, string> dicResult = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // The fragment from GetSqlWithCardinality serves as the row source whose FID
                // column the EXISTS clause matches against the table-valued @FID parameter.
                string sqlParamTag = StringUtils.GetSqlWithCardinality(ctrlIds.Length, "@FID", 3, false);
                string sql = $"select FID, FMETAOBJECTID from T_BAS_NETWORKCTRLOBJECT where exists ({sqlParamTag} where b.FID = T_BAS_NETWORKCTRLOBJECT.FID)";

                var fidParam = new SqlParam("@FID", KDDbType.udt_nvarchartable, ctrlIds);
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, fidParam))
                {
                    while (reader.Read())
                    {
                        string fid = reader.GetString(0);
                        string metaId = reader.GetString(1);
                        // Keys compare case-insensitively, and a repeated FID simply overwrites
                        // the same entry.
                        dicResult[fid] = metaId;
                    }
                }

                // 筛选不是当前单据的冲突记录
                foreach (var item in mInfos)
                {
                    // Only records whose control has a known meta object ID different from this
                    // control's go into conflictMonitorInfos. For example, with the current object
                    // X, a record on control C whose meta ID is Y is a foreign conflict, while a
                    // control missing from the lookup is not kept.
                    if (dicResult.ContainsKey(item.NetCtrlId)
                        && !string.Equals(networkCtrlObj.MetaObjectId, dicResult[item.NetCtrlId], StringComparison.OrdinalIgnoreCase))
                    {
                        conflictMonitorInfos.Add(item);
                    }
                }
            }

            // 查询都为成功则继续创建记录
            var systemDate = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
            // Grouping by InterID gives each parameter its own list of existing records; the
            // single server time read just above is shared by every new record in the batch.
            var monitorInfosList = mInfos.GroupBy(g => g.InterID).ToDictionary(d => d.Key, v => v.ToList());


            for (int i = 0; i < billParamList.Count; i++)
            {
                var billParam = billParamList[i];

                NetworkCtrlResult result = new NetworkCtrlResult();
                result.NetCtrlID = networkCtrlObj.Id;

                List<NetWorkCtrlMonitorInfo> monitorInfos = null;
                if (networkCtrlObj.Type == NetworkCtrlType.BillAndOperation
                    || networkCtrlObj.Type == NetworkCtrlType.DetailsFunction
                    || networkCtrlObj.Type == NetworkCtrlType.SubSystem)
                {
                    // Foreign-object conflicts apply to the whole batch: if any exist, every bill
                    // fails with that same list. Only when there are none does each bill use its
                    // own InterID group, and a bill with no group has no conflict.
                    monitorInfos = conflictMonitorInfos;
                    if (monitorInfos == null || monitorInfos.Count == 0)
                    {
                        if (!monitorInfosList.TryGetValue(billParam.InterID, out monitorInfos))
                        {
                            monitorInfos = new List<NetWorkCtrlMonitorInfo>();
                        }
                    }
                }
                else
                {
                    // Exclusive types query once per parameter. Records accepted earlier in this
                    // loop are not yet saved, so they cannot block later bills in the same batch.
                    monitorInfos = CanUseCurFuncforMonopolize(ctx, networkCtrlObj);
                }

                if (monitorInfos == null || monitorInfos.Count <= 0)
                {
                    var monitorInfo = CreateNetWorkCtrlMonitorInfo(ctx, networkCtrlObj, billParam);
                    monitorInfo.StartTime = systemDate;
                    result.StartSuccess = true;
                    result.TaskID = monitorInfo.Id.ToString(); // 任务ID
                    onLineMonitorInfos.Add(monitorInfo);
                }
                else
                {
                    result.StartSuccess = false;
                    result.ConflictUserName = GetConflictUserName(ctx, monitorInfos);
                    result.Message = GetMsg(ctx, networkCtrlObj, monitorInfos, billParam);
                    result.ConflictMonitorInfos = monitorInfos;
                }
                // InterID is set after both branches so success and failure results carry it; the
                // re-check below matches results to parameters and records by it.
                result.InterID = billParam.InterID.ToString();
                resultList.Add(result);
                if (!result.StartSuccess)
                {
                    if (isSingleFail)//有一个失败则立即退出
                        break;
                }
            }
            // 批量创建
            var reposit = new NetWorkCtrlMInfoRepository(ctx);
            // All accepted records are inserted in one call before the re-check, which is what
            // lets the second query see them next to any other holder.
            reposit.Create(onLineMonitorInfos.ToArray());

            // 需要删除的新建监控记录
            var delMonitorInfos = new List<NetWorkCtrlMonitorInfo>();
            var successResults = resultList.Where(e => e.StartSuccess).ToList();
            // Only parameters whose InterID produced a success are re-checked, because failed ones
            // created no record.
            var needQueryBillParams = billParamList.Where(x => successResults.Any(t => t.InterID == x.InterID)).ToList();
            /* 再次查询成功记录的冲突情况 */
            if (!isIgnoreMutexRecord)
            {
                // When conflicts are ignored, mInfos keeps its initial empty list, so no result is
                // changed in the loop below.
                mInfos = GetMutexMonitorInfosBatch(ctx, networkCtrlObj, needQueryBillParams, mutexNetworkCtrlObjs);
            }
            // Keeps only InterIDs with two or more records after the insert. For example, records
            // [new on 1001, other on 1001, new on 1002] keep the two on 1001, and 1002 stays
            // successful.
            var multiMonitorInfos = mInfos.GroupBy(g => g.InterID).Where(w => w.Count() > 1).SelectMany(s => s).ToList();
            foreach (var res in resultList)
            {
                var curMInfos = multiMonitorInfos
                    .Where(e => string.Equals(e.InterID, res.InterID, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (curMInfos.Count > 0)
                {
                    // 冲突时，删除本次新建的记录
                    var newInfos = onLineMonitorInfos
                        .Where(e => string.Equals(e.InterID, res.InterID, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    if (newInfos.Count > 0)
                    {
                        delMonitorInfos.AddRange(newInfos);
                    }

                    // 冲突的原因只用其他的监控记录
                    curMInfos = curMInfos.Where(e => newInfos.All(v => v.Id != e.Id)).ToList();
                    var para = needQueryBillParams.FirstOrDefault(p => string.Equals(p.InterID, res.InterID, StringComparison.OrdinalIgnoreCase));

                    res.StartSuccess = false;
                    res.ConflictUserName = GetConflictUserName(ctx, curMInfos);
                    res.Message = GetMsg(ctx, networkCtrlObj, curMInfos, para);
                    res.ConflictMonitorInfos = curMInfos;
                }
            }
            if (delMonitorInfos.Count > 0)
            {
                // Distinct is needed because two results sharing an InterID each add all new
                // records for that InterID, which would queue the same IDs twice.
                string[] delIds = delMonitorInfos.Select(e => e.Id).Distinct().ToArray();
                reposit.Delete(delIds);
            }

            return resultList;
        }

        /// <summary>
        /// 提交网控
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="result">网控结果</param>
        public bool CommitNetCtrl(Context ctx, NetworkCtrlResult result)
        {
            // Releases one lock by deleting the record whose ID equals the TaskID set when it
            // started; it always returns true.
            var reposit = new NetWorkCtrlMInfoRepository(ctx);
            reposit.Delete(result.TaskID);

            return true;
        }

        /// <summary>
        /// 提交网控
        /// </summary>
        /// <param name="ctx">应用香下文</param>
        /// <param name="netWorkCtrlResults">网控结果列表</param>
        public bool BatchCommitNetCtrl(Context ctx, List<NetworkCtrlResult> netWorkCtrlResults)
        {
            if (netWorkCtrlResults != null && netWorkCtrlResults.Count > 0)
            {
                // 过滤掉任务ID为空的对象，去重
                var fids = netWorkCtrlResults.Where(p => { return !string.IsNullOrWhiteSpace(p.TaskID); })
                                            .Select(p => { return p.TaskID; }).Distinct().ToArray();
                if (fids.Length == 0) return true;

                // 批量删除
                DeleteNetCtrlByIds(ctx, fids.ToList());
            }

            return true;
        }

        //提交用户我打开的功能网控任务
        public void CommitNetCtrlByUser(Context ctx)
        {
            // 获取当前用户改上下文的所有网控任务
            string strSql = string.Format(@"SELECT * FROM T_BAS_NETWORKCTRLRECORDS WHERE FUSERID=@FUSERID AND FTOKEN=@FTOKEN");
            // The query is limited to both this user and this session token, so the same user's
            // records from other sessions are left in place.
            var sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            sqlParams.Add(new SqlParam("@FTOKEN", KDDbType.String, ctx.ContextId));
            List<string> ids = new List<string>();
            using (var reader = DBUtils.ExecuteReader(ctx, strSql, sqlParams))
            {
                // Reading reader["FManualClear"] from a result that has no such column would
                // throw, so the schema is checked first; when the column is missing, every row is
                // deleted.
                var hascol = false;
                System.Data.DataTable schemaTable = reader.GetSchemaTable();
                if (schemaTable != null)
                {
                    for (int i = 0; i < schemaTable.Rows.Count; i++)
                    {
                        System.Data.DataRow row = schemaTable.Rows[i];
                        string strCol = row["ColumnName"].ToString();
                        // The loop breaks on a match; without one, hascol is overwritten by each
                        // later column and ends up false.
                        hascol = strCol.EqualsIgnoreCase("FManualClear");
                        if (hascol)
                        {
                            break;
                        }
                    }
                }
                while (reader.Read())
                {
                    if (hascol && reader["FManualClear"].ToString() == "1") //如果网控锁定类别标记是手工要求一级管控，暂不清除
                    {
                        continue;
                    }
                    else
                    {
                        ids.Add(reader["FID"].ToString());
                    }
                }
            }
           // 批量删除
           DeleteNetCtrlByIds(ctx, ids);
        }

        /// <summary>
        /// 根据操作用户这些信息
        /// </summary>
        /// <param name="ctx"></param>
        public void CommitNetCtrByUserID(Context ctx)
        {
            // 获取当前用户改上下文的所有网控任务
            string strSql = string.Format(@"SELECT * FROM T_BAS_NETWORKCTRLRECORDS WHERE FUSERID=@FUSERID");
            // Same as CommitNetCtrlByUser but without the token condition, so records from every
            // session of this user are cleared; rows flagged FManualClear "1" are kept, and
            // BFNetworkCtrlServiceHelper is then called with the same context.
            var sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            List<string> ids = new List<string>();
            using (var reader = DBUtils.ExecuteReader(ctx, strSql, sqlParams))
            {
                var hascol = false;
                System.Data.DataTable schemaTable = reader.GetSchemaTable();
                if (schemaTable != null)
                {
                    for (int i = 0; i < schemaTable.Rows.Count; i++)
                    {
                        System.Data.DataRow row = schemaTable.Rows[i];
                        string strCol = row["ColumnName"].ToString();
                        hascol = strCol.EqualsIgnoreCase("FManualClear");
                        if (hascol)
                        {
                            break;
                        }
                    }
                }

                while (reader.Read())
                {
                    if (hascol && reader["FManualClear"].ToString() == "1") //如果网控锁定类别标记是手工要求一级管控，暂不清除
                    {
                        continue;
                    }
                    else
                    {
                        ids.Add(reader["FID"].ToString());
                    }
                }
            }

            
            // 批量删除
            DeleteNetCtrlByIds(ctx, ids);

            BFNetworkCtrlServiceHelper.CommitNetCtrByUserID(ctx);
        }

        /// <summary>
        /// 按FID批量强制关闭冲突和设计器冲突记录
        /// 强制关闭指的是：无论锁定方是谁以及和当前上下文无关，都删除记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="fids">记录主键</param>
        public void BatchForceCommitNetCtrlByFID(Context ctx, List<string> fids)
        {
            // An empty list returns before any metadata is loaded or any log is written.
            if (fids.Count == 0)
            {
                return;
            }

            // 写日志的业务对象
            var filterIds = fids.Select(p => p == null ? null : p.Replace("'", "''"));
            // Only IDs that the logging step actually read are deleted; if logging throws, it
            // returns an empty list and nothing is deleted.
            var colLogs = AddNetworkCtrlLogsForAuto(ctx, $"FID in ('{string.Join("','", filterIds)}')");

            // 批量删除
            DeleteNetCtrlByIds(ctx, colLogs);
        }

        /// <summary>
        /// 按FID批量关闭冲突和设计器冲突记录
        /// 批量删除不写日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="fids">记录主键</param>
        public void BatchCommitNetCtrlByFID(Context ctx, List<string> fids)
        {
            // Deletes by FID straight away, without reading the records or writing log entries
            // first.
            if (fids == null || fids.Count == 0)
                return;

            // 批量删除
            DeleteNetCtrlByIds(ctx, fids);
        }

        /// <summary>
        /// 添加强制关闭日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="filter">过滤器</param>
        /// <returns></returns>
        private List<string> AddNetworkCtrlLogsForAuto(Context ctx, string filter)
        {
            // Loads the BOS_NetWorkCtrlMonitor form metadata, reads the records matching the
            // filter through the view service, writes one log entry per record and returns the IDs
            // of all records read. Any exception, including one from writing the logs, is
            // swallowed and gives an empty list.
            var result = new List<string>();

            try
            {
                var colLogObj = new List<LogObject>();
                MetaDataService meta = new MetaDataService();

                var loadResult = meta.Load(ctx, "BOS_NetWorkCtrlMonitor", true);
                var form = loadResult as FormMetadata;

                // Missing or non-form metadata also gives an empty list, so the caller deletes
                // nothing.
                if (form == null)
                    return new List<string>();

                BaseDataField fNetCtrlID = form.BusinessInfo.GetField("FNetCtrlID") as BaseDataField;
                BaseDataField fNetCtrlType = form.BusinessInfo.GetField("FNetCtrlType") as BaseDataField;
                BaseDataField fStartMenId = form.BusinessInfo.GetField("FUserId") as BaseDataField;

                var objectTypeId = form.BusinessInfo.GetForm().Id;
                var subSystemId = form.BusinessInfo.GetForm().SubsysId;
                var operatingEnvironment = OperatingEnvironment.Foreground;
                var logType = ResManager.LoadKDString("自动清除网控", "002002030033710", SubSystemType.BOS);

                var viewService = ServiceFactory.GetViewService(ctx);

                var filterParam = new OQLFilter();
                filterParam.Add(new OQLFilterHeadEntityItem() { EntityKey = "FBillHead", FilterString = filter });

                // 冲突数据
                var dy = viewService.Load(ctx, form.BusinessInfo, null, filterParam);
                foreach (var arr in dy)
                {
                    // A log entry needs all three reference fields. When any of them is absent
                    // from the metadata the record is not logged, but its ID is still returned and
                    // deleted.
                    if (fStartMenId != null && fNetCtrlID != null && fNetCtrlType != null)
                    {
                        // The description is filled with the starting user's name, the operation
                        // description, the control's name, the control type and the start time,
                        // each read from the loaded record.
                        var obj = new LogObject()
                        {
                            pkValue = Convert.ToString(arr["Id"]),
                            Description = string.Format(
                            ResManager.LoadKDString("删除“{0}的{1}”的冲突操作记录成功。该网控名称为“{2}”，网控类型为“{3}”，启动时间为“{4}”。", "00215181000005721", SubSystemType.BOS),
                            fStartMenId.GetRefPropertyValue(arr[fStartMenId.PropertyName], fStartMenId.SrcDisplayFieldName),
                            Convert.ToString(arr["OperationDesc"]),
                            fNetCtrlID.GetRefPropertyValue(arr[fNetCtrlID.PropertyName], fNetCtrlID.SrcDisplayFieldName),
                            fNetCtrlType.GetRefPropertyValue(arr[fNetCtrlType.PropertyName], fNetCtrlType.SrcDisplayFieldName),
                            Convert.ToString(arr["Time"])),
                            OperateName = logType,
                            ObjectTypeId = objectTypeId,
                            SubSystemId = subSystemId,
                            Environment = operatingEnvironment
                        };

                        colLogObj.Add(obj);
                    }

                    result.Add(Convert.ToString(arr["Id"]));
                }

                // BatchWriteLog is only called when at least one entry was built; if it fails, the
                // catch returns an empty list and the IDs gathered so far are discarded.
                if (colLogObj.Count > 0)
                {
                    //将日志列表信息添加到日志表中
                    var logService = ServiceHelper.GetService<ILogService>();
                    logService.BatchWriteLog(ctx, colLogObj);
                }
            }
            catch
            {
                return new List<string>();
            }

            return result;
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ids"></param>
        private void DeleteNetCtrlByIds(Context ctx, List<string> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            // Builds one parameterized DELETE per ID and runs them all in a single ExecuteBatch
            // call; null or empty input returns before any statement is built.
            var sqlObjs = new List<SqlObject>();
            foreach (var id in ids)
            {
                var obj = new SqlObject("DELETE FROM T_BAS_NETWORKCTRLRECORDS where FID = @FID",
                        new SqlParam("@FID", KDDbType.String, id));
                sqlObjs.Add(obj);
            }

            DBUtils.ExecuteBatch(ctx, sqlObjs);
        }

        //删除设计器选择的网控
        public bool CommitDesignerNetCtrl(Context ctx, string formId)
        {
            // Removes designer locks on one form: records on the fixed control 'BOSDeginerNetCtrl'
            // whose InterID is the form ID.
            var sqlParams = new List<ISqlParam>();
            string filter = $" FNetCtrlId='BOSDeginerNetCtrl' ";
            filter += $" AND FINTERID=@FINTERID ";

            sqlParams.Add(new SqlParam("@FINTERID", KDDbType.String, formId));
            var reposit = new NetWorkCtrlMInfoRepository(ctx);
            var mInfos = reposit.GetNetworkCtrlMInfos(filter, sqlParams).ToList();
            if (mInfos.Count > 0)
            {
                // Only records started by the current user qualify, or all of them when the user
                // ID is 16394. The method returns false only when records exist and none qualify;
                // no records at all still returns true.
                var fids = mInfos.Where(a => a.StartMenID == ctx.UserId || ctx.UserId == 16394)
                               .Select(a => a.Id).ToArray();
                if (fids.Length == 0)
                    return false;
                reposit.Delete(fids);
            }
            return true;
        }

        /// <summary>
        /// 新增网控对象，写启用用户权限
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="obj">网控对象</param>
        /// <returns>网控对象</returns>
        public NetworkCtrlObject AddNetCtrlObj(Context ctx, NetworkCtrlObject obj)
        {
            // Returns the object that was passed in, not the repository's return value.
            var repository = new NetworkCtrlObjRepository(ctx);
            repository.Create(obj);

            return obj;
        }
        /// <summary>
        /// 新增网控互斥对象，写启用用户权限
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="obj">网控互斥对象</param>
        /// <returns>网控互斥对象</returns>
        public NetworkCtrlMutexObject AddMutexNetCtrlObj(Context ctx, NetworkCtrlMutexObject obj)
        {
            var repository = new NetworkCtrlMutexObjRepository(ctx);
            repository.Create(obj);

            return obj;
        }

        /// <summary>
        /// 当网控类型为独占网控时，方便登录进行业务检测
        /// 有监控记录，则当前网控被独占，不能被使用
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <param name="netCtrlObj">网控对象</param>
        /// <returns></returns>
        private List<NetWorkCtrlMonitorInfo> CanUseCurFuncforMonopolize(Context ctx, NetworkCtrlObject netCtrlObj)
        {
            // Any record of this control is returned, whatever its user, token or InterID.
            // BeginNetCtrl and BatchNetCtrl treat a non-empty list as blocked, so even the
            // caller's own earlier record blocks a new start.
            string filter = " FNETCTRLID = @FNETCTRLID  ";
            var reposit = new NetWorkCtrlMInfoRepository(ctx);
            var sqlParams = new List<ISqlParam>();
            sqlParams.Add(new SqlParam("@FNETCTRLID", KDDbType.String, netCtrlObj.Id));
            return reposit.GetNetworkCtrlMInfos(filter, sqlParams).ToList();
        }

        /// <summary>
        /// 查询互斥的监控信息
        /// </summary> 
        /// <param name="ctx">应用上下文</param>
        /// <param name="netCtrlObj">网控对象</param>
        /// <param name="para">网控参数</param>
        /// <param name="mutexNetworkCtrlObjs">网控互斥对象列表</param>
        private List<NetWorkCtrlMonitorInfo> GetMutexMonitorInfos(Context ctx, NetworkCtrlObject netCtrlObj, NetWorkRunTimeParam para, List<NetworkCtrlObject> mutexNetworkCtrlObjs)
        {   
            // Returns records on any paired control for the requested InterID, plus records on
            // controls paired with this one through other business objects.
            List<NetWorkCtrlMonitorInfo> mInfos = new List<NetWorkCtrlMonitorInfo>();

            // A null or empty list of paired controls returns an empty list without querying.
            var count = mutexNetworkCtrlObjs == null ? 0 : mutexNetworkCtrlObjs.Count;
            if (count == 0)
                return mInfos;

            // 自己的网控ID已存在于网控互斥关系中
            var reposit = new NetWorkCtrlMInfoRepository(ctx);
            var sqlParams = new List<ISqlParam>();
            var filter = "";

            // A single control uses a plain equality parameter; several are passed as a
            // table-valued parameter that GetSqlWithCardinality expands into the IN source.
            if (count == 1)
            {
                filter = " FNETCTRLID =@FNETCTRLID ";
                sqlParams.Add(new SqlParam("@FNETCTRLID", KDDbType.String, mutexNetworkCtrlObjs[0].Id));
            }
            else
            {
                var mutexNetworkCtrlObjIds = mutexNetworkCtrlObjs.Select(p => { return p.Id; }).ToList();

                var netCtrlIdPara = StringUtils.GetSqlWithCardinality(mutexNetworkCtrlObjIds.Count, "@FNETCTRLID");
                filter = string.Format("FNETCTRLID IN {0}", netCtrlIdPara);
                sqlParams.Add(new SqlParam("@FNETCTRLID", KDDbType.udt_nvarchartable, mutexNetworkCtrlObjIds.ToArray()));
            }

            /* 业务单据互斥时，相互冲突的记录里面，还包含与其他单据的网控对象互斥的记录，
             * 因此增加条件，同时查询其他单据的网控对象的监控记录
             */
            var otherCtrls = GetMutexNetCtrlObjsOther(ctx, netCtrlObj);
            // The InterID condition is ANDed onto the control condition, and the clause added
            // below is joined with OR. Because AND binds tighter than OR, records on those other
            // controls match for any InterID.
            filter = $" {filter}  AND  FINTERID = @FINTERID ";

            sqlParams.Add(new SqlParam("@FINTERID", KDDbType.String, para.InterID));

            if (otherCtrls != null && otherCtrls.Count > 0)
            {
                var pkValue = otherCtrls.Select(p => { return p.Id; }).ToList();
                var FNETCTRLIDPara = StringUtils.GetSqlWithCardinality(pkValue.Count, "@PKValue");
                var strWhere = $"OR FNETCTRLID IN {FNETCTRLIDPara}";
                sqlParams.Add(new SqlParam("@PKValue", KDDbType.udt_nvarchartable, pkValue.ToArray()));
                filter += strWhere;
            }
            // 从数据库中直接查询
            mInfos = reposit.GetNetworkCtrlMInfos(filter, sqlParams).ToList();

            return mInfos;
        }

        /// <summary>
        /// 批量查询监控任务
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="netCtrlObj">网控对象</param>
        /// <param name="billParamList">网控参数列表</param>
        /// <param name="mutexNetworkCtrlObjs">网控互斥对象列表</param>
        private List<NetWorkCtrlMonitorInfo> GetMutexMonitorInfosBatch(Context ctx, NetworkCtrlObject netCtrlObj,
           List<NetWorkRunTimeParam> billParamList, List<NetworkCtrlObject> mutexNetworkCtrlObjs)
        {
            // Works in two steps: one SQL query collects the matching record FIDs, and the full
            // records are then loaded by those FIDs. An empty list comes back when no paired
            // control is given or no row matches.
            var mInfos = new List<NetWorkCtrlMonitorInfo>();
            #region 拼装sql
            StringBuilder sbSQL = new StringBuilder();
            string FilterString = string.Empty, BillIdsString = string.Empty;
            List<SqlParam> sqlParams = new List<SqlParam>();

            var count = mutexNetworkCtrlObjs == null ? 0 : mutexNetworkCtrlObjs.Count;
            if (count == 0)
                return mInfos;

            sbSQL.AppendFormat("SELECT A.FID FROM {0} A", "T_BAS_NETWORKCTRLRECORDS");
            // One control is filtered by equality in WHERE; several are joined as the table-valued
            // row source C instead, leaving FilterString empty.
            if (count == 1)
            {
                // 没有Join条件,默认是网控对象互斥,单据只和自己的网控对象一致
                FilterString = " A.FNETCTRLID = @FNETCTRLID";
                sqlParams.Add(new SqlParam("@FNETCTRLID", KDDbType.String, mutexNetworkCtrlObjs[0].Id));
            }
            else
            {
                var mutexNetworkCtrlObjIds = mutexNetworkCtrlObjs.Select(p => { return p.Id; }).ToArray();
                var FNETCTRLID = StringUtils.GetSqlWithCardinality(mutexNetworkCtrlObjIds.Length, "@MutexNetCtrl");
                sbSQL.Append($" INNER JOIN {FNETCTRLID} C ON A.FNETCTRLID = C.FID ");
                sqlParams.Add(new SqlParam("@MutexNetCtrl", KDDbType.udt_nvarchartable, mutexNetworkCtrlObjIds));
            }

            // InterIDs are de-duplicated. One becomes an equality condition, several are joined as
            // row source B, and an empty parameter list adds no InterID condition at all.
            string[] ids = billParamList.Select(p => { return p.InterID; }).ToList().Distinct().ToArray();
            int idsCount = ids.Length;
            if (idsCount == 1)
            {
                // 只有一个的话直接用语句查询,不用Join
                BillIdsString = " A.FINTERID = @FINTERID";
                sqlParams.Add(new SqlParam("@FINTERID", KDDbType.String, ids[0]));
            }
            else if (idsCount > 1)
            {
                var FINTERID = StringUtils.GetSqlWithCardinality(ids.Length, "@BillIds");
                // 批量配置
                sbSQL.Append($" INNER JOIN {FINTERID} B ON A.FINTERID = B.FID");
                sqlParams.Add(new SqlParam("@BillIds", KDDbType.udt_nvarchartable, ids.ToArray()));
            }
            // WHERE, and with it the other-object clause, is only added when at least one equality
            // condition exists. With several controls and several bills, the joins alone filter
            // the rows and controls from other objects are not looked at.
            if (!string.IsNullOrWhiteSpace(FilterString) || !string.IsNullOrWhiteSpace(BillIdsString))
            {
                string strWhere = StringUtils.JoinFilterString(FilterString, BillIdsString, "AND");
                sbSQL.AppendFormat(" WHERE {0}", strWhere);

                var otherCtrls = GetMutexNetCtrlObjsOther(ctx, netCtrlObj);
                // 有业务单据检查的其它单据
                if (otherCtrls != null && otherCtrls.Count > 0)
                {
                    var pkValue = otherCtrls.Select(p => { return p.Id; }).ToList();
                    var FNETCTRLIDS = StringUtils.GetSqlWithCardinality(pkValue.Count, "@FNETCTRLIDS");
                    // This OR alternative bypasses the WHERE conditions before it but not the
                    // INNER JOINs above, so its rows still have to match any joined control or
                    // bill list.
                    sbSQL.Append($" OR FNETCTRLID IN {FNETCTRLIDS} ");
                    sqlParams.Add(new SqlParam("FNETCTRLIDS", KDDbType.udt_nvarchartable, pkValue.ToArray()));
                }
            }
            #endregion

            List<string> ids1 = new List<string>();
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sbSQL.ToString(), sqlParams))
            {
                while (dataReader.Read())
                {
                    string id = Convert.ToString(dataReader[0]);
                    ids1.Add(id);
                }
                dataReader.Close();
            }

            if (ids1.Count == 0)
            {
                return mInfos;
            }

            // The second round trip loads the complete monitor records for the FIDs collected
            // above.
            var mInfosList = new NetWorkCtrlMInfoRepository(ctx).GetNetworkCtrlMInfos(ids1.ToArray()).ToList();

            return mInfosList;
        }

        /// <summary>
        /// 获取某个网控对象的所有互斥对象(包括自己),组可以互斥
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="netCtrlObj">网控对象</param>
        /// <returns>网控对象列表</returns>
        private List<NetworkCtrlObject> GetMutexNetCtrlObjs(Context ctx, NetworkCtrlObject netCtrlObj)
        {
            // 获取自己相关的网控互斥对象
            var filter = " FNETCTRLID = @FNETCTRLID OR FMUTEXOBJID = @FMUTEXOBJID";
            // Pairings are read from both sides: a row where this control is FNETCTRLID
            // contributes its FMUTEXOBJID, and a row where it is FMUTEXOBJID contributes its
            // FNETCTRLID.
            var reposit = new NetworkCtrlMutexObjRepository(ctx);
            var sqlParams = new List<ISqlParam>();
            sqlParams.Add(new SqlParam("@FNETCTRLID", KDDbType.String, netCtrlObj.Id));
            sqlParams.Add(new SqlParam("@FMUTEXOBJID", KDDbType.String, netCtrlObj.Id));
            var nCtrlMutexObjs = reposit.GetNetworkCtrlMutexObjs(filter, sqlParams);
            var objIds = new HashSet<string>();
            // With no pairing at all, the control is its only paired object. Once pairings exist,
            // it is included only if some row names it on both sides; for example, rows (A,B) and
            // (C,A) give {B, C} for control A.
            if (nCtrlMutexObjs == null || nCtrlMutexObjs.Length == 0)
                return new List<NetworkCtrlObject>() { netCtrlObj };

            // 获取
            foreach (var item in nCtrlMutexObjs)
            {
                if (item.NetCtrlId == netCtrlObj.Id)
                {
                    if (!objIds.Contains(item.MutexObjId)) objIds.Add(item.MutexObjId);
                }
                else
                {
                    if (!objIds.Contains(item.NetCtrlId)) objIds.Add(item.NetCtrlId);
                }
            }

            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlObjs(objIds.ToArray()).ToList();
        }

        /// <summary>
        /// 获取非自己初始的网控互斥对象，用于单据的一对多情况
        /// </summary>
        /// <param name="ctx">应用上下文</param>
        /// <param name="netCtrlObj">网控对象</param>
        /// <returns>网控对象列表</returns>
        private List<NetworkCtrlObject> GetMutexNetCtrlObjsOther(Context ctx, NetworkCtrlObject netCtrlObj)
        {
            // Collects controls paired with this one whose business object differs from this
            // control's own, from either side of the pairing. It returns null, not an empty list,
            // when there are none, and both callers check for that.
            HashSet<string> pks = new HashSet<string>();

            // 获取MutexObjId是自己,且NetCtrlId不是当前单据的
            GetMutexNetCtrlObjsOtherIdByFNETCTRLID(ctx, netCtrlObj, pks);
            // 获取NetCtrlId是自己,且MutexObjId不是当前单据的
            GetMutexNetCtrlObjsOtherIdByMUTEXOBJID(ctx, netCtrlObj, pks);

            if (pks.Count < 1)
                return null;

            var netCtrlRepository = new NetworkCtrlObjRepository(ctx);
            return netCtrlRepository.GetNetworkCtrlObjs(pks.ToArray()).ToList();
        }

        /// <summary>
        /// 添加判断条件的，MutexObjId是自己,且NetCtrlId不属于当前单据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="netCtrlObj"></param>
        /// <param name="pks"></param>
        private void GetMutexNetCtrlObjsOtherIdByFNETCTRLID(Context ctx, NetworkCtrlObject netCtrlObj, HashSet<string> pks)
        {
            // 查找MutexObjId是自己的，并且排除掉NetCtrlId属于当前单据的互斥记录
            string filter = @" FMUTEXOBJID = @FMUTEXOBJID
                               AND NOT EXISTS
                             (SELECT 1
                                      FROM T_BAS_NETWORKCTRLOBJECT
                                     WHERE FMETAOBJECTID = @FMETAOBJECTID
                                       AND FID = T_BAS_NETWORKCTRLMUTEX.FNETCTRLID)";

            // NOT EXISTS drops pairings whose FNETCTRLID control has this control's FMETAOBJECTID,
            // leaving only partners from other business objects; the subquery correlates by naming
            // the outer table T_BAS_NETWORKCTRLMUTEX directly.
            var reposit = new NetworkCtrlMutexObjRepository(ctx);
            var sqlParams0 = new List<ISqlParam>();

            sqlParams0.Add(new SqlParam("@FMUTEXOBJID", KDDbType.String, netCtrlObj.Id));
            sqlParams0.Add(new SqlParam("@FMETAOBJECTID", KDDbType.String, netCtrlObj.MetaObjectId));

            var mutexObjs = reposit.GetNetworkCtrlMutexObjs(filter, sqlParams0);

            if (mutexObjs == null || mutexObjs.Length == 0)
                return;

            // 记录互斥记录的FNETCTRLID
            foreach (var item in mutexObjs)
            {
                if (!pks.Contains(item.NetCtrlId))
                    pks.Add(item.NetCtrlId);
            }
        }

        /// <summary>
        /// 添加判断条件的，NetCtrlId是自己，且MutexObjId不属于当前单据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="netCtrlObj"></param>
        /// <param name="pks"></param>
        private void GetMutexNetCtrlObjsOtherIdByMUTEXOBJID(Context ctx, NetworkCtrlObject netCtrlObj, HashSet<string> pks)
        {
            // 查找FNETCTRLID是自己的，并且排除掉MutexObjId属于当前单据的互斥记录
            string filter = @"FNETCTRLID = @FNETCTRLID
                             AND NOT EXISTS (SELECT 1
                                FROM T_BAS_NETWORKCTRLOBJECT
                               WHERE FMETAOBJECTID = @FMETAOBJECTID
                                 AND FID = T_BAS_NETWORKCTRLMUTEX.FMUTEXOBJID)";

            // Mirror of the previous helper: pairings whose FMUTEXOBJID control belongs to the
            // same business object are dropped, and the surviving FMUTEXOBJID values are added.
            var reposit = new NetworkCtrlMutexObjRepository(ctx);
            var sqlParams0 = new List<ISqlParam>();
            sqlParams0.Add(new SqlParam("@FNETCTRLID", KDDbType.String, netCtrlObj.Id));
            sqlParams0.Add(new SqlParam("@FMETAOBJECTID", KDDbType.String, netCtrlObj.MetaObjectId));

            var mutexObjs = reposit.GetNetworkCtrlMutexObjs(filter, sqlParams0);

            if (mutexObjs == null || mutexObjs.Length == 0)
                return;

            foreach (var item in mutexObjs)
            {
                if (!pks.Contains(item.MutexObjId))
                    pks.Add(item.MutexObjId);
            }
        }


        private NetWorkCtrlMonitorInfo CreateNetWorkCtrlMonitorInfo(Context ctx, NetworkCtrlObject networkCtrlObj, NetWorkRunTimeParam billParam)
        {
            // Builds an unsaved record for the current context with a new sequential GUID as its
            // ID; callers set StartTime and insert it.
            var monitorInfo = new NetWorkCtrlMonitorInfo();
            monitorInfo.Id = SequentialGuid.NewGuid().ToString();
            monitorInfo.NetCtrlType = networkCtrlObj.Type;
            // The organization defaults to 1 when the context has no current organization.
            monitorInfo.OrgID = ctx.CurrentOrganizationInfo == null ? 1 : ctx.CurrentOrganizationInfo.ID;
            monitorInfo.StartMenID = Convert.ToInt32(ctx.UserId);
            monitorInfo.ComputerName = ctx.ComputerName;
            monitorInfo.IP = ctx.IpAddress;
            monitorInfo.NetCtrlId = networkCtrlObj.Id;
            monitorInfo.OperationDesc = billParam.OperationDesc;
            monitorInfo.InterID = "-1";
            monitorInfo.Token = ctx.ContextId;


            // 监控任务ID = -1，表示作用于整个对象；独占数据中心时不用配置
            if (networkCtrlObj.Type != NetworkCtrlType.Datacenter)
            {
                // Only bill-and-operation records are tied to a bill, taking the parameter's
                // InterID and OperationName. Other non-datacenter types keep InterID "-1" and take
                // FuncDeatilID, and datacenter records set neither.
                if (networkCtrlObj.Type == NetworkCtrlType.BillAndOperation)
                {
                    monitorInfo.InterID = billParam.InterID.ToString();
                    monitorInfo.FuncDeatilId = (string)billParam.OperationName;
                }
                else
                {
                    monitorInfo.FuncDeatilId = billParam.FuncDeatilID;
                }
            }
            return monitorInfo;
        }


        #region 后台方法

        /// <summary>
        /// 获取冲突用户名称
        /// </summary>
        /// <param name="mInfos"></param>
        /// <returns></returns>
        private string GetConflictUserName(Context ctx, List<NetWorkCtrlMonitorInfo> mInfos)
        {
            // Collects the distinct starter user IDs, fetches their names from T_SEC_USER in one
            // query and joins them with commas, in the order the query returns them; no records or
            // no matching users give an empty string.
            List<int> ids = new List<int>();
            List<string> Names = new List<string>();
            foreach (var mInfo in mInfos)
            {
                if (!ids.Contains(mInfo.StartMenID))
                {
                    ids.Add(mInfo.StartMenID);
                }
            }
            //关联查询用户表
            if (ids.Count > 0)
            {
                string builder1 = StringUtils.GetSqlWithCardinality(ids.Count, "@PKValue", 1);

                var sql = $"SELECT FNAME FROM T_SEC_USER WHERE FUSERID IN {builder1}";
                var sqlParams_WHERE = new List<SqlParam>();
                sqlParams_WHERE.Add(new SqlParam("@PKValue", KDDbType.udt_inttable, ids.ToArray()));

                var dataSet = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sql, sqlParams_WHERE);
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
                    {
                        Names.Add(row[0].ToString());
                    }
                }
            }
            if (Names.Count > 0)
            {
                return string.Join(",", Names);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取冲突对象的名称 比如控制为系统时，冲突的对象的名称为系统的名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="mInfos"></param>
        /// <returns></returns>
        private string GetConflictObjName(Context ctx, List<NetWorkCtrlMonitorInfo> mInfos)
        {
            // Loads the distinct controls named by the records and uses the type of the first one
            // loaded to decide how their meta object IDs are named: subsystem IDs through
            // BOS_SubSystem, detail-function IDs through BOS_ConsoleDetailFunc, and any other type
            // gives an empty string.
            if (mInfos == null || mInfos.Count <= 0)
            {
                return "";
            }
            List<string> conflictIDs = new List<string>();
            foreach (var mInfo in mInfos)
            {
                if (!conflictIDs.Contains(mInfo.NetCtrlId))
                {
                    conflictIDs.Add(mInfo.NetCtrlId);
                }
            }
            NetworkCtrlObjRepository reposit = new NetworkCtrlObjRepository(ctx);
            var networkCtrlObjs = reposit.GetNetworkCtrlObjs(conflictIDs.ToArray()).ToList();
            if (networkCtrlObjs == null || networkCtrlObjs.Count <= 0)
            {
                return "";
            }
            List<string> IDs = new List<string>();
            foreach (var obj in networkCtrlObjs)
            {
                IDs.Add(obj.MetaObjectId);
            }

            switch (networkCtrlObjs[0].Type)
            {
                case NetworkCtrlType.SubSystem: return GetSubSystemNameByID(ctx, IDs);
                case NetworkCtrlType.DetailsFunction: return GetDetailsFuncNameByID(ctx, IDs);
                default:
                    return "";
            }
        }

        /// <summary>
        /// 获取冲突操作名称（对于业务对象，抢锁的子功能名称）
        /// </summary>
        /// <param name="mInfos"></param>
        /// <returns></returns>
        private string GetConflictOperationName(List<NetWorkCtrlMonitorInfo> mInfos)
        {
            // Removes duplicates by FuncDeatilId and shows the first record's OperationDesc, or
            // the ID itself when that is empty. For example, records (Save,"Saving"), (Save,""),
            // (Audit,"") give [Saving,Audit].
            List<string> FuncDeatilIds = new List<string>();
            List<string> operationNames = new List<string>();
            foreach (var mInfo in mInfos)
            {
                if (!FuncDeatilIds.Contains(mInfo.FuncDeatilId))
                {
                    FuncDeatilIds.Add(mInfo.FuncDeatilId);
                    var OperationName = string.IsNullOrEmpty(mInfo.OperationDesc) ? mInfo.FuncDeatilId : mInfo.OperationDesc;
                    operationNames.Add(OperationName);
                }
            }
            return "[" + string.Join(",", operationNames.ToArray()) + "]";
        }
        /// <summary>
        /// 获取信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="netCtrlObj"></param>
        /// <param name="mInfos"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        private string GetMsg(Context ctx, NetworkCtrlObject netCtrlObj, List<NetWorkCtrlMonitorInfo> mInfos, NetWorkRunTimeParam para)
        {

            // Picks a localized template by control type. A null para counts as the login case and
            // leaves the data center, system, subsystem or bill name blank. Subsystem and
            // detail-function messages name the conflicting objects from the database instead of
            // para, and any unlisted type gives an empty message.
            string msg = "";
            string conflictUserName = GetConflictUserName(ctx, mInfos);

            bool isLogin = para == null ? true : false;
            switch (netCtrlObj.Type)
            {
                case NetworkCtrlType.Datacenter://数据中心
                    msg = string.Format(ResManager.LoadKDString("“{0}”独占数据中心：“{1}”，请稍候登录。", "002002030007948", SubSystemType.BOS),
                                                                                          conflictUserName, (isLogin ? "" : (string)para.DateCenterName));
                    break;

                case NetworkCtrlType.TopSystem://系统
                    msg = string.Format(ResManager.LoadKDString("“{0}”独占系统：“{1}”，请稍候再使用。", "002002030007951", SubSystemType.BOS),
                                                                   conflictUserName, (isLogin ? "" : (string)para.TopSystemName));
                    break;

                case NetworkCtrlType.SecondaryHeadSystem://子系统--可废弃
                    msg = string.Format(ResManager.LoadKDString("“{0}”独占子系统：“{1}”，请稍候再使用。", "002002030007954", SubSystemType.BOS),
                                 conflictUserName, (isLogin ? "" : (string)para.SubSystemName));
                    break;

                case NetworkCtrlType.SubSystem://使用子系统（签到）
                    msg = string.Format(ResManager.LoadKDString("“{0}”使用子系统：“{1}”冲突，请稍候再使用。", "002002030007957", SubSystemType.BOS),
                                 conflictUserName, GetConflictObjName(ctx, mInfos));
                    break;

                case NetworkCtrlType.DetailsFunction://使用子功能明细（功能配置界面）
                    msg = string.Format(ResManager.LoadKDString("“{0}”使用子功能明细：“{1}”冲突，请稍候再使用。", "002002030007960", SubSystemType.BOS),
                                 conflictUserName, GetConflictObjName(ctx, mInfos));
                    break;

                case NetworkCtrlType.BillAndOperation://使用业务单据（业务操作界面）
                    msg = string.Format(ResManager.LoadKDString("“{0}”使用业务单据：“{1}”业务操作-“{2}”冲突，请稍候再使用。", "002002030007963", SubSystemType.BOS),
                                 conflictUserName, (isLogin ? "" : (string)para.BillName), GetConflictOperationName(mInfos));
                    break;
            }
            return msg;
        }

        /// <summary>
        /// 通过子系统ID，查找子系统名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sSubsystemIDs"></param>
        /// <returns></returns>
        private string GetSubSystemNameByID(Context ctx, List<string> sSubsystemIDs)
        {
            // Builds a quoted IN list with single quotes doubled, loads the matching BOS_SubSystem
            // entities and joins their names with commas; empty input or no match returns null,
            // which GetMsg then formats as an empty name.
            if (sSubsystemIDs == null || sSubsystemIDs.Count <= 0)
            {
                return null;
            }
            List<string> sSubsystemIDsM = new List<string>();
            //拼接ID 
            foreach (var sSubsystemID in sSubsystemIDs)
            {
                sSubsystemIDsM.Add("'" + (sSubsystemID == null ? null : sSubsystemID.Replace("'", "''")) + "'");
            }

            string strSubIDs = string.Join(",", sSubsystemIDsM.ToArray());
            strSubIDs = " ( " + strSubIDs + " ) ";

            BusinessDataReader reader = new BusinessDataReader(ctx);
            OQLFilter oqlfilter = OQLFilter.CreateHeadEntityFilter(string.Format(" FID IN  {0}", strSubIDs));
            var arr = reader.Load("BOS_SubSystem", null, oqlfilter);
            if (arr != null && arr.Length > 0)
            {
                string strNames = "";
                //格式 名称1,名称2
                foreach (DynamicObject obj in arr)
                {
                    SubSystem sub = obj as SubSystem;
                    strNames = strNames + sub.Name + ",";
                }
                // Each name is followed by a comma, so the last one is trimmed off: names X and Y
                // build "X,Y," and end up as "X,Y".
                return strNames.Trim().TrimEnd(',');
            }

            return null;

        }

        /// <summary>
        /// 通过子功能ID列表，查找子功能的名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="detailsFuncIDs"></param>
        /// <returns></returns>
        private string GetDetailsFuncNameByID(Context ctx, List<string> detailsFuncIDs)
        {
            // Same approach as the subsystem lookup, but it matches FDETAILFUNCID in
            // BOS_ConsoleDetailFunc and reads each name from the FName property.
            if (detailsFuncIDs == null || detailsFuncIDs.Count <= 0)
            {
                return null;
            }

            //拼接ID 格式 ：( '120835', '120839' )
            StringBuilder sBuilder = new StringBuilder();
            foreach (string DetailsFuncID in detailsFuncIDs)
            {
                sBuilder.Append(" '");
                sBuilder.Append(DetailsFuncID == null ? null : DetailsFuncID.Replace("'", "''"));
                sBuilder.Append("' , ");
            }

            // Each ID is written as " 'id' , ", so trailing spaces and the final comma are trimmed
            // before the parentheses are added; IDs 1 and 2 give "( '1' ,  '2' )".
            string strDetailsFuncIDs = sBuilder.ToString().TrimEnd().TrimEnd(',');
            strDetailsFuncIDs = "(" + strDetailsFuncIDs + ")";

            BusinessDataReader reader = new BusinessDataReader(ctx);

            OQLFilter oqlfilter = OQLFilter.CreateHeadEntityFilter(string.Format(" FDETAILFUNCID IN  {0}", strDetailsFuncIDs));
            var arr = reader.Load("BOS_ConsoleDetailFunc", null, oqlfilter);
            if (arr != null && arr.Length > 0)
            {
                string strNames = "";
                foreach (DynamicObject obj in arr)
                {
                    strNames = strNames + obj["FName"] + ",";
                }
                return strNames.Trim().TrimEnd(',');
            }

            return null;

        }

        private List<NetworkCtrlObject> BuildNetworkCtrlObject(Context ctx, DynamicObjectCollection objs)
        {
            // Turns raw rows into control objects: flags are true only for the text "1", names are
            // wrapped in LocaleValue for the user's locale, and FTYPE is cast to NetworkCtrlType.
            // Rows must carry the MetaObjectName alias that GetNetCtrlList4IDE selects, and null
            // or empty input gives an empty list.
            var result = new List<NetworkCtrlObject>();

            if(objs != null && objs.Count > 0)
            {
                NetworkCtrlObject netCtrlObj;
                foreach (var obj in objs)
                {
                    netCtrlObj = new NetworkCtrlObject();
                    netCtrlObj.Id = Convert.ToString(obj["FID"]);
                    netCtrlObj.IsDefault = Convert.ToString(obj["FISDEFAULT"]) == "1";
                    netCtrlObj.Description = new LocaleValue(Convert.ToString(obj["FDESCRIPTION"]), ctx.UserLocale.LCID);
                    netCtrlObj.NetCtrlNumber = Convert.ToString(obj["FNUMBER"]);
                    netCtrlObj.NetCtrlName = new LocaleValue(Convert.ToString(obj["FNAME"]), ctx.UserLocale.LCID);
                    netCtrlObj.MetaObjectId = Convert.ToString(obj["FMETAOBJECTID"]);
                    netCtrlObj.MetaObjectName = new LocaleValue(Convert.ToString(obj["MetaObjectName"]), ctx.UserLocale.LCID);
                    netCtrlObj.Start = Convert.ToString(obj["FSTART"]) == "1";
                    netCtrlObj.Type = (NetworkCtrlType)Convert.ToInt32(obj["FTYPE"]);
                    result.Add(netCtrlObj);
                }
            }

            return result;
        }
        #endregion
    }
}
