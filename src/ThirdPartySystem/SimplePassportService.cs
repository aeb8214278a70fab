/*
 * Keeps per-link records in T_SEC_SIMPLEPASSPORTENTITY, each holding a permit count, a login count
 * and a timestamp under a link id. GetSimpleEntityInfo reads one record and UpdateSimpleEntityInfo
 * rewrites only its login count. InsertSimpleEntityInfo adds a record with a newly drawn entry id,
 * DeleteSimpleEntityInfo removes the records of a link id, and ClearSimpleEntityInfo purges
 * records older than the configured retention. Every method catches exceptions and reports them
 * through the returned ResultInfo instead of throwing; every method except the read also logs the
 * error.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.ThirdSystem.SimplePassport;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Kingdee.BOS.App.Core.ThirdPartySystem
{
    /// <summary>
    /// SimplePassport服务类实现
    /// </summary>
    public class SimplePassportService : ISimplePassportService
    {
        /// <summary>
        /// 获取SimplePassportEntity数据
        /// </summary>
        /// <param name="ctx">用户上下文(Ctx)</param>
        /// <param name="linkId"></param>
        /// <returns></returns>
        public ResultInfo<SimplePassportEntityInfo> GetSimpleEntityInfo(Context ctx, string linkId)
        {
            // An exception sets Successful to false and carries its message. A link id with no row
            // still succeeds and returns an info object holding default values.
            var result = new ResultInfo<SimplePassportEntityInfo>();
            try
            {
                SimplePassportEntityInfo info = new SimplePassportEntityInfo();
                string sql = "select FID,FENTRYID,FPERMITCOUNT,FLOGINCOUNT,FLINKID from T_SEC_SIMPLEPASSPORTENTITY  WHERE FLINKID=@FLINKID ";
                List<SqlParam> parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("@FLINKID", KDDbType.AnsiString, linkId));
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, parameters))
                {
                    // Only the first matching row is read; any other rows with the same link id
                    // are ignored.
                    if (reader.Read())
                    {
                        info.fid = DBReaderUtils.GetInt(reader, "FID");
                        info.fentity = DBReaderUtils.GetInt(reader, "FENTRYID");
                        int? loginCount = DBReaderUtils.GetIntEx(reader, "FLOGINCOUNT");
                        // Counts are copied only when present and positive, so a null, zero or
                        // negative column leaves the info object's own default in place.
                        if (loginCount.HasValue && loginCount.Value > 0)
                        {
                            info.loginCount = loginCount.Value;
                        }

                        int? permitcount = DBReaderUtils.GetIntEx(reader, "FPERMITCOUNT");
                        if (permitcount.HasValue && permitcount.Value > 0)
                        {
                            info.permitcount = permitcount.Value;
                        }
                        info.linkId = DBReaderUtils.GetString(reader, "FLINKID");
                    }
                }

                result.Successful = true;
                result.Result = info;
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 保存SimplePassportEntity数据
        /// </summary>
        /// <param name="ctx">用户上下文(Ctx)</param>
        /// <param name="info">协议数据对象(SimplePassportEntityInfo)</param>
        /// <returns></returns>
        public ResultInfo UpdateSimpleEntityInfo(Context ctx, SimplePassportEntityInfo info)
        {
            // The result starts as successful with an empty message and is changed only in the
            // catch block.
            var result = new ResultInfo(string.Empty, true);
            try
            {
                // Only FLOGINCOUNT changes, and every row with this link id is updated; an unknown
                // link id updates nothing and still reports success.
                string sql = "UPDATE T_SEC_SIMPLEPASSPORTENTITY SET FLOGINCOUNT=@FLOGINCOUNT WHERE FLINKID=@FLINKID ";
                List<SqlParam> parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("@FLOGINCOUNT", KDDbType.Int32, info.loginCount));
                parameters.Add(new SqlParam("@FLINKID", KDDbType.AnsiString, info.linkId));
                DBUtils.Execute(ctx, sql, parameters);
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;

                Logger.Error("BOS UpdateSimpleEntityInfo", ex.Message, ex);
            }
            return result;
        }
        /// <summary>
        /// 新增SimplePassportEntity数据
        /// </summary>
        /// <param name="ctx">用户上下文(Ctx)</param>
        /// <param name="info">协议数据对象(SimplePassportEntityInfo)</param>
        /// <returns></returns>
        public ResultInfo InsertSimpleEntityInfo(Context ctx, SimplePassportEntityInfo info)
        {
            var result = new ResultInfo(string.Empty, true);
            try
            {
                // One value is drawn from the table's sequence and used as FENTRYID, while FID
                // comes from the caller's info object.
                int[] ids = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_SEC_SIMPLEPASSPORTENTITY", 1);
                string sql = "INSERT INTO T_SEC_SIMPLEPASSPORTENTITY(FID,FENTRYID,FPERMITCOUNT,FLOGINCOUNT,FLINKID,FTIMESTAMP) VALUES(@FID,@FENTRYID,@FPERMITCOUNT,@FLOGINCOUNT,@FLINKID,@FTIMESTAMP)";
                List<SqlParam> parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("@FID", KDDbType.Int32, info.fid));
                parameters.Add(new SqlParam("@FENTRYID", KDDbType.Int32, ids[0]));
                parameters.Add(new SqlParam("@FPERMITCOUNT", KDDbType.Int32, info.permitcount));
                parameters.Add(new SqlParam("@FLOGINCOUNT", KDDbType.Int32, info.loginCount));
                parameters.Add(new SqlParam("@FLINKID", KDDbType.AnsiString, info.linkId));
                // ClearSimpleEntityInfo later compares this stored timestamp against its cutoff.
                parameters.Add(new SqlParam("@FTIMESTAMP", KDDbType.Int64, info.timestamp));
                DBUtils.Execute(ctx, sql, parameters);
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;

                Logger.Error("BOS InsertSimpleEntityInfo", ex.Message, ex);
            }
            return result;
        }
        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="ctx">用户上下文(Ctx)</param>
        /// <param name="info">协议数据对象(SimplePassportEntityInfo)</param>
        /// <returns></returns>
        public ResultInfo DeleteSimpleEntityInfo(Context ctx, SimplePassportEntityInfo info)
        {
            var result = new ResultInfo(string.Empty, true);
            try
            {
                // Only linkId is taken from info, and all rows with that link id are removed.
                string sql = "DELETE T_SEC_SIMPLEPASSPORTENTITY WHERE FLINKID=@FLINKID ";
                List<SqlParam> parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("@FLINKID", KDDbType.AnsiString, info.linkId));
                DBUtils.Execute(ctx, sql, parameters);
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;

                Logger.Error("BOS DeleteSimpleEntityInfo", ex.Message, ex);
            }
            return result;
        }
        /// <summary>
        /// 清除SimplePassportEntity 工单保留数据
        /// </summary>
        /// <param name="ctx">用户上下文(Ctx)</param>
        /// <returns></returns>
        public ResultInfo ClearSimpleEntityInfo(Context ctx)
        {
            var result = new ResultInfo(string.Empty, true);
            try
            {
                long retainLength = KDConfiguration.Current.SimplePasswordRetainLength;
                // The cutoff is the current timestamp minus retainLength times 86400 (24*60*60).
                // With a retention of 7, that is 604800 below now, and rows whose FTIMESTAMP falls
                // under the cutoff are deleted.
                long timestamp = DateTimeFormatUtils.GetTimestamp(DateTime.Now) - retainLength * 24 * 60 * 60;
                string sql = "DELETE T_SEC_SIMPLEPASSPORTENTITY WHERE FTIMESTAMP<@FTIMESTAMP ";
                List<SqlParam> parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("@FTIMESTAMP", KDDbType.Int32, timestamp));
                DBUtils.Execute(ctx, sql, parameters);
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = ex.Message;

                Logger.Error("BOS ClearSimpleEntityInfo", ex.Message, ex);
            }
            return result;
        }
    }
}
