/*
 * Keeps conversion rule metadata in step with T_META_CONVERTRULE. After a save it checks that both
 * source and target form IDs are present and then writes them, with the status, default and
 * invisible flags, into that row's columns. After a read it takes one of two paths: design-time
 * loads refresh the descriptions of the rule's convert plug-ins, and runtime loads deserialize the
 * stored FKERNELXML to take the rule key from it.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 单据转换规则元数据服务插件
    /// </summary>
    public class ConvertRuleMetaDataServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="domainModel"></param>
        public ConvertRuleMetaDataServicePlugIn(Context ctx, DomainModel domainModel)
            : base(ctx, domainModel)
        {
        }

        /// <summary>
        /// 获取表名
        /// </summary>
        /// <param name="e"></param>
        public override void OnGetTableName(GetTableNameArgs e)
        {
            e.TableName = "T_META_CONVERTRULE";
            // 插件有关的描述信息保存
            e.LangTableName = "T_META_CONVERTRULE_L";
        }

        /// <summary>
        /// 保存后
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            ConvertRuleMetaData metaData = this.Metadata as ConvertRuleMetaData;
            // Whitespace-only IDs count as empty, and the exception stops the save before any
            // column is written.
            if (string.IsNullOrWhiteSpace(metaData.Rule.SourceFormId) || string.IsNullOrWhiteSpace(metaData.Rule.TargetFormId))
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("源单和目标单都不能为空。", "002002030007942", SubSystemType.BOS));
            }
            string sql = "UPDATE T_META_CONVERTRULE SET FSOURCEFORMID = @FSOURCEFORMID, FTARGETFORMID = @FTARGETFORMID, FSTATUS = @FSTATUS, FISDEFAULT = @FISDEFAULT, FINVISIBLE = @FINVISIBLE WHERE FID = @FID";
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FSOURCEFORMID", DbType.AnsiString, metaData.Rule.SourceFormId));
            pars.Add(new SqlParam("@FTARGETFORMID", DbType.AnsiString, metaData.Rule.TargetFormId));
            // The three boolean flags are each stored as the string "1" or "0".
            pars.Add(new SqlParam("@FSTATUS", DbType.String, metaData.Rule.Status ? "1" : "0"));
            pars.Add(new SqlParam("@FISDEFAULT", DbType.String, metaData.Rule.IsDefault ? "1" : "0"));
            pars.Add(new SqlParam("@FINVISIBLE", DbType.String, metaData.Rule.Invisible ? "1" : "0"));
            pars.Add(new SqlParam("@FID", DbType.AnsiString, metaData.Id));
            DBUtils.Execute(this.Context, sql, pars);
        }

        /// <summary>
        /// 事务提交后
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSaveTransaction(EventArgs eventArgs)
        {
            base.AfterSaveTransaction(eventArgs);
        }

        /// <summary>
        /// 读取后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterRead(AfterReadArgs e)
        {
            //实时执行时要加载最新的数据
            ConvertRuleMetaData metaData = this.Metadata as ConvertRuleMetaData;
            // A null metadata object or a non-runtime load takes the design-time branch and never
            // reaches the kernel XML query below.
            if (metaData == null || !metaData.RunTime)
            {
                if (metaData != null)
                {
                    //仅仅转换插件元数据用，运行时不用加载插件信息

                    //重加载插件的描述信息
                    if (metaData.Rule == null || metaData.Rule.Policies == null)
                    {
                        // Without a rule or a policy list there are no plug-ins to describe, so
                        // reading ends here.
                        return;
                    }
                    // Only the first ConvertPlugInPolicyElement in the policy list has its plug-in
                    // descriptions reloaded.
                    var convertPlugIn = metaData.Rule.Policies.OfType<ConvertPlugInPolicyElement>().FirstOrDefault();
                    if (convertPlugIn != null && convertPlugIn.Plugs != null)
                    {
                        this.ReloadPlugInDescription(this.Context, convertPlugIn.Plugs);
                    }
                }
                return;
            }
           
            string sql = "SELECT FKERNELXML FROM T_META_CONVERTRULE WHERE FID = @FID";
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FID", KDDbType.AnsiString, metaData.Id));
            DynamicObjectCollection items = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, pars.ToArray());
            // Expects a row for this Id; only the first returned row's kernel XML is used.
            string kernelXml = (string)items[0]["FKERNELXML"];

            // Uses the binder from CreateDcxmlBinder, so the XML is read with the same type
            // bindings used for this metadata.
            DcxmlSerializer serializer = new DcxmlSerializer(this.CreateDcxmlBinder());
            ConvertRuleMetaData runtimeMetadata = serializer.DeserializeFromString(kernelXml, null) as ConvertRuleMetaData;
            if (runtimeMetadata != null && runtimeMetadata.Rule != null)
            {
                // Only the rule key is copied from the deserialized kernel; all other deserialized
                // values are discarded, and the key stays as it was if the result or its rule is
                // null.
                metaData.Rule.Key = runtimeMetadata.Rule.Key;
            }
        }
    }
}
