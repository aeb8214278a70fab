/*
 * Stores the display-style rows of a light-app warn setting in T_BAS_WRAPPSETDETIALSTYLE, one row
 * per variable item. The JSON overload deserializes the items and only inserts. The list overload
 * first deletes the setting's existing rows when CheckModel finds any, then inserts, so it
 * replaces the whole set. Every row gets a new id from the table's sequence and a field id fixed
 * at zero. The variable id is stored wrapped in braces. Each insert is sent as its own statement
 * through DBUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Warn;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.LightApp
{
     public   class WarnAppSetDetialStyleService : IWarnAppSetDetialStyleService
    {

        public void AddGetWarnAppSettingDetialStyle(Context ctx, string json, int LappsetId)
        {
            // The JSON must deserialize into an object whose variableitems list is present,
            // because the loop reads its Count directly.
            WarnPeoperFiles arows = KDObjectConverter.DeserializeObject<WarnPeoperFiles>(json);
            string strSql = @"insert into T_BAS_WRAPPSETDETIALSTYLE(FDETIALENTRYID,FLAPPSETID,FFIELDID,FFIELD,FNumberDisplay,FFieldType,FCOLOR,FVARIABLETYPE) values(@FDETIALENTRYID,@FLAPPSETID,@FFIELDID,@FFIELD,@FNumberDisplay,@FFieldType,@FCOLOR,@FVARIABLETYPE)";

            for (int i = 0; i < arows.variableitems.Count; i++)
            {
                // One sequence value is fetched per item, so n items cost n sequence calls and n
                // inserts.
                int warnAppSetDetialStyle = new DBService().GetSequenceInt32(ctx, "T_BAS_WRAPPSETDETIALSTYLE", 1)[0];

                List<SqlParam> sqlParams = new List<SqlParam>() {
				new SqlParam("@FDETIALENTRYID", KDDbType.Int32, warnAppSetDetialStyle),
                new SqlParam("@FLAPPSETID", KDDbType.Int32, LappsetId),
                new SqlParam("@FFIELDID", KDDbType.Int32,0),
                new SqlParam("@FFIELD", KDDbType.String, "{" + arows.variableitems[i].id + "}"),
                new SqlParam("@FNumberDisplay", KDDbType.Int32,arows.variableitems[i].index),
                new SqlParam("@FFieldType", KDDbType.Int32,arows.variableitems[i].fieldtype),
                new SqlParam("@FCOLOR", KDDbType.String,arows.variableitems[i].forecolor),
                new SqlParam("@FVARIABLETYPE", KDDbType.String,arows.variableitems[i].variabletype),
               };
                DBUtils.Execute(ctx, strSql, sqlParams);
            }

        }

        public void AddGetWarnAppSettingDetialStyle(Context ctx, List<Variableitems> variableitems, int LappsetId)
        {
            string strSql = string.Empty;
            // CheckModel returns the id of the first matching row, or 0 when there is none; a
            // positive result triggers the delete.
            if (CheckModel(ctx, LappsetId) > 0)
            {
                strSql = @"delete from T_BAS_WRAPPSETDETIALSTYLE  where FLAPPSETID=@FLAPPSETID";
                List<SqlParam> sqlParams1 = new List<SqlParam>() {
				new SqlParam("@FLAPPSETID", KDDbType.Int32, LappsetId),
               };
                DBUtils.Execute(ctx, strSql, sqlParams1);
            }
            strSql = @"insert into T_BAS_WRAPPSETDETIALSTYLE(FDETIALENTRYID,FLAPPSETID,FFIELDID,FFIELD,FNumberDisplay,FFieldType,FCOLOR,FVARIABLETYPE) values(@FDETIALENTRYID,@FLAPPSETID,@FFIELDID,@FFIELD,@FNumberDisplay,@FFieldType,@FCOLOR,@FVARIABLETYPE)";
            // With an empty list, the delete still runs, so the setting ends up with no style
            // rows.
            for (int i = 0; i < variableitems.Count; i++)
            {
                int warnAppSetDetialStyle = new DBService().GetSequenceInt32(ctx, "T_BAS_WRAPPSETDETIALSTYLE", 1)[0];
                List<SqlParam> sqlParams = new List<SqlParam>() {
				new SqlParam("@FDETIALENTRYID", KDDbType.Int32, warnAppSetDetialStyle),
                new SqlParam("@FLAPPSETID", KDDbType.Int32, LappsetId),
                new SqlParam("@FFIELDID", KDDbType.Int32,0),
                new SqlParam("@FFIELD", KDDbType.String, "{" + variableitems[i].id + "}"),
                new SqlParam("@FNumberDisplay", KDDbType.Int32,variableitems[i].index),
                new SqlParam("@FFieldType", KDDbType.Int32,variableitems[i].fieldtype),
                new SqlParam("@FCOLOR", KDDbType.String,variableitems[i].forecolor),
                new SqlParam("@FVARIABLETYPE", KDDbType.String,variableitems[i].variabletype),
               };
                DBUtils.Execute(ctx, strSql, sqlParams);
            }

        }


        #region 告警信息微应用设置详显模版样式辅助方法

        /// <summary>
        /// 判断索引是否已存在
        /// </summary>
        /// <param name="lappsetid"></param>
        /// <returns></returns>
        private int CheckModel(Context ctx, int lappsetid)
        {
            // Only the first returned row is read; the query serves as an existence check that
            // also yields one entry id.
            string sql = "select FDETIALENTRYID from T_BAS_WRAPPSETDETIALSTYLE where FLAPPSETID=@FLAPPSETID";
            List<SqlParam> sqlParams = new List<SqlParam>() {
				new SqlParam("@FLAPPSETID", KDDbType.Int32, lappsetid)			};
            var read = DBUtils.ExecuteReader(ctx, sql, sqlParams);
            // The using block disposes the reader on both paths, including the early return inside
            // it.
            using (read)
            {
                if (read.Read())
                {
                    // Converts the first column of the first row, which is the entry id of one
                    // existing row.
                    return Convert.ToInt32(read[0]);
                }
            }
            return 0;
        }
        #endregion


     }

}
