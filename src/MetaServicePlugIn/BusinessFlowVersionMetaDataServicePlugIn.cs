/*
 * Maps business flow version metadata onto the T_BF_DEFVERSION tables and keeps related tables in
 * step when a version is saved or read. BeforeSave sets the shared binder's IsSaveToDatabase flag,
 * and AfterSave clears it again at its end. AfterSave decides which version of the parent process
 * definition is the default and writes this version's columns. It then marks the parent
 * T_BF_PROCDEF row, rebuilds the node lookup rows and updates the per-language descriptions.
 * AfterRead fills the same properties back from the row and the language table, and the resource
 * methods move the description in and out under one resource key.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System.Linq;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public class BusinessFlowVersionMetaDataServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// Shared by CreateDcxmlBinder, BeforeSave and AfterSave, so the IsSaveToDatabase flag set
        /// before saving is seen by the serializer that uses this same binder instance.
        /// </summary>
        private BusinessFlowDcxmlBinder _binder = new BusinessFlowDcxmlBinder();

        public BusinessFlowVersionMetaDataServicePlugIn(Context ctx, DomainModel domainModel)
            : base(ctx, domainModel)
        {
        }

        public override DcxmlBinder CreateDcxmlBinder()
        {
            // Registers the "BusinessFlowVersionMetadata" name against its ORM type so serialized
            // XML with that name binds to BusinessFlowVersionMetadata.
            _binder.AddDataEntityType("BusinessFlowVersionMetadata", OrmUtils.GetDataEntityType(typeof(BusinessFlowVersionMetadata)));
            return _binder;
        }

        /// <summary>
        /// 获取表名
        /// </summary>
        /// <param name="e"></param>
        public override void OnGetTableName(GetTableNameArgs e)
        {
            e.TableName = "T_BF_DEFVERSION";
            //基类中实现了多语表的描述信息的读取
            e.LangTableName = "T_BF_DEFVERSION_L";
        }


        /// <summary>
        /// 保存前
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void BeforeSave(BeforeSaveMetadataArgs eventArgs)
        {
            // Turned back off at the end of AfterSave, so the flag stays on only for the duration
            // of one save.
            _binder.IsSaveToDatabase = true;
        }

        /// <summary>
        /// 保存后
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            BusinessFlowVersionMetadata metaData = this.Metadata as BusinessFlowVersionMetadata;

            // Counts the rows already flagged default for the same process definition, so a
            // process definition is never left without a default version after a save.
            string sql = "SELECT COUNT(1) FROM T_BF_DEFVERSION WHERE FISDEFAULT = '1' AND FPROCDEFID = @FPROCDEFID";
            int count = DBUtils.ExecuteScalar<int>(this.Context, sql, 0, new SqlParam("@FPROCDEFID", DbType.AnsiString, metaData.ProcDefId));
            if (count == 0)
            {
                // Example: the first version saved for a process definition finds count 0 and
                // becomes the default even if it was not marked as one.
                metaData.IsDefault = true;
            }

            if (metaData.IsDefault)
            {
                // Clears the flag on every version of the process definition, including this one;
                // the full update below then writes '1' back for this row only, leaving exactly
                // one default. Example: A is default and B is saved with IsDefault true, so both
                // become '0' and then B becomes '1'.
                sql = "UPDATE T_BF_DEFVERSION SET FISDEFAULT = '0' WHERE FPROCDEFID = @FPROCDEFID ";
                DBUtils.Execute(this.Context, sql, new SqlParam("@FPROCDEFID", DbType.AnsiString, metaData.ProcDefId));
            }

            sql = "UPDATE T_BF_DEFVERSION SET FNVERSION = @FNVERSION, FISDEFAULT = @FISDEFAULT, FOBJECTTYPEID = @FOBJECTTYPEID, FDESIGNERXML = @FDESIGNERXML, FSTATUS = @FSTATUS, FPROCDEFID = @FPROCDEFID WHERE FID = @FID";
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FNVERSION", DbType.AnsiString, metaData.NVersion));
            // Booleans are stored as the strings "1" and "0"; AfterRead treats only "1" as true.
            pars.Add(new SqlParam("@FISDEFAULT", DbType.AnsiString, metaData.IsDefault ? "1" : "0"));
            pars.Add(new SqlParam("@FOBJECTTYPEID", DbType.AnsiString, metaData.ObjectTypeId));
            pars.Add(new SqlParam("@FDESIGNERXML", DbType.Xml, metaData.DesignerXml));
            pars.Add(new SqlParam("@FSTATUS", DbType.AnsiString, metaData.Status));
            pars.Add(new SqlParam("@FPROCDEFID", DbType.AnsiString, metaData.ProcDefId));
            pars.Add(new SqlParam("@FID", DbType.AnsiString, metaData.Id));
            DBUtils.Execute(this.Context, sql, pars);

            //更新业务流程主表的版本状态
            sql = "UPDATE T_BF_PROCDEF SET FSTATUS = 1, FENABLESTATUS = 0 WHERE FID = @FID";
            // Every save of a version sets FSTATUS to 1 and FENABLESTATUS to 0 on the parent
            // process definition row.
            DBUtils.Execute(this.Context, sql, new SqlParam("@FID", DbType.AnsiString, metaData.ProcDefId));

            //更新关联单据
            UpdateLookup(metaData);
            SaveLangDescription(metaData);
            _binder.IsSaveToDatabase = false;
        }

        /// <summary>
        /// 更新关联单据
        /// </summary>
        /// <param name="metaData"></param>
        private void UpdateLookup(BusinessFlowVersionMetadata metaData)
        {
            List<SqlObject> sqlObjects = new List<SqlObject>();
            // Delete and inserts go into one batch, so the old lookup rows for this version are
            // removed before the new ones are added; with no nodes only the delete runs.
            string sql = "DELETE T_BF_DEFVERSIONLOOKUP WHERE FID = @FID";
            sqlObjects.Add(new SqlObject(sql, new SqlParam("@FID", DbType.AnsiString, metaData.Id)));

            sql = "INSERT INTO T_BF_DEFVERSIONLOOKUP (FENTRYID,FID,FOBJECTTYPEID,FNODETYPE) VALUES (@FENTRYID,@FID,@FOBJECTTYPEID,@FNODETYPE)";
            foreach (NodeElement node in metaData.Flow.Nodes)
            {
                string objTypeId = string.Empty;
                string nodeType = "0";
                // Bill nodes are written with their FormId and node type "0"; every other node is
                // cast to PartnerFlowNodeElement and written with its BusinessFlowId and node type
                // "1".
                if (node is BillNodeElement)
                {
                    objTypeId = ((BillNodeElement)node).FormId;
                    nodeType = "0";
                }
                else
                {
                    objTypeId = ((PartnerFlowNodeElement)node).BusinessFlowId;
                    nodeType = "1";
                }
                List<SqlParam> pars = new List<SqlParam>();
                // Each lookup row gets a new sequential GUID as its entry key.
                pars.Add(new SqlParam("@FENTRYID", DbType.AnsiString, SequentialGuid.NewGuid().ToString()));
                pars.Add(new SqlParam("@FID", DbType.AnsiString, metaData.Id));
                pars.Add(new SqlParam("@FOBJECTTYPEID", DbType.AnsiString, objTypeId));
                pars.Add(new SqlParam("@FNODETYPE", DbType.AnsiString, nodeType));
                sqlObjects.Add(new SqlObject(sql, pars));
            }
            //执行
            DBUtils.ExecuteBatch(this.Context, sqlObjects);
        }

        /// <summary>
        /// 保存多语言描述
        /// </summary>
        /// <param name="metadata"></param>
        private void SaveLangDescription(BusinessFlowVersionMetadata metadata)
        {
            List<SqlObject> sqlObjects = new List<SqlObject>();
            // Only updates language rows that already exist; for a locale with no row the UPDATE
            // changes nothing and no row is inserted.
            string sql = "UPDATE T_BF_DEFVERSION_L SET FDESCRIPTION = @FDESCRIPTION WHERE FID = @FID AND FLOCALEID = @FLOCALEID";
            // One statement per language in Context.UseLanguageIds, each taking that locale's text
            // from Description.
            foreach (int localeId in Context.UseLanguageIds)
            {
                List<SqlParam> pars = new List<SqlParam>();
                pars.Add(new SqlParam("@FDESCRIPTION", DbType.String, metadata.Description[localeId]));
                pars.Add(new SqlParam("@FID", DbType.AnsiString, metadata.Id));
                pars.Add(new SqlParam("@FLOCALEID", DbType.Int32, localeId));
                sqlObjects.Add(new SqlObject(sql, pars));
            }

            // Skips the database call when there are no languages to write.
            if (!ListUtils.IsEmpty(sqlObjects))
            {
                DBUtils.ExecuteBatch(this.Context, sqlObjects);
            }

        }

        /// <summary>
        /// 读取后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            BusinessFlowVersionMetadata metaData = this.Metadata as BusinessFlowVersionMetadata;

            //先读取流程本身的信息
            String sql = "SELECT FNVERSION,FISDEFAULT,FOBJECTTYPEID,FDESIGNERXML,FSTATUS,FPROCDEFID  FROM T_BF_DEFVERSION WHERE FID = @FID";
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FID", DbType.AnsiString, metaData.Id));

            // Expects the version row for this Id to exist; only the first returned row is read.
            DynamicObjectCollection dynamicObjs = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, pars.ToArray());

            metaData.NVersion = (string)dynamicObjs[0]["FNVERSION"];
            // Only the string "1" maps to true; any other value, such as "0", gives false.
            metaData.IsDefault = ((string)dynamicObjs[0]["FISDEFAULT"] == "1") ? true : false;
            metaData.ObjectTypeId = (string)dynamicObjs[0]["FOBJECTTYPEID"];
            metaData.DesignerXml = (string)dynamicObjs[0]["FDESIGNERXML"];
            metaData.Status = Convert.ToInt32(dynamicObjs[0]["FSTATUS"]);
            metaData.ProcDefId = (string)dynamicObjs[0]["FPROCDEFID"];

            //加载语言描述信息
            LoadLangDescription(metaData);
            //如果包含的元数据没有流程名称,并且当前的流程包含流程名称
            if (metaData.Flow.Name == null)
            {
                // The flow name is replaced with an empty LocaleValue even when the metadata
                // itself has no name, so Flow.Name is non-null after reading.
                metaData.Flow.Name = new LocaleValue();
                if (metaData.Name != null)
                {
                    foreach (var item in metaData.Name)
                    {
                        // Copies each locale's name entry into the flow name.
                        metaData.Flow.Name[item.Key] = item.Value;
                    }
                }
            }   
        }

        /// <summary>
        /// 加载语言信息
        /// </summary>
        /// <param name="metadata"></param>
        private void LoadLangDescription(BusinessFlowVersionMetadata metadata)
        {
            string loadDescriptionSql = "SELECT FDESCRIPTION,FLOCALEID FROM T_BF_DEFVERSION_L WHERE FID = @FID";
            DynamicObjectCollection loadDescriptionArray = DBUtils.ExecuteDynamicObject(this.Context, loadDescriptionSql, null, null, CommandType.Text,
                 new SqlParam("@FID", DbType.AnsiString, metadata.Id));
            foreach (DynamicObject loadDescriptionObj in loadDescriptionArray)
            {
                // Description is created only when at least one language row is found; with no
                // rows it keeps whatever value it already had.
                if (metadata.Description == null)
                    metadata.Description = new LocaleValue();
                Int32 localeId = Convert.ToInt32(loadDescriptionObj["FLOCALEID"]);
                // Each row fills one locale entry, keyed by the integer FLOCALEID.
                metadata.Description[localeId] = (string)loadDescriptionObj["FDESCRIPTION"];
            }
        }

        #region 资源接口实现
        public override void OnGetMetadataResource(GetMetadataResourceArgs e)
        {
            BusinessFlowVersionMetadata metaData = this.Metadata as BusinessFlowVersionMetadata;
            e.ResourceData = this.GetResourceData(metaData, e.LocaleId);
        }

        public override void OnLoadMetadataResource(OnLoadMetadataResourceArgs e)
        {
            BusinessFlowVersionMetadata metaData = this.Metadata as BusinessFlowVersionMetadata;

            this.LoadResource(metaData, e.Resource, e.LocaleId);
        }

        private ResourceData GetResourceData(BusinessFlowVersionMetadata meta, Int32 localeId)
        {
            ResourceData resource = new ResourceData();
            // The key "0.Description" must match the one LoadResource reads, so a resource
            // exported here can be loaded back.
            resource.AddItem(new ResItem() { Name = "0.Description", Value = meta.Description[localeId] });
            return resource;
        }

        private void LoadResource(BusinessFlowVersionMetadata meta, ResourceData resource, Int32 localeId)
        {
            String name0 = "0.Description";
            // Overwrites the description for the given locale only; other locales are unchanged.
            meta.Description[localeId] = resource.GetResourceValue(name0);
        }
        #endregion
    }
}
