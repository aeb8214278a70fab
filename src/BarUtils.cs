/*
 * Reads and deletes form menu templates by element type: one query joins the T_MDL_FORMMENUTPL_L
 * language rows to their T_MDL_FORMMENUTPL template, the other reads template rows alone, and the
 * delete removes template rows of that type. Both readers are returned open to the caller.
 */
using Kingdee.BOS.Orm;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core
{
    public class BarUtils
    {
        /// <summary>
        /// 获取按钮模板
        /// </summary>
        /// <param name="elementTypeID">元素类型</param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        internal static IDataReader GetBarItemTemplatesLang(int elementTypeID, Context ctx)
        {
            // One row per template and locale, each carrying the template's XML for that locale
            // together with the menu id from the main table.
            string strSql = string.Format(@"select a.fid, a.FLocaleID, a.fxml, b.fmenuid from {0} a inner join {1} b on a.fid = b.fid and b.felementtype = @FElementType; 
 ", "T_MDL_FORMMENUTPL_L", "T_MDL_FORMMENUTPL");
            return App.Data.DBUtils.ExecuteReader(ctx,
                                              strSql,
                                              new SqlParam("@FElementType", DbType.Int64, elementTypeID));
        }

        /// <summary>
        /// 获取按钮模板
        /// </summary>
        /// <param name="elementTypeID">元素类型</param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        internal static IDataReader GetBarItemTemplates(int elementTypeID, Context ctx)
        {
            string sql = string.Format(
@" SELECT * FROM {0} WHERE felementtype = @FElementType; 
", "T_MDL_FORMMENUTPL");
            List<SqlParam> prams = new List<SqlParam>();
            prams.Add(new SqlParam("@FElementType", DbType.Int64, elementTypeID));
            // The open reader is handed back, so the caller must read and dispose it.
            return App.Data.DBUtils.ExecuteReader(ctx, sql, prams);
        }

        /// <summary>
        /// 删除按钮模板
        /// </summary>
        /// <param name="elementTypeID">元素类型</param>
        /// <param name="ctx"></param>
        public static void DeleteBarItemTemplate(int elementTypeID, Context ctx)
        {
            // Only T_MDL_FORMMENUTPL rows are deleted here; language rows for the same templates
            // are not touched by this statement.
            string sql =
@" delete T_MDL_FORMMENUTPL WHERE felementtype = @FElementType; 
";
            List<SqlParam> @params = new List<SqlParam>();
            @params.Add(new SqlParam("@FElementType", DbType.Int64, elementTypeID));
            App.Data.DBUtils.Execute(ctx, sql, @params);
        }
    }
}
