/*
 * Stores and loads write-back rule metadata across three tables: the main rule table, its
 * per-language description table and a customer settings table. After a save, it updates the
 * rule's form ids and flow flags, rewrites the descriptions for each language in use, and makes
 * sure a customer settings row exists. After a read, it fills in descriptions, forbid status and
 * network control type from those tables, copies the name onto the rule and reads its system
 * status.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 回写规则动态表单元数据服务类
    /// </summary>
    public class WriteBackRuleMetaDataServicePlugIn : Kingdee.BOS.Core.Metadata.ServicePlugIn.AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// 回写规则动态表单元数据服务类
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="domainModel">领域模型</param>
        public WriteBackRuleMetaDataServicePlugIn(Context ctx, Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel domainModel) : base(ctx, domainModel) { }

        /// <summary>
        /// 构造序列化器
        /// </summary>
        /// <returns></returns>
        public override DcxmlBinder CreateDcxmlBinder()
        {
            // Serialization of this metadata goes through a WriteBackRuleDcxmlBinder.
            return new WriteBackRuleDcxmlBinder();
        }

        /// <summary>
        /// 获取扩展属性读写的数据表名
        /// </summary>
        public override void OnGetTableName(GetTableNameArgs e)
        {
            // Extended properties are read from and written to the main rule table, and localized
            // text goes to the _L table.
            e.TableName = "T_BF_WRITEBACKRULE";
            e.LangTableName = "T_BF_WRITEBACKRULE_L";
        }
        /// <summary>
        /// 元数据保存触发
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            WriteBackRuleMetadata metadata = Metadata as WriteBackRuleMetadata;
            // This only updates an existing row keyed by FID, so nothing is inserted here if that
            // row is missing; the two boolean flags are stored as the strings "1" and "0".
            string FBACKRULE_SAVE_SQL = "UPDATE T_BF_WRITEBACKRULE SET FSOURCEFORMID = @FSOURCEFORMID, FTARGETFORMID = @FTARGETFORMID"
                    + ", FAUTOFITFREEFLOW = @FAUTOFITFREEFLOW, FAUTOFITALLFLOWS = @FAUTOFITALLFLOWS"
                    + " WHERE FID = @FID";

            List<SqlParam> sqlParams1 = new List<SqlParam>();

            sqlParams1.Add(new SqlParam("@FSOURCEFORMID", KDDbType.AnsiString, metadata.SourceFormId));
            sqlParams1.Add(new SqlParam("@FTARGETFORMID", KDDbType.AnsiString, metadata.TargetFormId));
            sqlParams1.Add(new SqlParam("@FAUTOFITFREEFLOW", KDDbType.String, metadata.AutoFitFreeFlow ? "1" : "0"));
            sqlParams1.Add(new SqlParam("@FAUTOFITALLFLOWS", KDDbType.String, metadata.AutoFitAllFlows ? "1" : "0"));
            sqlParams1.Add(new SqlParam("@FID", KDDbType.AnsiString, metadata.Id)); // 最后一个参数应为KEY值

            DBUtils.Execute(Context, FBACKRULE_SAVE_SQL, sqlParams1);

            //保存多语言属性
            SaveLangDescription(metadata);

            // The customer settings row is created only when none exists for this FID, so later
            // saves leave the stored forbid status as it is.
            var sql = string.Format("select count(1) from {0} where FID = @FID", "T_BF_WRITEBACKRULECUST");
            int result = DBUtils.ExecuteScalar<int>(this.Context, sql, default(int), new SqlParam("@FID", KDDbType.AnsiString, metadata.Id));

            if (result == 0)
            {
                InsertCustSetting(metadata);
            }
        }

        /// <summary>
        /// 保存多语言
        /// </summary>
        /// <param name="metadata"></param>
        private void SaveLangDescription(WriteBackRuleMetadata metadata)
        {
            List<SqlObject> sqlList = new List<SqlObject>();

            //保存副表中的数据
            string sql = "UPDATE T_BF_WRITEBACKRULE_L"
                    + " SET FDESCRIPTION = @FDESCRIPTION"
                    + " WHERE FID = @FID AND FLOCALEID = @FLOCALEID";

            // One UPDATE is queued per language in Context.UseLanguageIds, each writing that
            // locale's description; a locale with no existing _L row for this FID gets no row,
            // because UPDATE does not insert.
            foreach (int localeId in Context.UseLanguageIds)
            {
                List<SqlParam> paramList = new List<SqlParam>();

                paramList.Add(new SqlParam("@FDESCRIPTION", KDDbType.String, metadata.Description[localeId]));
                paramList.Add(new SqlParam("@FID", KDDbType.AnsiString, metadata.Id));
                paramList.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
                sqlList.Add(new SqlObject(sql, paramList));
            }

            // When no languages are in use the list stays empty and the batch call is skipped.
            if (!ListUtils.IsEmpty(sqlList))
            {
                DBUtils.ExecuteBatch(Context, sqlList);
            }
        }

        /// <summary>
        /// 元数据完成加载后触发
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            WriteBackRuleMetadata metadata = Metadata as WriteBackRuleMetadata;
            //加载多语言属性
            LoadLangDescription(metadata);
            LoadCustSetting(metadata);

            metadata.Rule.Name = metadata.Name;

            string sql = "SELECT FSysStatus FROM T_BF_WRITEBACKRULE WHERE FID = @FID";
            // When no main-table row matches, the "0" passed as the default value becomes the
            // system status.
            string scalar = DBUtils.ExecuteScalar<string>(Context, sql, "0", new SqlParam("@FID", KDDbType.String, metadata.Id));

            metadata.Rule.SysStatus = scalar;
        }

        //加载多语言
        private void LoadLangDescription(WriteBackRuleMetadata metadata)
        {
            string sql = "SELECT FDESCRIPTION,FLOCALEID FROM T_BF_WRITEBACKRULE_L WHERE FID = @FID";
            SqlParam parm = new SqlParam("@FID", DbType.AnsiString, metadata.Id);

            using (IDataReader reader = DBUtils.ExecuteReader(Context, sql, parm))
            {
                while (reader.Read())
                {
                    int localeId = Convert.ToInt32(reader["FLOCALEID"]);
                    // The LocaleValue is created only once a language row is read; with no rows,
                    // Description keeps whatever value it already had.
                    if (metadata.Description == null)
                        metadata.Description =
                            new LocaleValue();
                    // Null, empty and blank descriptions are all stored as an empty string.
                    metadata.Description[localeId] = ObjectUtils.IsNullOrEmptyOrWhiteSpace(reader["FDESCRIPTION"]) ? "" : (string)reader["FDESCRIPTION"];
                }
            }
        }

        //加载客户配置
        private void LoadCustSetting(WriteBackRuleMetadata metadata)
        {
            string sql = "SELECT FForbidStatus,FWBNetWorkCtrlType"
                    + " FROM T_BF_WRITEBACKRULECUST"
                    + " WHERE FID = @FID";

            DynamicObjectCollection result = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, new SqlParam("@FID", DbType.AnsiString, metadata.Id));

            // With no customer row, forbid status defaults to "A" and a row is inserted, so
            // reading such a rule also writes to the database.
            if (result == null || result.Count == 0)
            {
                metadata.ForbidStatus = "A";
                metadata.Rule.ForbidStatus = metadata.ForbidStatus;
                InsertCustSetting(metadata);
            }
            else
            {
                // If several rows share the FID, each one overwrites the previous values and the
                // last row read wins.
                foreach (var record in result)
                {
                    metadata.ForbidStatus = Convert.ToString(record["FForbidStatus"]);
                    metadata.Rule.ForbidStatus = metadata.ForbidStatus;
                    // The network control type changes only when the column holds non-blank text;
                    // that text is converted to int and cast to WBNetWorkCtrlType, and otherwise
                    // the rule keeps its current value.
                    if (record["FWBNetWorkCtrlType"] != null && !string.IsNullOrWhiteSpace(record["FWBNetWorkCtrlType"].ToString()))
                    {
                        var ctrltype = (WBNetWorkCtrlType)Convert.ToInt32(record["FWBNetWorkCtrlType"]);
                        metadata.Rule.WBNetWorkCtrlType = ctrltype;
                    }
                }
            }
            // A row with a blank FForbidStatus is also treated as "A", but unlike the no-row case,
            // nothing is written back.
            if (string.IsNullOrWhiteSpace(metadata.ForbidStatus))
            {
                metadata.ForbidStatus = "A";
                metadata.Rule.ForbidStatus = metadata.ForbidStatus;
            }
        }

        private void InsertCustSetting(WriteBackRuleMetadata metadata)
        {
            // FEntryId gets the same value as FID, and the forbid status is whatever the metadata
            // holds at the time of the call.
            string sql = string.Format("INSERT INTO {0} (FID, FEntryId, FForbidStatus) VALUES (@FID, @FEntryId, @FForbidStatus)", "T_BF_WRITEBACKRULECUST");
            List<SqlParam> sqlParams1 = new List<SqlParam>();
            sqlParams1.Add(new SqlParam("@FID", DbType.AnsiString, metadata.Id));
            sqlParams1.Add(new SqlParam("@FEntryId", DbType.AnsiString, metadata.Id));
            sqlParams1.Add(new SqlParam("@FForbidStatus", DbType.String, metadata.ForbidStatus));

            DBUtils.Execute(Context, sql, sqlParams1);


        }
    }
}
