/*
 * Stores convert-rule metadata in T_META_CONVERTRULE and its per-locale table
 * T_META_CONVERTRULE_L, and reads it back. Save validates the deploy info and picks a version
 * number. Inside one required transaction it then deletes the rule's existing rows, inserts the
 * main row and the locale-2052 name row, and updates form-type versions according to the
 * development type. Load rebuilds a DeployConvertRuleMetaInfo from the main row, then fills in
 * names and non-2052 XML from the locale table. A private helper assembles a metadata log entry
 * from the stored object-type XML and the new rule XML.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Transactions;
using Kingdee.BOS.App.Core.Meta;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Deploy;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Util;
using System.Collections.Concurrent;

namespace Kingdee.BOS.App.Core.Deploy
{
    /// <summary>
    /// 转换规则实现类
    /// </summary>
    internal class DeployConvertRuleMetaImplement : DeployMetaImplement
    {
        #region implement of abstract class

        /// <summary>
        /// 部署转换规则元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="deployMetaInfo"></param>
        internal override void Save(Context ctx, AbstractDeployMetaInfo deployMetaInfo)
        {
            // For any info that is not a DeployConvertRuleMetaInfo, the cast yields null and the
            // next call fails with a NullReferenceException.
            DeployConvertRuleMetaInfo deployInfo = deployMetaInfo as DeployConvertRuleMetaInfo;
            // 保存前防御校验
            this.CheckBeforeSave(ctx, deployInfo);
            // 取得方案
            string metaXml = deployInfo.MetaXml[2052];
            //在构建时会保持当前转换规则的CV版本号
            long nextVersion = System.DateTime.Now.Ticks;
            // By default the version is the current DateTime.Now ticks, so successive saves
            // normally get rising numbers. A non-blank Version on the info overrides this and must
            // parse as Int64, or Convert.ToInt64 throws. For example, Version "637000000000000000"
            // is stored as that long value.
            if (!String.IsNullOrWhiteSpace(deployInfo.Version))
            {
                //前端可以在转换规则的Info中向新元数据中过入版本
                //现在的规则为直接取用data中的cvVersion
                nextVersion = Convert.ToInt64(deployInfo.Version);
                // Records the supplied version text under the "Build" log category.
                Kingdee.BOS.Log.Logger.Info("Build", "Get CV version" + deployInfo.Version);
            }

            // The same ID keys both deletes and both inserts, so saving an existing rule replaces
            // its rows rather than adding duplicates.
            string fid = deployInfo.Id;

            // With TransactionScopeOption.Required, an ambient transaction is joined if one
            // exists. An exception in any delete, insert or version update before Complete leaves
            // all of them uncommitted.
            using (KDTransactionScope trans = new KDTransactionScope(TransactionScopeOption.Required))
            {
                //先删除原有记录（存在则删除，不存在则新增）
                SqlParam cmdParam = new SqlParam("@FID", KDDbType.String, fid);
                // Deleting before inserting acts as an upsert: the delete is harmless when no row
                // exists yet.
                DBUtils.Execute(ctx, "DELETE FROM T_META_CONVERTRULE WHERE FID = @FID", cmdParam);
                // Only the locale-2052 row is removed, so rows for other locales stay as they are,
                // and the insert below rewrites just 2052.
                var cmdSql = "DELETE FROM T_META_CONVERTRULE_L WHERE FID = @FID AND FLOCALEID=2052";
                DBUtils.Execute(ctx, cmdSql, cmdParam);

                // FModifyDate comes from getdate() on the database server, not from the
                // application clock.
                cmdSql = @"INSERT INTO T_META_CONVERTRULE (FId, FModelTypeID, FSubSysId, FModelTypeSubId, FVersion, FKernelXml,FBaseObjectID,FDevType,FInheritPath,FModifierId,FModifyDate,FComputerInfo,FSUPPLIERNAME,FPASSWORD,FSOURCEFORMID,FTARGETFORMID,FSTATUS,FISDEFAULT,FINVISIBLE,FPACKAGEID) 
                            VALUES (@FId, @FModelTypeID, @FSubSysId, @FModelTypeSubId, @FVersion, @FKernelXml,@FBaseObjectID,@FDevType,@FInheritPath,@FModifierId,getdate(),@FComputerInfo,@FSUPPLIERNAME,@FPASSWORD,@FSOURCEFORMID,@FTARGETFORMID,@FSTATUS,@FISDEFAULT,@FINVISIBLE, @FPACKAGEID)";

                // Parameter names match the placeholders above. FSubSysId, FModelTypeSubId and
                // FPASSWORD are always written as an empty string, 0 and DBNull respectively.
                List<SqlParam> cmdParams = new List<SqlParam>();
                cmdParams.Add(new SqlParam("@FId", KDDbType.AnsiString, fid));
                cmdParams.Add(new SqlParam("@FModelTypeID", KDDbType.Int64, deployInfo.ModelTypeId));
                cmdParams.Add(new SqlParam("@FSubSysId", KDDbType.AnsiString, ""));
                cmdParams.Add(new SqlParam("@FModelTypeSubId", KDDbType.Int64, 0));
                cmdParams.Add(new SqlParam("@FVersion", KDDbType.Int64, nextVersion));
                cmdParams.Add(new SqlParam("@FKernelXml", KDDbType.Xml, metaXml));
                cmdParams.Add(new SqlParam("@FBaseObjectID", KDDbType.AnsiString, deployInfo.BaseObjectId));
                cmdParams.Add(new SqlParam("@FDevType", KDDbType.Int64, (int)deployInfo.DevType));
                cmdParams.Add(new SqlParam("@FInheritPath", KDDbType.String, deployInfo.InheritPath));
                cmdParams.Add(new SqlParam("@FModifierId", KDDbType.Int64, ctx.UserId));
                // FComputerInfo joins the client IP address and computer name with a semicolon, in
                // the form "ip;name".
                cmdParams.Add(new SqlParam("@FComputerInfo", KDDbType.AnsiString, String.Format("{0};{1}", ctx.IpAddress, ctx.ComputerName)));
                // When no Isv is set, a single space is stored rather than null.
                cmdParams.Add(new SqlParam("@FSUPPLIERNAME", KDDbType.AnsiString, deployInfo.Isv == null ? " " : deployInfo.Isv.Name));
                cmdParams.Add(new SqlParam("@FPASSWORD", KDDbType.Binary, DBNull.Value));
                cmdParams.Add(new SqlParam("@FSOURCEFORMID", KDDbType.AnsiString, deployInfo.SourceFormId));
                cmdParams.Add(new SqlParam("@FTARGETFORMID", KDDbType.AnsiString, deployInfo.TargetFormId));
                cmdParams.Add(new SqlParam("@FSTATUS", KDDbType.String, deployInfo.Status));
                // Booleans are stored as "1" or "0" text; Load turns them back with
                // Convert.ToInt32 followed by Convert.ToBoolean.
                cmdParams.Add(new SqlParam("@FISDEFAULT", KDDbType.String, (deployInfo.IsDefault ? "1" : "0")));
                cmdParams.Add(new SqlParam("@FINVISIBLE", KDDbType.String, (deployInfo.Invisible ? "1" : "0")));
                cmdParams.Add(new SqlParam("@FPACKAGEID", KDDbType.AnsiString, deployInfo.PackageId));
                
                DBUtils.Execute(ctx, cmdSql, cmdParams);

                // Version propagation depends on DevType. Custom updates the base object and the
                // first non-extended object. Base and VerticalizeISV update this rule's own ID
                // with nextVersion. Any other DevType updates no form-type version.
                if (deployInfo.DevType == Enu_DevType.Custom)
                {
                    FormDBUtils.UpdateFormTypeVersion(new string[] { deployInfo.BaseObjectId }, ctx, deployInfo.ModelTypeId, "T_META_CONVERTRULE");
                    FormDBUtils.UpdateFormTypeVersion(deployInfo.FirstNonExtendObjectID, nextVersion, ctx, deployInfo.ModelTypeId, "T_META_CONVERTRULE");
                }
                if (deployInfo.DevType == Enu_DevType.Base || deployInfo.DevType == Enu_DevType.VerticalizeISV)
                {
                    FormDBUtils.UpdateFormTypeVersion(deployInfo.Id, nextVersion, ctx, deployInfo.ModelTypeId, "T_META_CONVERTRULE");
                }

                List<SqlObject> execParams = new List<SqlObject>();

                //然后保存多语言数据
                cmdSql = String.Format("INSERT INTO {0}(FID, FLocaleID, FName, FKernelXmlLang)", "T_META_CONVERTRULE_L") + " VALUES (@FId, @FLocaleID, @FName, @FKernelXmlLang)";

                // The locale row carries the 2052 name and an empty FKernelXmlLang, because the
                // 2052 XML already lives in the main table's FKernelXml.
                cmdParams = new List<SqlParam>();
                cmdParams.Add(new SqlParam("@FId", KDDbType.AnsiString, fid));
                cmdParams.Add(new SqlParam("@FLocaleID", KDDbType.Int32, 2052));
                cmdParams.Add(new SqlParam("@FName", KDDbType.String, deployInfo.Name[2052]));
                cmdParams.Add(new SqlParam("@FKernelXmlLang", KDDbType.Xml, ""));
                execParams.Add(new SqlObject(cmdSql, cmdParams));
                if (execParams.Count > 0)
                {
                    // The batch holds a single statement here: the 2052 name insert built above.
                    DBUtils.ExecuteBatch(ctx, execParams);
                }
                
                // Marks the scope for commit. Leaving the using block without reaching this line
                // undoes every statement above.
                trans.Complete();
            }
        }

        /// <summary>
        /// 规则元数据写日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="deployMetaInfo"></param>
        private static void WriteMetadataLog(Context ctx, AbstractDeployMetaInfo deployMetaInfo)
        {
            // Builds a log entry with MetadataType 5 and EditType "6". Its source XML is read from
            // T_META_OBJECTTYPE for the target form, and its per-locale source XML from
            // T_META_OBJECTTYPE_L for the rule ID. The version XML is the rule's locale-2052 XML.
            List<SqlObject> execParams = new List<SqlObject>();
            List<SqlParam> cmdParams = new List<SqlParam>();
            DeployConvertRuleMetaInfo deployInfo = deployMetaInfo as DeployConvertRuleMetaInfo;
            Dictionary<int, string> sourceLangXmls = new Dictionary<int, string>();
            Dictionary<int, string> versionLangXmls = new Dictionary<int, string>();
            string sourceXml = String.Empty;
            string versionXml = deployInfo.MetaXml[2052];

            //然后插入当前过渡的数据
            string cmdSql = String.Format("SELECT FKERNELXML FROM {0} WHERE FID=@FID", "T_META_OBJECTTYPE");
            cmdParams = new List<SqlParam>();
            cmdParams.Add(new SqlParam("@FID", KDDbType.AnsiString, deployInfo.TargetFormId));
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, cmdSql, cmdParams))
            {
                // Only the first row is used; when the query returns nothing, sourceXml stays an
                // empty string.
                if (dataReader.Read())
                {
                    sourceXml = Convert.ToString(dataReader[0]);
                }
                dataReader.Close();
            }
            // The locale IDs are joined into the SQL text as numbers, so a context using 2052 and
            // 1033 produces "FLOCALEID IN (2052,1033)".
            cmdSql = String.Format("SELECT FLOCALEID,FKERNELXMLLANG FROM {0} WHERE FID=@FID AND FLOCALEID IN ({1})",
                "T_META_OBJECTTYPE_L", String.Join(",", ctx.UseLanguageIds));
            cmdParams = new List<SqlParam>();
            cmdParams.Add(new SqlParam("@FID", KDDbType.AnsiString, deployInfo.Id));
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, cmdSql, cmdParams))
            {
                while (dataReader.Read())
                {
                    // Keys are locale IDs; if two rows share a locale, the later one overwrites
                    // the earlier.
                    sourceLangXmls[Convert.ToInt32(dataReader[0])] = Convert.ToString(dataReader[1]);
                }
                dataReader.Close();
            }
            foreach (var localId in ctx.UseLanguageIds)
            {
                if (CultureInfo.CurrentCulture.LCID != localId)
                {
                    CultureInfo newCl = new CultureInfo(localId);
                    CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = newCl;
                }
                versionLangXmls[localId] = deployInfo.MetaXml[2052];
            }


            MetadataLogParam logParam = new MetadataLogParam()
            {
                ObjectId = deployInfo.Id,
                MetadataType = 5,
                SourceXml = sourceXml,
                VersionXml = versionXml,
                FullVersionXml = String.Empty,
                SourceLangXmls = sourceLangXmls,
                VersionLangXmls = versionLangXmls,
                Remark = String.Empty,
                EditType = "6"
            };
            FormDBUtils.WriteMetadataLog(ctx, logParam);

        }

        /// <summary>
        /// 保存前校验
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="deployInfo">取得部署内容</param>
        private void CheckBeforeSave(Context ctx, DeployConvertRuleMetaInfo deployInfo)
        {
            // Both form IDs must be non-blank. Otherwise a KDBusinessException with a localized
            // message is thrown before any database work starts.
            if (string.IsNullOrWhiteSpace(deployInfo.SourceFormId) || string.IsNullOrWhiteSpace(deployInfo.TargetFormId))
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("源单和目标单都不能为空。", "002002030007942", SubSystemType.BOS));
            }
            string msg = string.Empty;
            
            //如果有错误信息，把这些信息都输出
            if (!string.IsNullOrWhiteSpace(msg))
            {
                throw new KDBusinessException("#####", msg);
            }
        }

        /// <summary>
        /// 加载转化规则元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        internal override AbstractDeployMetaInfo Load(Context ctx, string formId)
        {
            DeployConvertRuleMetaInfo deployMetaInfo = new DeployConvertRuleMetaInfo();

            // The columns selected mirror those Save writes to T_META_CONVERTRULE.
            string sql = String.Format(@"select FModelTypeID, FVersion, FKernelXml,FBaseObjectID,FDevType,FInheritPath,FSUPPLIERNAME,FSOURCEFORMID,
                FTARGETFORMID,FSTATUS,FISDEFAULT,FPACKAGEID,FINVISIBLE,FVERSION from {0} where FID = @FID ", "T_META_CONVERTRULE");

            SqlParam cmdParam = new SqlParam("@FID", KDDbType.AnsiString, formId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, cmdParam))
            {
                reader.Read();
                deployMetaInfo.Id = formId;
                // Each property is filled from the column Save wrote it to; the enum DevType is
                // restored from its stored integer.
                deployMetaInfo.ModelTypeId = Convert.ToInt32(reader["FModelTypeID"]);
                if (deployMetaInfo.MetaXml == null)
                {
                    deployMetaInfo.MetaXml = new Dictionary<int, string>();
                }
                // The main table's FKernelXml becomes the locale-2052 XML, the inverse of Save
                // writing MetaXml[2052] there.
                deployMetaInfo.MetaXml[2052] = Convert.ToString(reader["FKernelXml"]);
                deployMetaInfo.BaseObjectId = Convert.ToString(reader["FBaseObjectID"]);
                deployMetaInfo.DevType = (Enu_DevType)Convert.ToInt32(reader["FDevType"]);
                deployMetaInfo.InheritPath = Convert.ToString(reader["FInheritPath"]);
                deployMetaInfo.SourceFormId = Convert.ToString(reader["FSOURCEFORMID"]);
                deployMetaInfo.TargetFormId = Convert.ToString(reader["FTARGETFORMID"]);
                deployMetaInfo.Status = Convert.ToString(reader["FSTATUS"]);
                // Converts the "1"/"0" text written by Save: "1" becomes true and "0" becomes
                // false.
                deployMetaInfo.IsDefault = Convert.ToBoolean(Convert.ToInt32(reader["FISDEFAULT"]));
                deployMetaInfo.PackageId = Convert.ToString(reader["FPACKAGEID"]);
                // Version takes FVERSION's text, which Save parses with Convert.ToInt64. A load
                // followed by a save therefore keeps the stored version instead of taking fresh
                // ticks.
                deployMetaInfo.Version = Convert.ToString(reader["FVERSION"]);
                deployMetaInfo.Invisible = Convert.ToBoolean(Convert.ToInt32(reader["FINVISIBLE"]));
                if (deployMetaInfo.Name == null)
                {
                    deployMetaInfo.Name = new LocaleValue();
                }
            }

            //加载名称和语言
            if (!String.IsNullOrWhiteSpace(deployMetaInfo.Id))
            {
                // Each locale row supplies a name. Rows other than 2052 also supply XML from
                // FKernelXmlLang, since the 2052 XML comes from the main table and Save writes an
                // empty FKernelXmlLang for it.
                sql = String.Format(@"select FLocaleID, FName, FKernelXmlLang from {0} where FID = @FID", "T_META_CONVERTRULE_L");
                cmdParam = new SqlParam("@FID", KDDbType.AnsiString, formId);
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, cmdParam))
                {
                    while (reader.Read())
                    {
                        int localeId = Convert.ToInt32(reader["FLocaleID"]);
                        deployMetaInfo.Name[localeId] = Convert.ToString(reader["FName"]);
                        if (localeId != 2052)
                        {
                            deployMetaInfo.MetaXml[localeId] = Convert.ToString(reader["FKernelXmlLang"]);

                        }
                    }
                }

            }

            return deployMetaInfo;
        }


        #endregion
    }
}
