/*
 * Resolves operator entry ids by going from a set of superior posts through T_ORG_POSTREPORTLINE
 * rows of one report type, then through the staff on each subordinate post. Only staff with
 * FDOCUMENTSTATUS 'C' and FFORBIDSTATUS 'A' contribute. Unlike the department lookups, the input
 * posts' own operators are not in the result. The direct method follows one reporting level, and
 * the all method follows the chain to any depth with a recursive query chosen by database type.
 * Post ids are joined into the SQL text, and reportType is embedded with single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using System.Data;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public class OperatorService : IOperatorService
    {
        /// <summary>
        /// 取得指定岗位的直接下级操作员
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="reportType">汇报关系类型</param>
        /// <param name="posts">岗位集合</param>
        /// <returns>直接下级操作员集合</returns>
        public List<long> GetDirectSubOperators(Context ctx, string reportType, List<long> posts)
        {
            // Returns an empty list for null or empty posts, which also keeps an empty "IN ()" out
            // of the query.
            if (posts == null || posts.Count() == 0)
            {
                return new List<long>();
            }

            // A null reportType becomes an empty string, and each single quote is doubled so the
            // value stays inside its SQL string literal; for example, a'b becomes a''b.
            string sql = string.Format(@"select O.FENTRYID AS OPERATORID from T_BD_STAFF staff
  inner join T_ORG_POSTREPORTLINE line on staff.FPOSTID=line.FPOSTID
  inner join T_BD_OPERATORENTRY O ON staff.FSTAFFID=O.FSTAFFID
  where staff.FDOCUMENTSTATUS='C' and staff.FFORBIDSTATUS='A' and line.FREPORTTYPE='{0}' and line.FSUPERIORPOST in ({1})"
  , (reportType ?? string.Empty).Replace("'", "''"), string.Join(",", posts));

            // An operator reached through several report lines or staff rows is added once per
            // match, since the results are not de-duplicated.
            List<long> listKeys = new List<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, false))
            {
                while (reader.Read())
                {
                    int? operatorKey = reader.GetIntEx("OPERATORID");
                    if (operatorKey.HasValue)
                    {
                        listKeys.Add(operatorKey.Value);
                    }
                }
            }

            return listKeys;
        }

        /// <summary>
        /// 得到指定岗位的所有下级操作员
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="reportType">汇报关系类型</param>
        /// <param name="posts">岗位集合</param>
        /// <returns>所有下级操作员集合</returns>
        public List<long> GetAllSubOperators(Context ctx, string reportType, List<long> posts)
        {
            if (posts == null || posts.Count() == 0)
            {
                return new List<long>();
            }
            string sql = string.Empty;
            string postCodes = string.Join(",", posts);

            // The report type filter sits in both the anchor and the recursive subquery, so the
            // chain never crosses into another type. LEVELPOST and FEMPINFOID are selected, but
            // only OPERATORID is read.
            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                sql = string.Format(@"/*dialect*/ WITH [T_ORG_POSTREPORTLINE_CTE] (FPOSTID, FSUPERIORPOST,[LEVELPOST])
                            AS
                            (
                                SELECT post.FPOSTID, post.FSUPERIORPOST,1 AS [LEVELPOST]
                                FROM [T_ORG_POSTREPORTLINE] AS post WHERE post.FSUPERIORPOST IN ({0}) AND post.FREPORTTYPE='{1}'
                                UNION ALL
                                SELECT post2.FPOSTID, post2.FSUPERIORPOST,[LEVELPOST]+1 AS [LEVELPOST]
                                FROM (SELECT FPOSTID, FSUPERIORPOST
                                    FROM [T_ORG_POSTREPORTLINE] WHERE FREPORTTYPE='{1}') AS post2
                                INNER JOIN [T_ORG_POSTREPORTLINE_CTE] AS post3
                                ON post2.FSUPERIORPOST = post3.FPOSTID
                            )
                        SELECT s.FEMPINFOID,D.LEVELPOST,O.FENTRYID AS OPERATORID
                        FROM [T_ORG_POSTREPORTLINE_CTE] D
                        INNER JOIN T_BD_STAFF S ON D.FPOSTID = S.FPOSTID inner join T_BD_OPERATORENTRY O ON S.FSTAFFID=O.FSTAFFID  WHERE  S.FDOCUMENTSTATUS = 'C' AND S.FFORBIDSTATUS = 'A' "
                    , postCodes, (reportType ?? string.Empty).Replace("'", "''"));
            }
            else
            {
                // In the CONNECT BY form, FREPORTTYPE is applied in both START WITH and CONNECT BY, so
                // deeper levels are filtered by report type the way the CTE branch filters them.
                sql = string.Format(@"/*dialect*/SELECT s.FEMPINFOID,LEVELPOST,O.FENTRYID AS OPERATORID
                        FROM ( SELECT FPOSTID,FSUPERIORPOST,level AS LEVELPOST FROM T_ORG_POSTREPORTLINE     
                        CONNECT BY PRIOR  FPOSTID =FSUPERIORPOST AND FREPORTTYPE='{1}'
                          START WITH FSUPERIORPOST IN ({0}) AND FREPORTTYPE='{1}') D
                       INNER JOIN T_BD_STAFF S ON D.FPOSTID = S.FPOSTID inner join T_BD_OPERATORENTRY O ON S.FSTAFFID=O.FSTAFFID AND S.FDOCUMENTSTATUS = 'C' AND S.FFORBIDSTATUS = 'A'"
              , postCodes, (reportType ?? string.Empty).Replace("'", "''"));
            }

            List<long> listKeys = new List<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, false))
            {
                while (reader.Read())
                {
                    // Null ids are skipped, and each int value is widened to long when added to
                    // the result.
                    int? operatorKey = reader.GetIntEx("OPERATORID");
                    if (operatorKey.HasValue)
                    {
                        listKeys.Add(operatorKey.Value);
                    }
                }
            }
            return listKeys;
        }
    }
}
