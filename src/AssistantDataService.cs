/*
 * Checks whether an assistant-data entry clashes with another entry of the same FID, either by one
 * of its multi-language names or by its number. IsExistSameName collects the non-blank DataValue
 * of each locale and builds one OR condition over them. It then queries T_BAS_ASSISTANTDATAENTRY
 * joined to its _L table, leaving out the entry's own FEntryID. It returns 0 when nothing clashes,
 * 1 when a clashing entry's FFORBIDSTATUS is not B, and 2 when only B entries clash. One fixed FID
 * takes its own path, where the last matching row decides between 1 and 2. IsExistSameCode runs
 * one parameterized query on FNumber.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class AssistantDataService : IAssistantDataService
    {
        /// <summary>
        /// 检查辅助资料同类型下，数据是否重名
        /// </summary>
        /// <param name="dynamicObject">要检查的辅助资料</param>
        public int IsExistSameName(Context ctx, DynamicObject dynamicObject)
        {
            object dataValueO = null;
            int ret = 0;
            // Stays "0" for an object not read from the database; once it is, its own Id is
            // excluded from the queries, so an entry never clashes with itself.
            string entryId = "0";
            if (dynamicObject.DataEntityState.FromDatabase)
            {
                entryId = dynamicObject["Id"].ToString();
            }
            // FID holds a reference object whose Id picks the group of entries to compare; a null
            // reference leaves "0".
            string fId = (dynamicObject["FID"] == null)
                ? "0"
                : (dynamicObject["FID"] as DynamicObject)["Id"].ToString();
            LocalDynamicObjectCollection multiLanguageTexts = (LocalDynamicObjectCollection)dynamicObject["MultiLanguageText"];
            //禁用 作用用户基本资料
            if (fId == "6f937ea623d54a228f50d7913de34cd4")
            {
                // Maps each locale id to the name given in that locale; a later text with the same
                // locale overwrites the earlier one.
                Dictionary<int, string> locales = new Dictionary<int, string>();
                StringBuilder sbSql = new StringBuilder();
                foreach (DynamicObject multiLanguage in multiLanguageTexts)
                {
                    dataValueO = multiLanguage["DataValue"];
                    if (dataValueO != null && !string.IsNullOrWhiteSpace(dataValueO.ToString()))
                    {
                        locales[Convert.ToInt32(multiLanguage["LocaleId"])] = dataValueO.ToString();
                        // Only locale ids go into this SQL; the names are compared in memory below
                        // against each returned row.
                        sbSql.AppendFormat("(t_l.FLOCALEID={0}) OR", multiLanguage["LocaleId"]);
                    }
                }

                // Cuts the trailing "OR" left by the loop. With no non-blank name the filter
                // becomes 1=1 and every other entry of this FID comes back, but none matches
                // because the map is empty.
                string sbSqlStr = sbSql.ToString();
                if (sbSqlStr.Length > 2)
                    sbSqlStr = sbSqlStr.Substring(0, sbSqlStr.Length - 2);
                else
                    sbSqlStr = " 1=1 ";
                string selectString = string.Format("select FDATAVALUE,FLOCALEID,FFORBIDSTATUS from T_BAS_ASSISTANTDATAENTRY t left join T_BAS_ASSISTANTDATAENTRY_L t_l on t.FENTRYID=t_l.FENTRYID where t_l.FENTRYID <> '{0}' and {1} and t.FID='6f937ea623d54a228f50d7913de34cd4'", entryId.Replace("'", "''"), sbSqlStr);

                DataTable table = DBUtils.ExecuteDataSet(ctx, selectString).Tables[0];
                // A row counts only when its locale is in the map and its FDATAVALUE equals that
                // name exactly (ordinal, case-sensitive). Each match overwrites ret, so the last
                // matching row decides between 2 (FFORBIDSTATUS B) and 1.
                foreach (DataRow dr in table.Rows)
                {
                    string localeValue;
                    if (locales.TryGetValue(Convert.ToInt32(dr["FLOCALEID"]), out localeValue) && localeValue.Equals(Convert.ToString(dr["FDATAVALUE"])))
                    {
                        if (dr["FFORBIDSTATUS"].Equals("B"))
                        {
                            ret = 2;
                        }
                        else
                        {
                            ret = 1;
                        }
                    } 
                }
                return ret;
            }

            // Each name is bound as @dataValueN, where N is the list count before adding, so the
            // number in the SQL and the parameter name stay in step. Example: names for locales
            // 2052 and 1033 give (tbdl.FDATAVALUE = @dataValue0 AND tbdl.FLOCALEID = 2052) OR
            // (tbdl.FDATAVALUE = @dataValue1 AND tbdl.FLOCALEID = 1033), then the last OR is cut.
            StringBuilder sqlBuilder = new StringBuilder();
            List<SqlParam> paramList = new List<SqlParam>();
            foreach (DynamicObject multiLanguage in multiLanguageTexts)
            {
                dataValueO = multiLanguage["DataValue"];
                if (dataValueO != null && !string.IsNullOrWhiteSpace(dataValueO.ToString()))
                {
                    sqlBuilder.AppendFormat(
                        " (tbdl.FDATAVALUE = @dataValue{1} AND tbdl.FLOCALEID = {0}) OR",
                        multiLanguage["LocaleId"], paramList.Count);
                    paramList.Add(new SqlParam("@dataValue" + paramList.Count, KDDbType.String, dataValueO));
                }
            }

            string sqlStr = sqlBuilder.ToString();
            if (sqlStr.Length > 2)
                sqlStr = sqlStr.Substring(0, sqlStr.Length - 2);
            else
                sqlStr = " 1=1 ";
            // sql finds a clash with any entry of this FID; sql1 repeats it but skips entries
            // whose FFORBIDSTATUS is B. Each yields a single row of 1 when a match exists and no
            // row otherwise.
            string sql = string.Format(@"SELECT FIsExist = 1 WHERE EXISTS( SELECT 0 FROM T_BAS_ASSISTANTDATAENTRY tbd 
                                                                                LEFT JOIN T_BAS_ASSISTANTDATAENTRY_L tbdl
                                                                                ON tbd.FEntryID = tbdl.FEntryID WHERE tbdl.FEntryID <> '{0}' AND ( {1} ) AND tbd.FID = '{2}' )",
                entryId.Replace("'", "''"), sqlStr, fId.Replace("'", "''"));
            //禁用 作用用户基本资料
            string sql1 = string.Format(@"SELECT FIsExist = 1 WHERE EXISTS(SELECT 0 FROM T_BAS_ASSISTANTDATAENTRY tbd 
                                                                                LEFT JOIN T_BAS_ASSISTANTDATAENTRY_L tbdl
                                                                                ON tbd.FEntryID = tbdl.FEntryID WHERE tbd.FFORBIDSTATUS <> '{0}' AND tbdl.FEntryID <> '{1}' AND ( {2} ) AND tbd.FID = '{3}' )",
                "B", entryId.Replace("'", "''"), sqlStr, fId.Replace("'", "''"));
            // Both queries share these parameters. Each holds the DataValue of one locale read in
            // the loop above.
            SqlParam[] dataValue = paramList.ToArray();
            // sql1 runs only after sql found a clash: a second hit means a non-B entry clashes
            // (1), no hit means every clashing entry is B (2). With no non-blank name the
            // condition is 1=1, so any other entry of this FID yields 1 or 2.
            if (DBUtils.ExecuteScalar<int>(ctx, sql.Trim(), 0, dataValue) > 0)
            {
                if (DBUtils.ExecuteScalar<int>(ctx, sql1.Trim(), 0, dataValue) > 0)
                {
                    ret = 1;
                }
                else
                {
                    ret = 2;
                }
            }
            return ret;
        }

        /// <summary>
        /// 检查辅助资料同类型下，数据是否重代码
        /// </summary>
        /// <param name="ctx">KDContext</param>
        /// <param name="dynamicObject">要检查的辅助资料</param>
        public bool IsExistSameCode(Context ctx, DynamicObject dynamicObject)
        {

            string entryId = "0";
            if (dynamicObject.DataEntityState.FromDatabase)
            {
                entryId = dynamicObject["Id"].ToString();
            }
            // Number and Fid_id are read with ToString, so a null value throws; the group comes
            // from Fid_id here rather than from the FID reference.
            string fNumber = dynamicObject["Number"].ToString();
            string fId = dynamicObject["Fid_id"].ToString();

            SqlParam[] param = new SqlParam[]{
                new SqlParam("@Fentryid", KDDbType.AnsiString, entryId),
                new SqlParam("@fnumber", KDDbType.String, fNumber),
                new SqlParam("@fid", KDDbType.AnsiString, fId)};
            string strSql = string.Format("select 1 from T_BAS_ASSISTANTDATAENTRY where FEntryID <> @Fentryid and FNumber = @fnumber  and FId = @fid");
            // True when any other entry of the same group has the same FNumber; all three values
            // travel as parameters.
            if (DBUtils.ExecuteScalar<int>(ctx, strSql, 0, param) > 0)
            {
                return true;
            }

            return false;
        }


    }
}
