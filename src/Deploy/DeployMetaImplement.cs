/*
 * Base class for metadata deployment handlers, each supplying Save and Load for one kind of deploy
 * info. Alongside them it offers shared helpers: a static existence check on a form id, removal of
 * stored form parameter records, and CopyLayout. CopyLayout clones the layout view records that
 * depend on a base object into records for an extension object in two passes. The first pass
 * inserts the copied view rows while mapping each base id to a new GUID. The second uses that map
 * to copy the localized rows under the new ids, with a suffixed name.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Deploy;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace Kingdee.BOS.App.Core.Deploy
{
    /// <summary>
    /// 部署元数据的每个具体实现类需实现DeployMetaImplement类
    /// </summary>
    internal abstract class DeployMetaImplement
    {
        #region 抽象方法
        /// <summary>
        /// 保存服务端元数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="deployMetaInfo">元数据部署信息类</param>
        internal abstract void Save(Context ctx, AbstractDeployMetaInfo deployMetaInfo);

        
        /// <summary>
        /// 获取部署的元数据信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        internal abstract AbstractDeployMetaInfo Load(Context ctx, string formId);
        #endregion

        #region 公共方法
        /// <summary>
        /// 是否有key为formId的元数据实体
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId">FormId</param>
        /// <returns></returns>
        internal static bool ExistsFormId(Context ctx, string formId)
        {
            // The result is exactly what IsExistMetaObjectType reports for formId.
            MetaDataService metaDataService = new MetaDataService();
            if (!metaDataService.IsExistMetaObjectType(ctx, formId))
            {
                return false;
            }
            return true;
        }

        internal void ClearUserFormParameter(Context ctx, Enu_DevType devType, string firstNonExtendObjectID, string formId)
        {
            // For an extension with a known first non-extension object, parameter records are
            // removed under that object's id instead of the extension's own id.
            string BaseObjectId = formId;
            //如果是扩展元数据，则要删除那些同基础窗体开发方式生成的用户参数方案
            if (devType == Enu_DevType.Extend && !string.IsNullOrWhiteSpace(firstNonExtendObjectID))
            {
                BaseObjectId = firstNonExtendObjectID;
            }
            //删除用户参数表中的元数据
            StringBuilder strSql = new StringBuilder();
            // Removes the exact id and, through LIKE, any id containing the base id followed by at
            // least one more character; underscore is a single-character wildcard in LIKE.
            // Example: for id BD_A, the pattern %BD_A_% matches BD_A_1 and also XBD_AB.
            strSql.AppendFormat(@"    DELETE FROM {0} WHERE FPARAOBJID = @FPARAOBJID or FPARAOBJID like @FPARAOBJIDLIKE",
                                      "T_BAS_FormParameter");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FPARAOBJID", KDDbType.AnsiString, BaseObjectId ?? string.Empty));
            paramList.Add(new SqlParam("@FPARAOBJIDLIKE", KDDbType.AnsiString, "%" + BaseObjectId + "_%"));
            DBUtils.Execute(ctx, strSql.ToString(), paramList);
        }

        /// <summary>
        /// 增量部署扩展元数据：根据基础ObjectID复制元数据XML记录和多语言元数据XML记录
        /// </summary>
        internal void CopyLayout(Context ctx, string baseObjectId, string extendObjectId, string ISVName, string password)
        {
            string strSql = string.Empty;
            // Selects every layout view row whose dependency points at the base object.
            strSql = string.Format(@"select FID, FVersion, FKernelXml from {0} where FDependencyObjectID = @FDependencyObjectID ", "T_META_OBJECTTYPEVIEW");
            List<SqlObject> InsertlLogSqls = new List<SqlObject>();
            List<SqlParam> sqlParam = new List<SqlParam>();
            sqlParam.Add(new SqlParam("@FDependencyObjectID", KDDbType.AnsiString, baseObjectId));
            // Maps each copied base row id to the GUID generated for it; the localized pass reads
            // this map to key its rows.
            Dictionary<string, string> baseExtendObjectIds = new Dictionary<string, string>();
            using (var idr = DBUtils.ExecuteReader(ctx, strSql, sqlParam))
            {
                while (idr.Read())
                {
                    string baseFormId = DBReaderUtils.GetValue<string>(idr, "FID");
                    string extendFormId = SequentialGuid.NewGuid().ToString();//扩展元数据的对象ID
                    baseExtendObjectIds.Add(baseFormId, extendFormId);
                    // Each copy keeps the base row's version and kernel XML, records the base row
                    // in FBaseObjectID and points FDependencyObjectID at the extension object. It
                    // also stamps the current user, the client IP and computer name, and the
                    // database server time.
                    strSql = string.Format(@"INSERT INTO {0} (FId, FVersion, FKernelXml,FBaseObjectID,FDevType,FModifierId,FModifyDate,FComputerInfo,FSUPPLIERNAME,FPASSWORD, FDependencyObjectID)", "T_META_OBJECTTYPEVIEW")
                                          + @"  VALUES (@FId, @FVersion, @FKernelXml,@FBaseObjectID,@FDevType,@FModifierId,getdate(),@FComputerInfo,@FSUPPLIERNAME,@FPASSWORD, @FDependencyObjectID)";
                    sqlParam = new List<SqlParam>();
                    sqlParam.Add(new SqlParam("@FId", KDDbType.AnsiString, extendFormId));
                    sqlParam.Add(new SqlParam("@FVersion", KDDbType.Int64, DBReaderUtils.GetValue<long>(idr, "FVersion")));
                    sqlParam.Add(new SqlParam("@FKernelXml", KDDbType.Xml, DBReaderUtils.GetValue<string>(idr, "FKernelXml")));
                    sqlParam.Add(new SqlParam("@FBaseObjectID", KDDbType.AnsiString, baseFormId));
                    sqlParam.Add(new SqlParam("@FDevType", KDDbType.Int64, 0));
                    sqlParam.Add(new SqlParam("@FModifierId", KDDbType.Int64, ctx.UserId));
                    sqlParam.Add(new SqlParam("@FComputerInfo", KDDbType.AnsiString, string.Format("{0};{1}", ctx.IpAddress, ctx.ComputerName)));
                    sqlParam.Add(new SqlParam("@FSUPPLIERNAME", KDDbType.AnsiString, ISVName));
                    sqlParam.Add(new SqlParam("@FPASSWORD", KDDbType.Binary, DBNull.Value));
                    sqlParam.Add(new SqlParam("@FDependencyObjectID", KDDbType.AnsiString, extendObjectId));
                    // Inserts are only collected here and run after the reader is disposed, so
                    // reading and writing do not overlap.
                    InsertlLogSqls.Add(new SqlObject(strSql, sqlParam));
                }
            }
            // The batch is skipped when no dependent rows exist; the map is then empty too, so the
            // localized pass does nothing.
            if (!ListUtils.IsEmpty(InsertlLogSqls))
            {
                DBUtils.ExecuteBatch(ctx, InsertlLogSqls);
            }

            //复制本地化元数据记录
            List<SqlObject> insertlLogSqlsLang = new List<SqlObject>();
            foreach (var baseId in baseExtendObjectIds.Keys)
            {
                // Localized rows are read one base id at a time, one query per copied view row.
                strSql = string.Format(@"select FID, FLocaleID, FName, FKernelXmlLang from {0} where fid = @FID ", "T_META_OBJECTTYPEVIEW_L");
                sqlParam = new List<SqlParam>();
                sqlParam.Add(new SqlParam("@FID", KDDbType.AnsiString, baseId));
                using (IDataReader idr = DBUtils.ExecuteReader(ctx, strSql, sqlParam))
                {
                    while (idr.Read())
                    {
                        strSql = string.Format(@"INSERT INTO {0}(FID, FLocaleID, FName, FKernelXmlLang)", "T_META_OBJECTTYPEVIEW_L")
                                              + @" VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)";
                        sqlParam = new List<SqlParam>();
                        sqlParam.Add(new SqlParam("@FId", KDDbType.AnsiString, baseExtendObjectIds[baseId]));
                        sqlParam.Add(new SqlParam("@FLocaleID", KDDbType.Int32, DBReaderUtils.GetValue<int>(idr, "FLocaleID")));
                        // The copied name is the base name plus a localized suffix, giving each
                        // locale's copy a name distinct from its base.
                        sqlParam.Add(new SqlParam("@FName", KDDbType.String, DBReaderUtils.GetValue<string>(idr, "FName") + ResManager.LoadKDString("_扩展", "002002030007939", SubSystemType.BOS)));
                        sqlParam.Add(new SqlParam("@FKernelXmlLang", KDDbType.Xml, DBReaderUtils.GetValue<string>(idr, "FKernelXmlLang")));
                        insertlLogSqlsLang.Add(new SqlObject(strSql, sqlParam));
                    }
                }
            }
            // As with the view rows, the localized batch runs only when at least one localized row
            // was found.
            if (!ListUtils.IsEmpty(insertlLogSqlsLang))
            {
                DBUtils.ExecuteBatch(ctx, insertlLogSqlsLang);
            }
        }
        #endregion
    }
}
