/*
 * Stores saved filter schemes for forms in T_BAS_FILTERSCHEME and T_BAS_FILTERSCHEENTRY, keyed by
 * a scheme ID string. Saving and deleting share GetDeleteSchemeSql: a save queues the delete
 * statements ahead of its insert and runs them as one batch, so an existing scheme is replaced
 * rather than duplicated. The remaining methods each run a single update on an existing scheme
 * row: its share flag, its auto-filter mark in fisdefault, or its sort position in fseq.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core
{
    class CommonFilterWriter : AppServerObject
    {
        public CommonFilterWriter(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Returns the scheme ID, generating a sequential GUID first when the caller left it blank
        /// and writing it back onto the passed-in scheme. Because the row is deleted and
        /// re-inserted, columns outside this insert, such as FIsShare and fseq, are not carried
        /// over from the old row.
        /// </summary>
        public string SaveScheme(Context ctx, SchemeEntity scheme)
        {
            if (string.IsNullOrWhiteSpace(scheme.SchemeID))
            {
                scheme.SchemeID = SequentialGuid.NewGuid().ToString();
            }

            List<SqlObject> tagSqlList = new List<SqlObject>();
            // The delete statements must come before the insert in the batch, or saving an
            // existing ID would leave the old row beside the new one.
            GetDeleteSchemeSql(scheme.SchemeID, tagSqlList);

            string strSchemeSQL = String.Format(" Insert Into {0} (FSchemeID,fformid,fschemeName,fuserid,fisdefault) Values(@SchemeId,@FormId,@SchemeName,@UserId,@IsDefault) ",
                 "T_BAS_FILTERSCHEME");

            SqlParam schemeIdPar = new SqlParam("@SchemeId", KDDbType.AnsiString, scheme.SchemeID);
            SqlParam formIdPar = new SqlParam("@FormId", KDDbType.AnsiString, scheme.FormID);
            SqlParam schemeNamePar = new SqlParam("@SchemeName", KDDbType.String, scheme.Name);
            SqlParam userIdPar = new SqlParam("@UserId", KDDbType.Int64, scheme.UserID);
            // Flags are stored as the characters "1" and "0", not as numbers.
            SqlParam isDefaultPar = new SqlParam("@IsDefault", KDDbType.AnsiString, scheme.IsDefault ? "1" : "0");

            SqlObject schemeSql = new SqlObject(strSchemeSQL,
                new List<SqlParam>() { schemeIdPar, formIdPar, schemeNamePar, userIdPar, isDefaultPar });

            tagSqlList.Add(schemeSql);
            DBUtils.ExecuteBatch(ctx, tagSqlList);

            return scheme.SchemeID;
        }

        /// <summary>
        /// 保存方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schemeID"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void SaveSchemeEntry(Context ctx, string schemeID, FilterObjectType key, string value)
        {
            string strSQL = "insert into {0} (FEntryId,FSchemeID,fentitykey,ftype,fvalue) values(@EntryId,@SchemeId,@EntityKey,{1},@Value)";
            strSQL = String.Format(strSQL, "T_BAS_FILTERSCHEENTRY", ((int)key).ToString());
            List<SqlParam> paraList = new List<SqlParam>
            {
                new SqlParam("@EntryId", KDDbType.AnsiString, SequentialGuid.NewGuid().ToString()),
                new SqlParam("@SchemeId", KDDbType.AnsiString, schemeID ?? string.Empty),
                new SqlParam("@EntityKey", KDDbType.AnsiString, key.ToString()),
                new SqlParam("@Value", KDDbType.String, value ?? string.Empty)
            };
            DBUtils.Execute(ctx, strSQL, paraList);
        }
        /// <summary>
        /// 获取删除过滤的SQL
        /// </summary>
        /// <param name="schemeId"></param>
        /// <param name="sqlList"></param>
        private void GetDeleteSchemeSql(string schemeId, List<SqlObject> sqlList)
        {
            SqlParam sqlParam = new SqlParam("@SchemeId", KDDbType.AnsiString, schemeId);
            string strSQL = " DELETE FROM  T_BAS_FILTERSCHEME_L WHERE FSchemeID = @SchemeId ";

            sqlList.Add(new SqlObject(strSQL, sqlParam));

            strSQL = " DELETE FROM  T_BAS_FILTERSCHEME WHERE FSchemeID = @SchemeId ";

            sqlList.Add(new SqlObject(strSQL, sqlParam));

            // 清除界面方案
            strSQL = String.Format(" DELETE FROM {0}_L WHERE FID = (SELECT FID FROM {0} WHERE FSCHEMEID = @SchemeId) ", "T_BAS_QUICKVIEWSCHEME");
            sqlList.Add(new SqlObject(strSQL, sqlParam));
            strSQL = String.Format(" DELETE FROM {0} WHERE FSCHEMEID = @SchemeId ", "T_BAS_QUICKVIEWSCHEME");
            sqlList.Add(new SqlObject(strSQL, sqlParam));

        }

        /// <summary>
        /// Returns true once the batch has run; an error from the batch is not caught here.
        /// </summary>
        public bool DeleteScheme(Context ctx, string schemeID)
        {
            List<SqlObject> tagSqlList = new List<SqlObject>();
            GetDeleteSchemeSql(schemeID, tagSqlList);

            DBUtils.ExecuteBatch(ctx, tagSqlList);

            return true;
        }

        /// <summary>
        /// Only the share flag changes; the scheme ID is returned unchanged.
        /// </summary>
        public string UpdateScheme(Context ctx, SchemeEntity scheme)
        {
            string strSql = string.Format("Update  {0} set FIsShare=@FIsShare where FSchemeId=@FSchemeId",
              "T_BAS_FILTERSCHEME");
            List<SqlParam> paraList = new List<SqlParam>();

            SqlParam sqlParam = new SqlParam("@FIsShare", KDDbType.AnsiString, scheme.IsShare ? "1" : "0");
            paraList.Add(sqlParam);

            sqlParam = new SqlParam("@FSchemeId", KDDbType.AnsiString, scheme.SchemeID);
            paraList.Add(sqlParam);

            DBUtils.Execute(ctx, strSql, paraList);

            return scheme.SchemeID;
        }

        /// <summary>
        /// fisdefault value '2' marks a form's auto-filter scheme. When enabling, every other
        /// scheme of the form marked '2' is first reset to '0', keeping one marked scheme; the two
        /// updates are joined by a newline and sent in one call. Disabling writes '0', whatever the
        /// flag held before.
        /// </summary>
        internal void UpdateSchemeAutoFilterIn(Context ctx, string formID, string schemeId, bool bAutoFilterIn)
        {
            string strSql = "";
            List<SqlParam> paraList = new List<SqlParam>();
            if (bAutoFilterIn)
            {
                strSql = "Update T_BAS_FILTERSCHEME Set fisdefault ='0'  Where fisdefault='2' And fformid = @FormId ";
                paraList.Add(new SqlParam("@FormId", KDDbType.AnsiString, formID ?? string.Empty));
            }
            strSql += Environment.NewLine + "Update  T_BAS_FILTERSCHEME Set fisdefault ='" + (bAutoFilterIn ? "2" : "0") + "'   Where FSchemeId = @SchemeId ";
            paraList.Add(new SqlParam("@SchemeId", KDDbType.AnsiString, schemeId ?? string.Empty));

            DBUtils.Execute(ctx, strSql, paraList);
        }

        internal void UpdateFilterSchemeSeq(Context ctx, string strFormId, string strSchemeId)
        {
            // Floor position: the result is never below 20.
            int iSeq = 20;
            string strSql = " select  top 1 fseq from t_bas_filterscheme where fformid=@FormId and fisdefault ='0' order by fseq desc";
            SqlParam formIdPar = new SqlParam("@FormId", KDDbType.AnsiString, strFormId ?? string.Empty);
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, strSql, formIdPar))
            {
                if (dataReader.Read())
                {
                    // Takes the highest fseq among the form's schemes whose fisdefault is '0',
                    // plus one. Example: highest 25 gives 26; highest 10 gives 11, raised to 20
                    // below; no matching row keeps 20.
                    iSeq = int.Parse(DBReaderUtils.GetString(dataReader, "fseq")) + 1;
                }
            }
            if (iSeq <= 20)
            {
                iSeq = 20;
            }
            strSql = string.Format("update t_bas_filterscheme set fseq={0} where fschemeid=@SchemeId", iSeq);
            List<SqlParam> paraList = new List<SqlParam>
            {
                new SqlParam("@SchemeId", KDDbType.AnsiString, strSchemeId ?? string.Empty)
            };

            DBUtils.Execute(ctx, strSql, paraList);
        }
    }
}
