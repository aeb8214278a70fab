/*
 * Reads saved filter schemes and filter comparison types from the database and maps the rows onto
 * platform entities. GetSchemeData first collects a scheme's entry rows as key/value pairs, then
 * reads the scheme header and fills each setting by matching entry keys to FilterObjectType member
 * names through GetSetting. GetCompareType builds its SELECT and WHERE text at run time, adding
 * the class-name column only when the table actually has it. GetSchemeList returns every scheme of
 * a form, with display names localized for the user's locale. Each query opens its own reader
 * inside a using block, so no reader stays open between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no state of its own; the context is passed to the base class, and each method also
    /// takes the context it queries with.
    /// </summary>
    class CommonFilterReadercs :AppServerObject
    {
        public CommonFilterReadercs(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Returns a new, empty SchemeEntity rather than null when no header row matches the ID.
        /// The entry rows are read completely, and their reader is disposed, before the header
        /// reader is opened.
        /// </summary>
        public SchemeEntity GetSchemeData(Context ctx, string schemeID)
        {
            SchemeEntity scheme = new SchemeEntity();
            var schemeEntry = GetSchemeEntryData(ctx, schemeID);
            string strSQL = "select FFormID,FIsDefault,FSchemeID,FSchemeName,FUserID,FSeq from T_BAS_FILTERSCHEME WHERE FSchemeID=@schemeID ";
            SqlParam par = new SqlParam("@schemeID", DbType.AnsiString, schemeID);
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSQL, par))
            {
                if (dr != null && dr.Read())
                {
                    scheme.FormID = DBReaderUtils.GetString(dr, "FFormID");
                    // IsDefault is true only for the value 1, while DefaultFlag below casts the
                    // raw integer, so other stored values are kept in the enum.
                    scheme.IsDefault = DBReaderUtils.GetInt(dr, "FIsDefault") == 1;
                    scheme.SchemeID = DBReaderUtils.GetString(dr, "FSchemeID");
                    scheme.Name = DBReaderUtils.GetString(dr, "FSchemeName");
                    scheme.UserID = DBReaderUtils.GetInt(dr, "FUserID");
                    scheme.DefaultFlag = (DefualtSchemeEnum)DBReaderUtils.GetInt(dr, "FIsDefault");

                    // Each setting comes from the entry whose key equals the enum member name,
                    // e.g. an entry keyed "OrderBy" becomes SortSetting; a kind with no entry
                    // leaves its setting null.
                    scheme.SortSetting = GetSetting(schemeEntry, FilterObjectType.OrderBy);
                    scheme.FilterSetting = GetSetting(schemeEntry, FilterObjectType.FilterRule);
                    scheme.ColumnSetting = GetSetting(schemeEntry, FilterObjectType.ShowColumn);
                    scheme.CustomFilterSetting = GetSetting(schemeEntry, FilterObjectType.QuerySet);
                    scheme.SummarySetting = GetSetting(schemeEntry, FilterObjectType.Summary);
                    scheme.GroupSetting = GetSetting(schemeEntry, FilterObjectType.Group);
                    scheme.Seq = DBReaderUtils.GetInt(dr, "FSeq");
                }
            }

            return scheme;
        }
        private string GetSetting(List<KeyValuePair<string, string>> lst, FilterObjectType type)
        {
            // The key comparison is ordinal and case-sensitive; with duplicate keys the first row
            // read wins, and null is returned when nothing matches.
            string retVal = lst.Where(v1 => v1.Key == type.ToString()).Select(v1 => v1.Value).FirstOrDefault();
            return retVal;
        }
        /// <summary>
        /// Rows come back in reader order with no sorting; a scheme with no entries yields an empty
        /// list, not null.
        /// </summary>
        private List<KeyValuePair<string, string>> GetSchemeEntryData(Context ctx, string schemeID)
        {
            List<KeyValuePair<string, string>> retVal = new List<KeyValuePair<string, string>>();
            string strSQL = "select fentitykey,fvalue from T_BAS_FILTERSCHEENTRY WHERE FschemeID=@schemeID ";
            SqlParam par = new SqlParam("@schemeID", DbType.AnsiString, schemeID);
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSQL, par))
            {
                while (dr.Read())
                {
                    retVal.Add(new KeyValuePair<string, string>(DBReaderUtils.GetString(dr, "FEntityKey"),
                                                          DBReaderUtils.GetString(dr, "FValue")));
                }
            }
            return retVal;
        }

        public FilterMetaData GetFilterMetaData(Context ctx, string filter)
        {
            FilterMetaData metaData = new FilterMetaData();
            List<CompareType> types = GetCompareType(ctx, filter);

            metaData.CompareTypes = types;
            return metaData;
        }
        public static List<CompareType> GetCompareType(Context ctx, string filter)
        {
            // 根据表中是否存在类型名称来给是否进行数据库查询，是为了兼容数据库没升级的情况
            string existColumn = "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = 'T_MDL_FILTERCONDITION' AND KSQL_COL_NAME IN ('FCLASSNAME')";
            // ExecuteScalar falls back to 0 when the metadata query returns no row, so the flag is
            // 1 only when the column was found.
            var existFlag = DBUtils.ExecuteScalar<int>(ctx, existColumn, 0);

            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("SELECT a.FDataFieldIndex,a.FDataSourceType,a.FConditionTypeId,");
            sbSQL.Append("a.FId,a.FSeq,a.FInputCtlType,a.FInput,a.FOperate,a.FValue,b.FName");
            if (existFlag == 1)
            {
                sbSQL.Append(",a.FClassName");
            }
            // The left join on the user's locale keeps conditions that have no translation row;
            // their FName is then read as empty or null.
            sbSQL.AppendLine(String.Format(" FROM {0} a LEFT JOIN {1} b ON (a.FId = b.FId AND b.FLocaleId = {2})", "T_MDL_FILTERCONDITION",
               "T_MDL_FILTERCONDITION_L", ctx.UserLocale.LCID));

            // The caller's filter is joined with "AND" to a condition that drops rows whose input
            // control type is -1, unless they carry a class name when that column exists.
            filter = StringUtils.JoinFilterString(filter, existFlag == 1 ? " A.FINPUTCTLTYPE <> -1 OR LENGTH(A.FCLASSNAME) > 0 " : " A.FINPUTCTLTYPE <> -1 ", "AND");
            // Guards against the joined result being empty, so no bare WHERE is emitted.
            if (filter != null && filter != "")
            {
                sbSQL.AppendLine("Where " + filter);
            }
            sbSQL.AppendLine(" Order by fseq");


            List<CompareType> types = new List<CompareType>();
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sbSQL.ToString()))
            {
                while (dr.Read())
                {
                    CompareType type = new CompareType();
                    type.DataFieldIndex = DBReaderUtils.GetInt(dr, "fdatafieldindex");
                    type.DataSourceType = DBReaderUtils.GetInt(dr, "fdatasourcetype");
                    type.GroupID = DBReaderUtils.GetInt(dr, "fconditiontypeid");
                    type.Id = DBReaderUtils.GetString(dr, "fid");
                    // Seq is read as a string here, although the query orders numerically by fseq.
                    type.Seq = DBReaderUtils.GetString(dr, "fseq"); // 排序
                    type.InputCtlType = DBReaderUtils.GetInt(dr, "finputctltype");
                    type.Name = DBReaderUtils.GetString(dr, "fname");
                    type.NeedInput = DBReaderUtils.GetBoolean(dr, "finput");
                    type.Operate = DBReaderUtils.GetString(dr, "foperate");
                    type.Value = DBReaderUtils.GetString(dr, "fvalue");
                    if (existFlag == 1)
                    {
                        type.ClassName = DBReaderUtils.GetString(dr, "FClassName");
                    }
                    types.Add(type);
                }
            }

            return types;
        }

        /// <summary>
        /// Lists all schemes stored for one form ID, in database order; an unknown form returns an
        /// empty list.
        /// </summary>
        internal List<SchemeEntity> GetSchemeList(Context ctx, string formID)
        {
            List<SchemeEntity> retVal = new List<SchemeEntity>();
            string strSql = @"SELECT T0.FSchemeID,T0.FIsDefault,T0.FSchemeName,T0.FUserID,T0.FIsShare,T0.FSeq,T1.FDESCRIPTION from T_BAS_FILTERSCHEME T0 LEFT JOIN T_BAS_FILTERSCHEME_L T1
ON T0.FSCHEMEID=T1.FSCHEMEID AND FLOCALEID=@FLOCALEID WHERE FformID=@formID ";

            List<SqlParam> sqlParams = new List<SqlParam>
            {
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID),
                new SqlParam("@formID", DbType.AnsiString,formID)
            };
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSql, sqlParams))
            {
                while (dr.Read())
                {
                    string description = DBReaderUtils.GetString(dr, "FDESCRIPTION");
                    string schemeName = DBReaderUtils.GetString(dr, "FSchemeName");

                    // A scheme stored under the built-in default name is shown with the localized
                    // default label instead of the raw stored name.
                    if (StringUtils.EqualsIgnoreCase(SchemeEntity.DEFAULT_SCHEME_NAME, schemeName))
                    {
                        schemeName = ResManager.LoadKDString("默认方案", "002130000004902", SubSystemType.BOS);
                    }

                    SchemeEntity scheme = new SchemeEntity()
                    {
                        FormID = formID,
                        IsDefault = DBReaderUtils.GetString(dr, "FIsDefault") == "1",
                        SchemeID = DBReaderUtils.GetString(dr, "FSchemeID"),
                        Name = description.IsNullOrEmptyOrWhiteSpace() ? schemeName : description,
                        UserID = DBReaderUtils.GetInt(dr, "FUserID"),
                        IsShare = DBReaderUtils.GetString(dr, "FIsShare") == "1",
                        Seq = DBReaderUtils.GetInt(dr, "FSeq")
                    };

                    retVal.Add(scheme);
                }
            }

            return retVal;
        }
    }
}
