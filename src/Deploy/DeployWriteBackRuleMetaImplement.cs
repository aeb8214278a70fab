/*
 * Persists and reads back a write-back rule's deployment metadata across three tables: the main
 * rule row, one localized row per language, and a customization row holding the forbid status.
 * Save validates the source and target forms first. Inside one transaction it then replaces the
 * main row and the context's language rows, updates form type versions according to the
 * development type, and adds the customization row only when none exists. Load reverses this: it
 * fills a DeployWriteBackRuleMetaInfo from the joined main and customization rows, then from every
 * language row stored for the id.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Deploy;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Deploy
{
    /// <summary>
    /// Deploy implementation for write-back rules; both overrides work on
    /// DeployWriteBackRuleMetaInfo, so callers must hand Save that type.
    /// </summary>
    class DeployWriteBackRuleMetaImplement : DeployMetaImplement
    {
        /// <summary>
        /// Replaces the stored rule with the contents of deployMetaInfo. Inside the transaction the
        /// steps run in this order: delete old rows, insert the main row, update versions, insert
        /// language rows, clear user form parameters, copy the layout, then ensure the
        /// customization row.
        /// </summary>
        internal override void Save(Context ctx, AbstractDeployMetaInfo deployMetaInfo)
        {
            // A meta info of another type throws InvalidCastException here, before anything is
            // written.
            var deployInfo = (DeployWriteBackRuleMetaInfo)deployMetaInfo;
            this.CheckBeforeSave(ctx, deployInfo);
            // The XML under locale key 2052 fills the main row's FKernelXml and is also copied
            // into FKernelXmlLang of every language row inserted below.
            var formXML = deployInfo.MetaXml[2052];
            // Defaults to the current time in ticks. A non-blank Version string must parse as
            // Int64, so "637000000000000000" becomes that long value, while a non-numeric string
            // makes Convert.ToInt64 throw.
            var version = DateTime.Now.Ticks;
            if (!string.IsNullOrWhiteSpace(deployMetaInfo.Version))
            {
                version = Convert.ToInt64(deployMetaInfo.Version);
                Logger.Info("Build", "Get WB version" + deployMetaInfo.Version);
            }
            else
            {
                Logger.Info("Build", "Get No WB version" + deployMetaInfo.Version);
            }
            var formId = deployMetaInfo.Id;
            using (var transaction = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var formIDPara = new SqlParam("@FID", KDDbType.String, formId);
                // result is the number of main rows deleted: 1 when one earlier row with this FID
                // existed, 0 on a first deploy. It later decides whether the layout is copied.
                var result = DBUtils.Execute(ctx, string.Format("DELETE FROM {0} WHERE FID = @FID", "T_BF_WRITEBACKRULE"), formIDPara);
                // Only rows for the context's languages are deleted, matching the languages
                // re-inserted below, and rows for other locales stay. With UseLanguageIds {1, 2}
                // the clause becomes FLOCALEID IN (1,2), because the ids are joined into the text
                // rather than passed as parameters.
                var sql = string.Format("DELETE FROM {0} WHERE FID = @FID AND FLOCALEID IN ({1})", "T_BF_WRITEBACKRULE_L", string.Join(",", ctx.UseLanguageIds));
                DBUtils.Execute(ctx, sql, formIDPara);
                // The modify date comes from the database's getdate(), while FVersion takes the
                // version computed above.
                sql = string.Format(@"INSERT INTO {0} (FId, FModelTypeID, FSubSysId, FModelTypeSubId, FVersion, FKernelXml,FBaseObjectID,FDevType,FInheritPath,FModifierId,FModifyDate,FComputerInfo,FSUPPLIERNAME,FPASSWORD,FSOURCEFORMID,FTARGETFORMID,FAUTOFITFREEFLOW,FAUTOFITALLFLOWS,FPACKAGEID) 
                            VALUES (@FId, @FModelTypeID, @FSubSysId, @FModelTypeSubId, @FVersion, @FKernelXml,@FBaseObjectID,@FDevType,@FInheritPath,@FModifierId,getdate(),@FComputerInfo,@FSUPPLIERNAME,@FPASSWORD,@FSOURCEFORMID,@FTARGETFORMID,@FAUTOFITFREEFLOW,@FAUTOFITALLFLOWS, @FPACKAGEID)", "T_BF_WRITEBACKRULE");
                var paramList = new List<SqlParam>();
                paramList.Add(new SqlParam("@FId", KDDbType.AnsiString, formId));
                paramList.Add(new SqlParam("@FModelTypeID", KDDbType.Int64, deployMetaInfo.ModelTypeId));
                paramList.Add(new SqlParam("@FSubSysId", KDDbType.AnsiString, string.Empty));
                paramList.Add(new SqlParam("@FModelTypeSubId", KDDbType.Int64, 0));
                paramList.Add(new SqlParam("@FVersion", KDDbType.Int64, version));
                paramList.Add(new SqlParam("@FKernelXml", KDDbType.Xml, formXML));
                paramList.Add(new SqlParam("@FBaseObjectID", KDDbType.AnsiString, deployMetaInfo.BaseObjectId));
                paramList.Add(new SqlParam("@FDevType", KDDbType.Int64, (int)deployMetaInfo.DevType));
                paramList.Add(new SqlParam("@FInheritPath", KDDbType.String, deployMetaInfo.InheritPath));
                paramList.Add(new SqlParam("@FModifierId", KDDbType.Int64, ctx.UserId));
                paramList.Add(new SqlParam("@FComputerInfo", KDDbType.AnsiString, string.Format("{0};{1}", ctx.IpAddress, ctx.ComputerName)));
                paramList.Add(new SqlParam("@FSUPPLIERNAME", KDDbType.AnsiString, deployMetaInfo.Isv.Name));
                paramList.Add(new SqlParam("@FPASSWORD", KDDbType.Binary, DBNull.Value));
                paramList.Add(new SqlParam("@FSOURCEFORMID", KDDbType.AnsiString, deployInfo.SourceFormId));
                paramList.Add(new SqlParam("@FTARGETFORMID", KDDbType.AnsiString, deployInfo.TargetFormId));
                // Flags are stored as the strings "1" and "0". Load reads them back through
                // Convert.ToInt32 and then Convert.ToBoolean, so true round-trips as "1".
                paramList.Add(new SqlParam("@FAUTOFITFREEFLOW", KDDbType.String, deployInfo.AutoFitFreeFlow ? "1" : "0"));
                paramList.Add(new SqlParam("@FAUTOFITALLFLOWS", KDDbType.String, deployInfo.AutoFitAllFlows ? "1" : "0"));
                paramList.Add(new SqlParam("@FPACKAGEID", KDDbType.AnsiString, deployMetaInfo.PackageId));

                DBUtils.Execute(ctx, sql, paramList);
                // Integrate rules update the version rows of the base object and of
                // FirstNonExtendObjectID; Form and User rules update only their own Id. Other
                // development types touch no version.
                if (deployMetaInfo.DevType == Enu_DevType.Integrate)
                {
                    FormDBUtils.UpdateFormTypeVersion(new string[] { deployMetaInfo.BaseObjectId }, ctx, deployMetaInfo.ModelTypeId, "T_BF_WRITEBACKRULE");
                    FormDBUtils.UpdateFormTypeVersion(deployMetaInfo.FirstNonExtendObjectID, version, ctx, deployMetaInfo.ModelTypeId, "T_BF_WRITEBACKRULE");
                }
                // 只支持更新自己的表单
                if (deployMetaInfo.DevType == Enu_DevType.Form || deployMetaInfo.DevType == Enu_DevType.User)
                {
                    FormDBUtils.UpdateFormTypeVersion(deployMetaInfo.Id, version, ctx, deployMetaInfo.ModelTypeId, "T_BF_WRITEBACKRULE");
                }
                //更新多语言字段
                var paraList = new List<SqlObject>();
                // Builds one insert per context language, each taking that locale's Name and
                // Description, and sends them together as one batch.
                foreach (var langId in ctx.UseLanguageIds)
                {
                    sql = string.Format(@"INSERT INTO {0}(FID, FLocaleID, FName, FDESCRIPTION, FKernelXmlLang)", "T_BF_WRITEBACKRULE_L") +
                    @" VALUES (@FId, @FLocaleID, @FName, @FDESCRIPTION, @FKernelXmlLang)";
                    paramList = new List<SqlParam>();
                    paramList.Add(new SqlParam("@FId", KDDbType.AnsiString, formId));
                    paramList.Add(new SqlParam("@FLocaleID", KDDbType.Int32, langId));
                    paramList.Add(new SqlParam("@FName", KDDbType.String, deployMetaInfo.Name[langId]));
                    paramList.Add(new SqlParam("@FDESCRIPTION", KDDbType.String, deployInfo.Description[langId]));
                    paramList.Add(new SqlParam("@FKernelXmlLang", KDDbType.Xml, formXML));
                    paraList.Add(new SqlObject(sql, paramList));
                }
                // Skips the batch call when UseLanguageIds is empty.
                if (paraList.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, paraList);
                }

                // 清除用户界面参数
                ClearUserFormParameter(ctx, deployInfo.DevType, deployInfo.FirstNonExtendObjectID, formId);

                // 初始化表单布局
                if (result == 1 && deployMetaInfo.DevType == Enu_DevType.Integrate)
                {
                    // Copies the base object's layout onto this rule only when an earlier main row
                    // was deleted above (result 1) and the rule is Integrate; a first deploy
                    // (result 0) skips it.
                    CopyLayout(ctx, deployInfo.BaseObjectId, deployInfo.Id, deployInfo.Isv.Name, null);
                }

                // ExecuteScalar falls back to its default 0 when no customization row exists, so
                // checkResult is 1 or 0. An existing row is left untouched, which keeps a
                // previously stored forbid status across redeploys.
                var checkCustSQL = string.Format("select 1 FROM {0} WHERE FID = @FID", "T_BF_WRITEBACKRULECUST");
                var checkResult = DBUtils.ExecuteScalar<Int32>(ctx, checkCustSQL, 0, new SqlParam("@FID", KDDbType.String, deployInfo.Id));
                if (checkResult == 0)
                {
                    sql = string.Format(@"INSERT INTO {0} (FID, FEntryId, FForbidStatus) VALUES (@FID, @FEntryId, @FForbidStatus)", "T_BF_WRITEBACKRULECUST");
                    paramList = new List<SqlParam>();
                    paramList.Add(new SqlParam("@FID", KDDbType.AnsiString, deployInfo.Id));
                    paramList.Add(new SqlParam("@FEntryId", KDDbType.AnsiString, deployInfo.Id));
                    paramList.Add(new SqlParam("@FForbidStatus", KDDbType.String, deployInfo.ForbidStatus));
                    DBUtils.Execute(ctx, sql, paramList);
                }

                // Committing only here means the deletes above do not take effect unless every
                // later step finished without throwing.
                transaction.Complete();
            }
        }

        /// <summary>
        /// Throws KDBusinessException when either the source or the target form id is null, empty
        /// or whitespace. It runs before the transaction opens, so nothing is deleted on that
        /// failure.
        /// </summary>
        private void CheckBeforeSave(Context ctx, DeployWriteBackRuleMetaInfo deployInfo)
        {

            if (string.IsNullOrWhiteSpace(deployInfo.SourceFormId) || string.IsNullOrWhiteSpace(deployInfo.TargetFormId))
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("源单和目标单都不能为空。", "002002030007942", Resource.SubSystemType.BASE));
            }
            string errMsg = string.Empty;
            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                throw new KDBusinessException("#####", errMsg);
            }
        }

        /// <summary>
        /// Rebuilds the deploy info for formId. Because of the inner join, a rule is found only if
        /// it also has a customization row and its FSysStatus is '0'.
        /// </summary>
        internal override AbstractDeployMetaInfo Load(Context ctx, string formId)
        {

            var deployInfo = new DeployWriteBackRuleMetaInfo();
            var sql = string.Format(@"select FModelTypeID, FVersion, FKernelXml,FBaseObjectID,FDevType,FInheritPath,FSUPPLIERNAME,FSOURCEFORMID,
                FTARGETFORMID,FAUTOFITFREEFLOW,FAUTOFITALLFLOWS,FPACKAGEID,FSysStatus,FForbidStatus from {0} a inner join {1} b on a.FID = b.FID 
                where a.FID = @FID and a.FSysStatus = '0'", "T_BF_WRITEBACKRULE", "T_BF_WRITEBACKRULECUST");
            var param = new SqlParam("@FID", KDDbType.AnsiString, formId);
            using (var reader = DBUtils.ExecuteReader(ctx, sql, param))
            {
                reader.Read();
                deployInfo.Id = formId;
                deployInfo.ModelTypeId = Convert.ToInt32(reader["FModelTypeID"]);
                if (deployInfo.MetaXml == null)
                {
                    deployInfo.MetaXml = new Dictionary<int, string>();
                }
                // The main row supplies the kernel XML for locale key 2052; the other locales are
                // filled from the language table below.
                deployInfo.MetaXml[2052] = Convert.ToString(reader["FKernelXml"]);
                deployInfo.BaseObjectId = Convert.ToString(reader["FBaseObjectID"]);
                deployInfo.DevType = (Enu_DevType)Convert.ToInt32(reader["FDevType"]);
                deployInfo.InheritPath = Convert.ToString(reader["FInheritPath"]);
                deployInfo.SourceFormId = Convert.ToString(reader["FSOURCEFORMID"]);
                deployInfo.TargetFormId = Convert.ToString(reader["FTARGETFORMID"]);
                deployInfo.AutoFitFreeFlow = Convert.ToBoolean(Convert.ToInt32(reader["FAUTOFITFREEFLOW"]));
                deployInfo.AutoFitAllFlows = Convert.ToBoolean(Convert.ToInt32(reader["FAUTOFITALLFLOWS"]));
                deployInfo.PackageId = Convert.ToString(reader["FPACKAGEID"]);
                // Name and Description are created here if absent, because the language loop
                // assigns into them by locale id.
                if (deployInfo.Name == null)
                {
                    deployInfo.Name = new LocaleValue();
                }
                if (deployInfo.Description == null)
                {
                    deployInfo.Description = new LocaleValue();
                }
            }

            // 加载业务对象的多语言
            if (!string.IsNullOrWhiteSpace(deployInfo.Id))
            {
                sql = string.Format("select FLocaleID, FName, FDESCRIPTION, FKernelXmlLang from {0} where FID = @FID", "T_BF_WRITEBACKRULE_L");
                param = new SqlParam("@FID", KDDbType.AnsiString, formId);
                using (var reader = DBUtils.ExecuteReader(ctx, sql, param))
                {
                    // Each row writes its locale's name and description; if a locale id appeared
                    // twice, the last row read would win.
                    while (reader.Read())
                    {
                        var localeId = Convert.ToInt32(reader["FLocaleID"]);
                        deployInfo.Name[localeId] = Convert.ToString(reader["FName"]);
                        deployInfo.Description[localeId] = Convert.ToString(reader["FDESCRIPTION"]);
                        // Locale 2052 keeps the XML read from the main row, so that locale's
                        // FKernelXmlLang copy is not used.
                        if (localeId != 2052)
                        {
                            deployInfo.MetaXml[localeId] = Convert.ToString(reader["FKernelXmlLang"]);
                        }
                    }
                }
            }
            return deployInfo;
        }
    }
}
