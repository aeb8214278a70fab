/*
 * Writes the conversion rules held inside flow chart metadata into T_META_CONVERTRULE and its
 * language table, one row per rule. SplitConvertRule loads either a single flow by Id or every
 * flow listed in T_META_OBJECTTYPE, walks each flow's paths and rules, and collects
 * delete-then-insert statements that run in one batch. Flows that fail to load during the full run
 * are skipped and their Ids are collected in flowIds. After the batch has run, a business
 * exception naming those Ids is thrown, so the rules from flows that loaded are already written
 * when the error is reported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using SqlParam = Kingdee.BOS.SqlParam;

namespace Kingdee.BOS.App.Core.Convertible.DesignerMetadataService
{
    internal class SplitConvertRuleService : AppServerObject
    {
        //读取失败的流程图ID
        List<string> flowIds = new List<string>();

        internal SplitConvertRuleService(Context ctx) : base(ctx)
        {

        }

        /// <summary>
        /// 根据DCXML拆分转换规则
        /// </summary>
        internal void SplitConvertRule(string flowId = null)
        {
            List<ConvertMetaData> ConvertMetaDatas = new List<ConvertMetaData>();
            //执行全部的时候判断一下，执行单个flow的时候直接获取flowid
            if (string.IsNullOrWhiteSpace(flowId))
            {
                ConvertMetaDatas = GetAllConvertMetaData();
            }
            else
            {
                ConvertMetaDatas.Add(GetConvertMetaData(flowId));
            }
            List<SqlObject> sqlObjectList = new List<SqlObject>();
            foreach (var metaData in ConvertMetaDatas)
            {
                foreach (var sPath in metaData.Flow.Paths)
                {
                    foreach (var rule in sPath.Rules)
                    {
                        // Each rule contributes its own statements, all gathered into one list
                        // before anything is executed.
                        sqlObjectList.AddRange(GetExcSqlObjects(rule, metaData));
                    }
                }
            }
            DBUtils.ExecuteBatch(Context, sqlObjectList);

            // Raised only after ExecuteBatch, so the exception reports failures but does not undo
            // the rows already written.
            if (flowIds.Count > 0)
            {
                throw new KDBusinessException("", string.Format(Resource.ResManager.LoadKDString("流程（{0}）为转换成功！", "002002030007729", Resource.SubSystemType.CONVERT), string.Join(",", flowIds)));
            }
        }

        /// <summary>
        /// 获取所有流程图转换规则
        /// </summary>
        /// <returns></returns>
        private List<ConvertMetaData> GetAllConvertMetaData()
        {
            List<ConvertMetaData> ConvertMetaDatas = new List<ConvertMetaData>();
            string sqlstr = "Select fid from T_META_OBJECTTYPE where FMODELTYPEID=700";
            var dynamicobjects = DBUtils.ExecuteDynamicObject(Context, sqlstr);

            // Each Id is read from the first column of the query result.
            foreach (var item in dynamicobjects)
            {
                try
                {
                    ConvertMetaDatas.Add(GetConvertMetaData(item[0].ToString()));
                }
                catch
                {
                    flowIds.Add(item[0].ToString());
                }
            }

            return ConvertMetaDatas;
        }
        /// <summary>
        /// 获取业务单据流程图转换规则
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private ConvertMetaData GetConvertMetaData(string flowId)
        {
            MetadataXmlReader reader = new MetadataXmlReader(Context);
            // The result is cast to ConvertMetaData, so an Id for another kind of metadata throws,
            // which the full run records as a failed flow.
            ConvertMetaData convertMeta = (ConvertMetaData)reader.Load(flowId, false, true);
            return convertMeta;
        }
        /// <summary>
        /// 获取dccml
        /// </summary>
        /// <param name="modelTypeId"></param>
        /// <returns></returns>
        private DcxmlSerializer GetSerializer(int modelTypeId)
        {
            // The serializer is bound to the domain model read for the given model type id.
            DomainModelReader domainModelReader = new DomainModelReader(Context);
            DomainModel domainModel = domainModelReader.GetDomainModel(modelTypeId);
            DcxmlBinder dcxmlBinder = new DomainModleDcxmlBinder(domainModel);
            DcxmlSerializer serializer = new DcxmlSerializer(dcxmlBinder);
            return serializer;
        }
        /// <summary>
        /// 获取转换规则Sql
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        private List<SqlObject> GetExcSqlObjects(ConvertRuleElement rule, ConvertMetaData convertmeta)
        {
            // A new serializer is built for every rule, because it is created inside this per-rule
            // method.
            var serializer = GetSerializer(700);
            List<SqlObject> sqlObjectList = new List<SqlObject>();
            //一条规则一个xml
            ConvertRuleMetaData datas = new ConvertRuleMetaData();
            datas.Rule = rule;
            var serializerstr = serializer.SerializeToString(datas);
            string sqlstr = @"INSERT INTO T_META_CONVERTRULE 
                        (FID,FSOURCEFORMID,FTARGETFORMID,FSTATUS,FISDEFAULT,FKERNELXML,FVERSION,FSUBSYSID,FSUPPLIERNAME,FMODIFIERID,FMODIFYDATE,FMODELTYPEID)
                        VALUES (@FID,@FSOURCEFORMID,@FTARGETFORMID,@FSTATUS,@FISDEFAULT,@FKERNELXML,@FVERSION,@FSUBSYSID,@FSUPPLIERNAME,@FMODIFIERID,GETDATE(),790)";
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FID", System.Data.DbType.AnsiString, rule.Id));
            sqlParams.Add(new SqlParam("@FSOURCEFORMID", System.Data.DbType.AnsiString, rule.Path.SourceFormId));
            sqlParams.Add(new SqlParam("@FTARGETFORMID", System.Data.DbType.AnsiString, rule.Path.TargetFormId));
            sqlParams.Add(new SqlParam("@FSTATUS", System.Data.DbType.AnsiString, rule.Status ? "1" : "0"));
            sqlParams.Add(new SqlParam("@FISDEFAULT", System.Data.DbType.AnsiString, rule.IsDefault ? "1" : "0"));
            sqlParams.Add(new SqlParam("@FKERNELXML", System.Data.DbType.Xml, serializerstr));
            sqlParams.Add(new SqlParam("@FVERSION", System.Data.DbType.AnsiString, convertmeta.Version));
            sqlParams.Add(new SqlParam("@FSUBSYSID", System.Data.DbType.AnsiString, convertmeta.SubSystemId));
            sqlParams.Add(new SqlParam("@FSUPPLIERNAME", System.Data.DbType.AnsiString, convertmeta.ISV.Name));
            sqlParams.Add(new SqlParam("@FMODIFIERID", System.Data.DbType.Int64, Context.UserId));
            // Both deletes run before the insert in the batch, which makes rerunning for the same
            // rule Id replace its rows instead of duplicating them.
            sqlObjectList.Add(new SqlObject("DELETE T_META_CONVERTRULE WHERE FID = @FID", new List<SqlParam> {
            new SqlParam("@FID", System.Data.DbType.AnsiString, rule.Id), }));
            sqlObjectList.Add(new SqlObject("DELETE T_META_CONVERTRULE_L WHERE FID = @FID", new List<SqlParam> {
            new SqlParam("@FID", System.Data.DbType.AnsiString, rule.Id) }));
            sqlObjectList.Add(new SqlObject(sqlstr, sqlParams));
            #region 表单元数据多语言表相关
            // One language row per language in Context.UseLanguageIds, each with a new sequential
            // GUID key and the rule name for that locale.
            foreach (var FLocale in Context.UseLanguageIds)
            {
                sqlstr = string.Format("INSERT INTO {0}(" +
                                        "FPKID, FID, FLOCALEID, FNAME)", "T_META_CONVERTRULE_L");
                sqlstr += " VALUES (@FPKID, @FID, @FLOCALEID, @FNAME)";
                sqlParams = new List<SqlParam> {new SqlParam("@FPKID",  DbType.AnsiString,
                        SequentialGuid.NewGuid().ToString()),
                    new SqlParam("@FID", DbType.AnsiString, rule.Id),
                    new SqlParam("@FLOCALEID", DbType.Int32, FLocale),
                    new SqlParam("@FNAME", DbType.String, rule.Name[FLocale])
                };
                sqlObjectList.Add(new SqlObject(sqlstr, sqlParams));
            }
            #endregion
            return sqlObjectList;
        }



    }
}
