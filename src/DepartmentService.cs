/*
 * Expands department ids into their subordinate departments by following FPARENTID in
 * T_BD_DEPARTMENT. GetDirectSubDepartments goes down one level. GetAllSubDepartments follows the
 * tree to any depth, using a recursive CTE on SQL Server and CONNECT BY on other databases. Both
 * methods return an empty list for null or empty input. Otherwise the result holds the input ids
 * followed by the ids found, with the input ids written into the SQL text as a comma list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using System.Data;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 得到部门下级的服务实现
    /// </summary>
    public class DepartmentService : IDeptService
    {
        /// <summary>
        /// 取得指定部门的直接下级部门
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="depts">部门集合</param>
        /// <returns>直接下级部门集合</returns>
        public List<long> GetDirectSubDepartments(Context ctx, List<long> depts)
        {
            // Besides the early exit, this guard keeps an empty "IN ()" out of the SQL.
            if (depts == null || depts.Count() == 0)
            {
                return new List<long>();
            }

            // The result starts as a copy of the inputs. For example, [10] with children 11 and 12
            // gives [10, 11, 12], and duplicate input ids are kept.
            List<long> listKey = new List<long>(depts);

            string deptsKey = string.Join(",", depts);
            string sqlKey = string.Format("SELECT DEPT.[FDEPTID], DEPT.[FPARENTID] FROM [T_BD_DEPARTMENT] AS DEPT WHERE DEPT.[FPARENTID] IN ({0})", deptsKey);

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sqlKey, false))
            {
                while (reader.Read())
                {
                    // Null ids are skipped, and each int value is widened to long when added.
                    int? deptKey = reader.GetIntEx("FDEPTID");
                    if (deptKey.HasValue)
                    {
                        listKey.Add(deptKey.Value);
                    }
                }
            }

            return listKey;
        }

        /// <summary>
        /// 取得指定部门的所有下级部门（含直接下级和间接下级）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="depts">部门集合</param>
        /// <returns>所有下级部门</returns>
        public List<long> GetAllSubDepartments(Context ctx, List<long> depts)
        {
            if (depts == null || depts.Count() == 0)
            {
                return new List<long>();
            }

            // Inputs are included here too. For example, [1], where department 2's parent is 1 and
            // department 3's parent is 2, gives [1, 2, 3].
            List<long> listKeys = new List<long>(depts);
            string sql = string.Empty;
            string deptsKeys = string.Join(",", depts);

            if (ctx.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                // The anchor takes the direct children, and each recursion joins the next level
                // onto the rows found so far. LEVELDEPT counts depth, with 1 for direct children,
                // but only FDEPTID is read below.
                sql = string.Format(@"/*dialect*/ WITH [T_BD_DEPARTMENT_CTE] ([FDEPTID], [FPARENTID],[LEVELDEPT])
                            AS
                            (
                                SELECT DEPT.[FDEPTID], DEPT.[FPARENTID],1 AS [LEVELDEPT]
                                FROM [T_BD_DEPARTMENT] AS DEPT WHERE DEPT.[FPARENTID] IN ({0})
                                UNION ALL
                                SELECT DEPT2.[FDEPTID], DEPT2.[FPARENTID],[LEVELDEPT]+1 AS [LEVELDEPT]
                                FROM (SELECT [FDEPTID], [FPARENTID] FROM [T_BD_DEPARTMENT] ) AS DEPT2
                                INNER JOIN [T_BD_DEPARTMENT_CTE] AS DEPT3
                                ON DEPT2.[FPARENTID] = DEPT3.[FDEPTID]
                            )
                         select FDEPTID,LEVELDEPT from [T_BD_DEPARTMENT_CTE] ", deptsKeys);
            }
            else
            {
                // START WITH begins at the children of the inputs, and CONNECT BY PRIOR walks
                // downward from there, so this yields the same set of departments as the CTE
                // branch.
                sql = string.Format(@"/*dialect*/SELECT FDEPTID,level AS LEVELDEPT FROM T_BD_DEPARTMENT CONNECT BY PRIOR FDEPTID=FPARENTID START WITH FPARENTID IN ({0})", deptsKeys);
            }

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, false))
            {
                while (reader.Read())
                {
                    int? deptKey = reader.GetIntEx("FDEPTID");
                    if (deptKey.HasValue)
                    {
                        listKeys.Add(deptKey.Value);
                    }
                }
            }

            return listKeys;
        }
    }
}
