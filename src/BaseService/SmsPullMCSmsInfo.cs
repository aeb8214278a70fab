/*
 * Pulls SMS count information for the current data center from the management center and stores it
 * locally, at most once per ten-minute window per database. Execute throttles by database id using
 * a shared concurrent cache of the last accepted trigger time and public URL, then queues
 * HandleData on a worker. HandleData fetches the sync info, pushes the initial value to the middle
 * server, then replaces the tenant's row in T_BAS_INTERPOSEMESINFO with a batched delete and
 * insert. GetPubUrl reads back the URL that Execute cached. A static flag makes the first push
 * after the process starts run without the value comparison.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.ProductModel.Sms;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.BaseService
{
    /// <summary>
    /// 从管理中心拉取短信条数信息
    /// 每10分钟执行一次
    /// </summary>
    public static class SmsPullMCSmsInfo
    {
        /// <summary>
        /// Length of the throttle window, in minutes.
        /// </summary>
        private const int PROID_TIME = 10; //单位分钟
        /// <summary>
        /// Stays true only until the first SyncInitValueToMiServer call ends; its finally block
        /// clears it whether the push succeeded, was skipped or threw.
        /// </summary>
        private static bool PushToMiddlerServerFlg = true;

        /// <summary>
        /// Keyed by database id text; each value holds the time of the last accepted trigger and
        /// the publicUrl passed with it, and lives for the whole process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<DateTime, string>> _smsUpdateTimeCache =
            new ConcurrentDictionary<string, Tuple<DateTime, string>>();

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="ctx"></param>
        public static void Execute(Context ctx, string publicUrl)
        {
            #region 控制频率，第一条数据触发处理

            if (true)
            {
                string dbid = ObjectUtils.GetString(ctx.DBId);
                DateTime current  = DateTime.Now;
                Tuple<DateTime, string> updateTime;
                // Example: a trigger at 10:00 is accepted; at 10:07 the elapsed 7 minutes is not
                // over 10, so it returns; at 10:11 the elapsed 11 minutes is, so the cache is
                // refreshed and work is queued. Exactly 10 minutes is skipped because the test is
                // strictly greater.
                if (_smsUpdateTimeCache.TryGetValue(dbid, out updateTime))
                {
                    if ((current - updateTime.Item1).TotalMinutes > PROID_TIME)  //超时,更新缓存
                    {
                        _smsUpdateTimeCache.AddOrUpdate(dbid, Tuple.Create(current, publicUrl), (k, v) => Tuple.Create(current, publicUrl));
                    }
                    else  //未超时，不执行
                    {
                        return;
                    }
                }
                else
                {
                    _smsUpdateTimeCache.TryAdd(dbid, Tuple.Create(current, publicUrl));
                }

                // The work runs later on the worker queue and Execute does not wait; the cache is
                // already updated, so a pull that fails still uses up the window.
                MainWorker.QuequeTask(ctx, () => HandleData(ctx), null);
            }

            #endregion
        }

        /// <summary>
        /// 获取发布URL
        /// </summary>
        /// <param name="dbid">账套ID</param>
        /// <returns>发布URL</returns>
        internal static string GetPubUrl(string dbid)
        {
            // Returns an empty string when Execute has not yet run for this database id in this
            // process.
            if (_smsUpdateTimeCache.TryGetValue(dbid, out Tuple<DateTime, string> value))
            {
                return value.Item2;
            }

            return string.Empty;
        }

        private static void HandleData(Context ctx)
        {
            try
            {
                // 从管理中心获取短信条数消息
                ManagementCenterServiceProxy proxy = new ManagementCenterServiceProxy();
                // The management center address comes from the current configuration.
                proxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                Kingdee.BOS.ProductModel.Sms.SmsCntInfoSync syncInfo = proxy.GetSyncToBusinessWebsiteInfo(ctx.TenantId, ObjectUtils.GetString(ctx.DBId));
                // A null reply is only logged at info level, and the local table is left
                // unchanged.
                if (syncInfo == null)
                {
                    Logger.Info("BAS", $"SmsPullMCSmsInfo.HandleData dbid = {ctx.DBId}, tenantid = {ctx.TenantId}");
                    return;
                }

                // The push runs before the local write and catches its own exceptions, so a failed
                // push does not stop the table update.
                SyncInitValueToMiServer(ctx, syncInfo);

                List<SqlObject> sqlObject = new List<SqlObject>();
                sqlObject.Add(GetDelObj(syncInfo));
                sqlObject.Add(GetInsertObj(ctx, syncInfo));

                // The delete and the insert are sent together in one batch, delete first, leaving
                // the tenant with the single new row.
                DBUtils.ExecuteBatch(ctx, sqlObject);
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", "SmsPullMCSmsInfo.HandleData tenantid = " + ctx.TenantId, ex);
            }
        }

        private static SqlObject GetDelObj(SmsCntInfoSync syncInfo)
        {
            // Removes every row for the tenant named in the sync info, not only rows for this
            // database.
            string strSQL = "delete from T_BAS_INTERPOSEMESINFO where FTENANTID = @FTENANTID";
            SqlObject sqlObject = new SqlObject(strSQL, new SqlParam("@FTENANTID", KDDbType.String, syncInfo.TenantId));

            return sqlObject;
        }

        private static SqlObject GetInsertObj(Context ctx, SmsCntInfoSync syncInfo)
        {
            string strSQL =
                "insert into T_BAS_INTERPOSEMESINFO(FID, FSMSCODE, FUPDATETIME, FINITVALUE, FOCCURVALUE, FENCRYFACTOR, FTENANTID) values(@FID, @FSMSCODE, @FUPDATETIME, @FINITVALUE, @FOCCURVALUE, @FENCRYFACTOR, @FTENANTID)";
            SequenceReader seqService = new SequenceReader(ctx);
            // One new id is taken from the table's sequence for the inserted row.
            var seqAry = seqService.GetSequence<int>("T_BAS_INTERPOSEMESINFO", 1).ToArray();
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FID", KDDbType.Int64, seqAry[0]));
            sqlParams.Add(new SqlParam("@FSMSCODE", KDDbType.String, ""));
            // DateTime.Parse throws on an unreadable UpdateTime, and because this happens while
            // the batch is being built, HandleData catches it before either statement runs.
            sqlParams.Add(new SqlParam("@FUPDATETIME", KDDbType.DateTime, DateTime.Parse(syncInfo.UpdateTime)));
            sqlParams.Add(new SqlParam("@FINITVALUE", KDDbType.String, ObjectUtils.GetString(syncInfo.InitValue)));
            sqlParams.Add(new SqlParam("@FOCCURVALUE", KDDbType.String, ObjectUtils.GetString(syncInfo.OccurValue)));
            sqlParams.Add(new SqlParam("@FENCRYFACTOR", KDDbType.String, ObjectUtils.GetString(syncInfo.EncryptFac)));
            sqlParams.Add(new SqlParam("@FTENANTID", KDDbType.String, ObjectUtils.GetString(syncInfo.TenantId)));
            SqlObject sqlObject = new SqlObject(strSQL, sqlParams);

            return sqlObject;
        }

        private static void SyncInitValueToMiServer(Context ctx, Kingdee.BOS.ProductModel.Sms.SmsCntInfoSync syncInfo)
        {
            try
            {
                SMSService sys = new SMSService();

                // 如果当前账套为特殊账套不需要同步
                if (sys.IsSpecialCustomer(ctx))
                {
                    return;
                }

                // 容器中的初始化值
                int containerValue = SMSInnerServiceHelper.GetInitValue(ctx, ctx.TenantId);
                // The management center's initial value is encrypted with its update time, factor
                // and tenant id, then compared with the value already held in the container.
                int encryptSmsCnt = SMSInnerServiceHelper.EncryptSmsCnt(syncInfo.InitValue, syncInfo.UpdateTime, syncInfo.EncryptFac, syncInfo.TenantId, "K/3CloudMC");
                // The push happens on the first call since start-up, or when the encrypted count
                // is larger: with a container value of 500, a computed 800 is pushed, while 300 is
                // skipped unless this is the first call.
                if (PushToMiddlerServerFlg || encryptSmsCnt > containerValue)
                {
                    var syncResult = sys.SyncInitValueToMidServer(ctx, encryptSmsCnt);
                    // Only a failure with error code 6001 triggers InitCloudInfo with argument 1;
                    // other failures are not acted on here.
                    if(!syncResult.Successful && syncResult.ErrorCode == 6001)
                    {
                        sys.InitCloudInfo(ctx, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", "SmsPullMCSmsInfo.SyncInitValueToMiServer tenantid = " + ctx.TenantId, ex);
            }
            finally
            {
                PushToMiddlerServerFlg = false;
            }
        }
    }
}
