/*
 * Reads one system parameter value from T_BAS_SYSTEMPROFILE by matching all six identifying
 * columns, and caches the result per database so repeated reads of the same combination skip the
 * query.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using System;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.Parameter
{
    /// <summary>
    /// 系统配置服务
    /// </summary>
    public class SystemProfileService
    {
       

        /// <summary>
        ///  获取系统参数根据现在属性信息
        /// </summary>
        public static string GetProfileValue(Context ctx,string category, long orgId, long accountBookId, string key, long acctPolicyId, long acctSystemId)
        {
            string result;
            // The cache key holds the category, org, account book, key, policy and system values,
            // so each distinct row has its own cached entry per database.
            string cacheKey = "SystemProfile_" + category + "|" + orgId + "|" + accountBookId + "|" + key + "|" + acctPolicyId + "|" + acctSystemId;
            // The lookup is scoped by ctx.DBId and a fixed region name, so the same cache key in
            // another database is a separate entry.
            object cacheValue = CacheUtil.GetCache(ctx.DBId, "Kingdee.BOS.App.Core.Parameter", cacheKey);
            if (cacheValue != null)
            {
                // Convert.ToString turns the cached object back into the string that callers
                // receive.
                result = Convert.ToString(cacheValue);
            }
            else
            {
                // Every value is bound as a parameter instead of being concatenated into the SQL;
                // the format call has no arguments and leaves the text as written.
                string strSQL = string.Format("SELECT FVALUE FROM T_BAS_SYSTEMPROFILE WHERE FCATEGORY = @CATEGORY AND FORGID = @ORGID AND FACCOUNTBOOKID = @ACCOUNTBOOKID AND FKEY = @KEY AND FACCTPOLICYID = @ACCTPOLICYID AND FACCTSYSTEMID = @ACCTSYSTEMID", new object[0]);
                SqlParam[] parameters = new SqlParam[]{
                     new SqlParam("@CATEGORY",  System.Data.DbType.String, category),
                     new SqlParam("@ORGID", System.Data.DbType.Int64, orgId),
                     new SqlParam("@ACCOUNTBOOKID", System.Data.DbType.Int64, accountBookId),
                    new SqlParam("@KEY", System.Data.DbType.String, key),
                     new SqlParam("@ACCTPOLICYID", System.Data.DbType.Int64, acctPolicyId),
                     new SqlParam("@ACCTSYSTEMID", System.Data.DbType.Int64, acctSystemId)
                };
                result = DBUtils.ExecuteScalar<string>(ctx, strSQL, "", parameters);
                // The queried value is stored under the same region and key read above, so the
                // next call with identical arguments is served from the cache.
                CacheUtil.SetCache(ctx.DBId, "Kingdee.BOS.App.Core.Parameter", cacheKey, result);
            }
            return result;
        }
    }


}
