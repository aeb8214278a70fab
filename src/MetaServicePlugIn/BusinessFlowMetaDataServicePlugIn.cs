/*
 * Connects business flow metadata to storage in four parts: the binder learns the
 * BusinessFlowMetadata type, and the main and language tables are named. After a save, the extra
 * columns and the per-language descriptions are written with direct SQL, and after a load they are
 * read back the same way. BeforeSave switches the binder into database-save mode, and AfterSave
 * switches it back once its updates are done, so the two calls bracket each save. AfterSave and
 * AfterRead both treat Metadata as BusinessFlowMetadata and key every statement on its Id.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using System.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 业务流程的元数据解析插件
    /// </summary>
    public class BusinessFlowMetaDataServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// 业务流程的Binder对象
        /// </summary>
        private BusinessFlowDcxmlBinder _binder = new BusinessFlowDcxmlBinder();

        /// <summary>
        /// 业务流程构造函数，注意这里会把元数据模型DomainModel带进来
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="domainModel"></param>
        public BusinessFlowMetaDataServicePlugIn(Kingdee.BOS.Context ctx, DomainModel domainModel) : base(ctx, domainModel) { }

        /// <summary>
        /// 注入一个BinderDcxml对象
        /// </summary>
        /// <returns></returns>
        public override DcxmlBinder CreateDcxmlBinder()
        {
            // Registers the entity type under the name BusinessFlowMetadata so the binder can map
            // that element.
            _binder.AddDataEntityType("BusinessFlowMetadata", OrmUtils.GetDataEntityType(typeof(BusinessFlowMetadata)));
            return _binder;
        }

        /// <summary>
        /// 指定主表名和翻译表名
        /// </summary>
        /// <param name="e"></param>
        public override void OnGetTableName(GetTableNameArgs e)
        {
            // T_BF_PROCDEF holds the flow row and T_BF_PROCDEF_L its per-locale rows; the SQL
            // below uses these same tables.
            e.TableName = "T_BF_PROCDEF";
            e.LangTableName = "T_BF_PROCDEF_L";
        }

        /// <summary>
        /// 保存到数据库前调用，设置保存模式为正式模式
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void BeforeSave(BeforeSaveMetadataArgs eventArgs)
        {
            // Stays true until AfterSave resets it at its end.
            _binder.IsSaveToDatabase = true;
        }

        /// <summary>
        /// 保存后调用，用Ado.Net的方式保存主表及多语言信息
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            var metadata = Metadata as BusinessFlowMetadata;

            //主表
            const string initSql = @"UPDATE T_BF_PROCDEF SET FNUMBER = @FNUMBER, FOBJECTTYPEID = @FOBJECTTYPEID, FDESIGNERXML = @FDESIGNERXML,  FENABLESTATUS = @FENABLESTATUS, FSTATUS = @FSTATUS WHERE FID = @FID";

            // These columns are written by UPDATE, so the row with this FID must already exist; an
            // UPDATE that matches no row changes nothing.
            var listParam = new List<SqlParam>
            {
                new SqlParam("@FNUMBER", DbType.AnsiString, metadata.Number),
                new SqlParam("@FOBJECTTYPEID", DbType.AnsiString, metadata.ObjectTypeId),
                new SqlParam("@FDESIGNERXML", DbType.Xml, metadata.DesignerXml),
                new SqlParam("@FENABLESTATUS", DbType.AnsiString, metadata.EnableStatus),
                new SqlParam("@FSTATUS", DbType.AnsiString, metadata.Status),
                new SqlParam("@FID", DbType.AnsiString, metadata.Id)
            };

            // Main columns are written before the descriptions, and the binder flag is reset only
            // after both.
            DBUtils.Execute(Context, initSql, listParam);

            //更新多语言
            SaveLangDescription(metadata);

            //保存操作结束后“复原”为正常模式。
            _binder.IsSaveToDatabase = false;
        }

        /// <summary>
        /// 指定批量更新多语言
        /// </summary>
        /// <param name="metadata"></param>
        private void SaveLangDescription(BusinessFlowMetadata metadata)
        {
            //每个语言需要进行update到数据库
            var listSql = new List<SqlObject>();
            var sql =
            @"UPDATE T_BF_PROCDEF_L SET FDESCRIPTION = @FDESCRIPTION WHERE FID = @FID AND FLOCALEID = @FLOCALEID";

            // One UPDATE per language in use by the context; for example, two languages give two
            // statements in one batch.
            foreach (int i in Context.UseLanguageIds)
            {
                var listParams = new List<SqlParam>();
                var description = "";
                // With no Description the empty string is written; otherwise the value comes from
                // TryGetValue for that locale.
                if (metadata.Description != null)
                {
                    metadata.Description.TryGetValue(i, out description);
                }

                listParams.Add(new SqlParam("@FDESCRIPTION", DbType.String, description));
                listParams.Add(new SqlParam("@FID", DbType.AnsiString, metadata.Id));
                listParams.Add(new SqlParam("@FLOCALEID", DbType.Int32, i));
                listSql.Add(new SqlObject(sql, listParams));
            }
            // Skips the database call when the context lists no languages.
            if (!ListUtils.IsEmpty(listSql))
            {
                DBUtils.ExecuteBatch(Context, listSql);
            }
        }
        /// <summary>
        /// 从数据库加载
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            var metadata = Metadata as BusinessFlowMetadata;

            string initSql = @"SELECT FNUMBER,FOBJECTTYPEID,FDESIGNERXML,FENABLESTATUS,FSTATUS  FROM T_BF_PROCDEF WHERE FID = @FID";

            var para = new SqlParam("@FID", DbType.AnsiString, metadata.Id);
            var dataSet = DBUtils.ExecuteDynamicObject(Context, initSql, null, null, CommandType.Text, para);

            // Only the first returned row is read, since FID identifies one flow.
            metadata.Number = (string) dataSet[0]["FNUMBER"];
            metadata.ObjectTypeId = (string) dataSet[0]["FOBJECTTYPEID"];
            metadata.DesignerXml = (string) dataSet[0]["FDESIGNERXML"];
            // Status columns are converted to int to match the types held on the metadata.
            metadata.EnableStatus = Convert.ToInt32(dataSet[0]["FENABLESTATUS"]);
            metadata.Status = Convert.ToInt32(dataSet[0]["FSTATUS"]);

            // Descriptions are loaded after the main columns, from the language table.
            LoadLangDescription(metadata);
        }

        /// <summary>
        /// 指定批量读取多语言信息
        /// </summary>
        /// <param name="metadata"></param>
        private void LoadLangDescription(BusinessFlowMetadata metadata)
        {
            var sql = @"SELECT FDESCRIPTION,FLOCALEID FROM T_BF_PROCDEF_L WHERE FID = @FID";

            var para = new SqlParam("@FID", DbType.AnsiString, metadata.Id);
            var dataSet = DBUtils.ExecuteDynamicObject(Context, sql, null, null, CommandType.Text, para);
            // Description is created on the first row only, so it stays null when no language rows
            // exist; for a repeated locale id, the last row read wins.
            foreach (DynamicObject o in dataSet)
            {
                if (metadata.Description == null)
                {
                    metadata.Description = new LocaleValue();
                }

                var localeId = Convert.ToInt32(o["FLOCALEID"]);
                // Each row sets the description for its own locale id.
                metadata.Description[localeId] = (string)o["FDESCRIPTION"];
            }
        }
    }
}
