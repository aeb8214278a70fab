/*
 * Reads domain-modeling metadata (model types, element types and groups, element properties,
 * sub-forms, form validation types, metadata checkers and their localized names) from the T_MDL_*
 * tables, and lists toolbar image keys from the web server's image folder. Each query method
 * builds its SQL, runs it through DBUtils and returns the result. The methods share no state, so
 * they can be called in any order. Methods returning IDataReader hand an open reader to the
 * caller, who must dispose it. Methods returning arrays read every row before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    public class DomainDBUtil
    {
        /// <summary>
        /// 根据建模类型查询数据库
        /// </summary>
        internal static IDataReader GetDomainModel(Context ctx, int modelTypeID)
        {
            // modelTypeID is an int, so formatting it straight into the SQL can only produce a
            // number.
            string sqlStr = string.Format("SELECT * FROM {0} WHERE FID={1}", "T_MDL_DOMAINMODETYPE", modelTypeID);

            return DBUtils.ExecuteReader(ctx, sqlStr);
        }

        /// <summary>
        /// 根据建模类型ID查询数据库
        /// </summary>
        internal static IDataReader GetDomainModel(Context ctx, string filter)
        {
            string sqlStr = string.Format("SELECT * FROM {0}", "T_MDL_DOMAINMODETYPE");

            // A null filter throws here on Length, and an empty one returns every model type.
            if (filter.Length > 0)
            {
                // Each comma-separated item is trimmed of spaces and single quotes, and empty
                // items are dropped. Each remaining item goes through long.Parse and back to a
                // string, so "'12', 7" becomes "12,7". Any non-numeric item throws a
                // FormatException, which keeps arbitrary text out of the IN list.
                string ids = string.Join(",", filter.Split(',')
                                                    .Select(x => x.Trim(' ', '\''))
                                                    .Where(x => x.Length > 0)
                                                    .Select(x => long.Parse(x).ToString()));
                sqlStr = string.Format("{0} WHERE FID IN ({1})", sqlStr, ids); //根据对象ID查询
            }

            // ORDER BY is appended after the optional WHERE, so results are sorted by FSeq whether
            // or not a filter was given.
            sqlStr = string.Format("{0} ORDER BY FSeq", sqlStr);

            return DBUtils.ExecuteReader(ctx, sqlStr);
        }

        /// <summary>
        /// 查询建模语言数据
        /// </summary>
        internal static IdNameLocaleIdObject[] GetDomainModelLang(Context ctx, int modelTypeID)
        {
            string sqlStr = string.Format("SELECT FID, FName,FLocaleID FROM {0} WHERE FID={1}", "T_MDL_DOMAINMODETYPE_L", modelTypeID);

            // Columns are read by position, so the indexes 0, 1 and 2 must follow the SELECT order
            // FID, FName, FLocaleID.
            IEnumerable<IdNameLocaleIdObject> result = from p in DBUtils.ExecuteEnumerable(ctx, sqlStr)
                                                       select new IdNameLocaleIdObject()
                                                       {
                                                           Id = DBReaderUtils.GetValue<long>(p, 0, Convert.ToInt64),
                                                           Name = DBReaderUtils.GetValue<String>(p, 1, Convert.ToString),
                                                           LocaleId = DBReaderUtils.GetValue<int>(p, 2, Convert.ToInt32)
                                                       };

            // ToArray runs the query and reads every row here, so no reader is left open after
            // return.
            return result.ToArray();
        }

        /// <summary>
        /// 查询建模属性数据
        /// </summary>
        internal static IDataReader GetElementPropertys(Context ctx)
        {
            string sqlStr = string.Format(@"SELECT FID,FFieldName,FPropertyName,FValueType,FVisible,FLock,FMulLanguage,FCheckRule,FBindingFlags,FPropClass,FAfterClass,FExtProperty,FImportLevel FROM {0}", "T_MDL_ELEMENTPROPERTY");

            DBService dbService = new DBService();

            return DBUtils.ExecuteReader(ctx, sqlStr);
        }

        /// <summary>
        /// 查询建模属性语言数据
        /// </summary>
        internal static IDataReader GetElementPropertysLang(Context ctx)
        {
            string sqlStr = string.Format("SELECT * FROM {0}", "T_MDL_ELEMENTPROPERTY_L");

            return DBUtils.ExecuteReader(ctx, sqlStr);
        }

        /// <summary>
        /// 根据建模类型ID查询建模元素分组数据
        /// </summary>
        internal static IDataReader GetElementGroup(Context ctx, int modelTypeID)
        {
            StringBuilder sb = new StringBuilder();
            // Distinct is needed because the map table has one row per element, and each of those
            // rows joins to its group, giving one row per group instead of one per element.
            sb.AppendLine(string.Format("select Distinct t2.FID,t3.FName,t2.FImgKey from {0} t1 ", "T_MDL_DOMAINMODELELEMENTMAP"));

            sb.AppendLine(string.Format(" inner join {0} t2 on t2.FID=t1.FElementGroupID ", "T_MDL_ELEMENTGROUP"));

            // The locale condition sits in the ON clause of a left join. Groups with no name in
            // the user's locale are still returned, with a null FName, rather than being dropped
            // as a WHERE filter would drop them.
            sb.AppendLine(" Left join ").Append("T_MDL_ELEMENTGROUP_L").Append(" t3");
            // LCID is an int taken from the context, so it is appended as a literal. The model
            // type ID is passed as a parameter.
            sb.Append(" ON (t2.FID=t3.FID  AND t3.FLocaleId=").Append(ctx.UserLocale.LCID).Append(") ");

            sb.AppendLine("  Where   t1.FID = @FModeTypeID ORDER BY t2.FID");

            return DBUtils.ExecuteReader(ctx, sb.ToString(), new SqlParam("@FModeTypeID", DbType.Int32, modelTypeID));
        }

        /// <summary>
        /// 查询子窗体
        /// </summary>
        internal static IDataReader GetDomainModelSub(Context ctx, int modelTypeID)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format("SELECT  FSUBMODELTYPEID,FSubDesignerClass,FImgKey,FModelClass,FViewClass,FController,FModelEventProxy,FViewEventProxy from {0} ", "T_MDL_DOMAINMODELSUB"));

            sb.AppendLine(" WHERE FID = @FModeTypeID");

            return DBUtils.ExecuteReader(ctx, sb.ToString(), new SqlParam("@FModeTypeID", DbType.Int32, modelTypeID));
        }

        /// <summary>
        /// 根据建模类型ID查询数据库
        /// </summary>
        internal static IDataReader GetElementType(Context ctx, int modelTypeID)
        {
            StringBuilder sb = new StringBuilder();

            // Each row combines the map's entry ID, group and sequence with all element type
            // columns. Rows are ordered by group and then by sequence within the group.
            sb.AppendLine(string.Format("SELECT Domain.FEntryId,Domain.FElementGroupID,Domain.FSeq, Element.*  FROM {0} Domain", "T_MDL_DOMAINMODELELEMENTMAP"));

            sb.AppendLine(string.Format(" INNER JOIN {0} Element  ON Domain.FElementTypeID = Element.FID", "T_MDL_ELEMENTTYPE"));

            sb.AppendLine(" WHERE Domain.FID = @FModeTypeID ORDER BY Domain.FElementGroupID,Domain.FSeq");

            string sqlStr = sb.ToString();

            return DBUtils.ExecuteReader(ctx, sqlStr, new SqlParam("@FModeTypeID", DbType.Int32, modelTypeID));

        }

        /// <summary>
        /// 根据建模类型ID查询建模元素属性ID map
        /// </summary>
        internal static IDataReader GetElementPropertyID(Context ctx, int modelTypeID)
        {
            StringBuilder sb = new StringBuilder();

            // FID from the map is aliased FModeTypeID so it does not clash with the FID columns of
            // the joined tables. Joining Element adds no columns, but it keeps only map rows whose
            // element type exists.
            sb.AppendLine("SELECT PropertyMap.*,Domain.FElementTypeID,Domain.FID as FModeTypeID ");

            sb.AppendLine(string.Format("  FROM {0} Domain", "T_MDL_DOMAINMODELELEMENTMAP"));

            sb.AppendLine(string.Format("  INNER JOIN {0} Element  ON Domain.FElementTypeID = Element.FID", "T_MDL_ELEMENTTYPE"));

            // Property rows attach through FEntryId, so each property belongs to one element entry
            // of this model type. Rows are ordered by element type and then by property sequence.
            sb.AppendLine(string.Format("  INNER JOIN {0} PropertyMap ON Domain.FEntryId = PropertyMap.FEntryId ", "T_MDL_DOMAINMODELELPROPMAP"));

            sb.AppendLine("WHERE Domain.FId = @FModeTypeID ORDER BY Domain.FElementTypeID,PropertyMap.FSeq");

            string sqlStr = sb.ToString();

            return DBUtils.ExecuteReader(ctx, sqlStr, new SqlParam("@FModeTypeID", DbType.Int32, modelTypeID));
        }

        /// <summary>
        /// 根据建模类型ID查询子窗体名称
        /// </summary>
        internal static DataSet GetDomainModelSubLang(Context ctx, int modelTypeID)
        {
            StringBuilder sb = new StringBuilder();

            // The Append calls complete the name T_MDL_DOMAINMODELSUB_L. The line break from
            // AppendLine falls before the table name, which SQL ignores.
            sb.AppendLine("SELECT lang.FSUBMODELTYPEID,lang.FName,lang.FLocaleID FROM ").Append("T_MDL_DOMAINMODELSUB").Append("_L lang ");

            sb.AppendLine("INNER JOIN ").Append("T_MDL_DOMAINMODELSUB").Append(" sub");

            sb.AppendLine(" ON lang.FSUBMODELTYPEID=sub.FSUBMODELTYPEID WHERE sub.FID=@FModeTypeID");

            // A DataSet is returned instead of a reader, so all rows are loaded and no
            // connection-bound reader reaches the caller.
            return DBUtils.ExecuteDataSet(ctx, sb.ToString(), new SqlParam("@FModeTypeID", DbType.Int32, modelTypeID));
        }

        /// <summary>
        /// 查询建模语言
        /// </summary>
        internal static IdNameDescriptionLocaleIdObject[] GetElementTypeLang(Context ctx)
        {
            StringBuilder sb = new StringBuilder();

            // Description is selected third here, and the index 2 below depends on that order.
            sb.AppendLine(" SELECT FID,FName,FDescription,FLocaleID FROM ").Append("T_MDL_ELEMENTTYPE_L");


            IEnumerable<IdNameDescriptionLocaleIdObject> result = from p in DBUtils.ExecuteEnumerable(ctx, sb.ToString())
                                                                  select new IdNameDescriptionLocaleIdObject()
                                                                  {
                                                                      Id = DBReaderUtils.GetValue<long>(p, 0, Convert.ToInt64),
                                                                      Name = DBReaderUtils.GetValue<String>(p, 1, Convert.ToString),
                                                                      Description = DBReaderUtils.GetValue<String>(p, 2, Convert.ToString),
                                                                      LocaleId = DBReaderUtils.GetValue<int>(p, 3, Convert.ToInt32)
                                                                  };

            return result.ToArray();

        }

        /// <summary>
        /// 服务端校验方案基础数据
        /// </summary>
        internal static IDataReader GetFormValidationType(Context ctx)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(" SELECT FTYPEID,FCATEGORYID,FTIMINGPOINT,FRUNTIMECLASS,FDESIGNERCLASS FROM ").Append("T_MDL_FORMVALIDATIONTYPE");

            return DBUtils.ExecuteReader(ctx, sb.ToString());
        }

        /// <summary>
        /// 服务端校验方案基础数据语言
        /// </summary>
        internal static IdNameDescriptionLocaleIdObject[] GetFormValidationTypeLang(Context ctx)
        {
            StringBuilder sb = new StringBuilder();

            // This SELECT puts FLocaleID before FDescription, the reverse of GetElementTypeLang,
            // and the indexes 2 and 3 below follow this order.
            sb.AppendLine(" SELECT FTypeID,FName,FLocaleID,FDescription FROM ").Append("T_MDL_FORMVALIDATIONTYPE_L");

            IEnumerable<IdNameDescriptionLocaleIdObject> result = from p in DBUtils.ExecuteEnumerable(ctx, sb.ToString())
                                                                  select new IdNameDescriptionLocaleIdObject()
                                                                  {
                                                                      Id = DBReaderUtils.GetValue<long>(p, 0, Convert.ToInt64),
                                                                      Name = DBReaderUtils.GetValue<String>(p, 1, Convert.ToString),
                                                                      LocaleId = DBReaderUtils.GetValue<int>(p, 2, Convert.ToInt32),
                                                                      Description = DBReaderUtils.GetValue<String>(p, 3, Convert.ToString)
                                                                  };
            return result.ToArray();
        }

        /// <summary>
        /// 查询基础数据元数据检查器
        /// </summary>
        internal static IDataReader GetMetaChecker(Context ctx)
        {
            string sqlStr = string.Format("SELECT FCheckerID, FName, FDescription, FFitDomainModelIds, FMetaCheckClass FROM {0}", "T_MDL_METACHECKER");

            return DBUtils.ExecuteReader(ctx, sqlStr);
        }


        internal static List<string> GetWebServerImageKeyList() {
            // ToList forces the lazy query from GetImageKeys, so the directory listing is fully
            // processed before return.
            List<string> ImgKeyList = GetImageKeys().ToList();
            return ImgKeyList;
        }


        private static IEnumerable<string> GetImageKeys() {
            // The relative path is appended with no separator, which relies on BaseDirectory
            // ending in one.
            string dirPath = string.Format("{0}images\\silverlight\\default\\toolbar", AppDomain.CurrentDomain.BaseDirectory);
            // GetFiles returns full paths of every file in the folder, with no extension filter. A
            // missing folder throws DirectoryNotFoundException.
            string[] fileList = Directory.GetFiles(dirPath);
            // The key is the text after the last backslash with every ".png" removed, so
            // "C:\site\...\toolbar\save.png" gives "save". Other files keep their extension, so
            // "a.gif" stays "a.gif". Replace is case-sensitive, so "b.PNG" is also unchanged.
            IEnumerable<string> result = from p in fileList
                                         select p.Substring(p.LastIndexOf("\\") + 1).Replace(".png", "");
            return result;
        }

    }
}
