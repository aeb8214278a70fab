/*
 * Gives a single entry point for reading and writing business flow metadata: nearly every method
 * builds a new BusinessFlowMetadataReader, BusinessFlowMetadataWriter or ConvertMetaDataService
 * from the caller's Context and returns its result unchanged. No state is held between calls, so
 * methods can be called in any order. Two methods skip the helpers and run SQL on
 * T_BF_PUBLISHENTRY directly: one lists the publish entries of a bill type, and the other makes
 * one entry that type's default. SaveModelBase64 and ValidateConvert first decode the model's XML
 * from Base64, because the helpers they call expect plain XML text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Workflow.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Log;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// Stateless implementation of IBusinessFlowService; each call is served with the Context
    /// passed to that call.
    /// </summary>
    public class BusinessFlowMetadataService : IBusinessFlowService
    {
        public Dictionary<FlowElement, List<LineElement>> LoadALinkToBFlows(Context ctx, string sourceFormId, string targetFormId)
        {
            ConvertMetaDataService convertMetaDataService = new ConvertMetaDataService(ctx);
            // For a source and target form id, gets each flow element that connects them, together
            // with its list of line elements.
            return convertMetaDataService.ReadALinkToBFlows(sourceFormId, targetFormId);
        }

        /// <summary>
        /// 加载单据类型对应的单据转换流程
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId">单据标识</param>
        /// <param name="billTypeId">单据类型</param>
        /// <param name="onlyDefault">是否只取默认的那个单据转置流程</param>
        /// <returns></returns>
        public List<string> GetBusinessFlow(Context ctx, string formId, string billTypeId, bool onlyDefault = false)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            // When onlyDefault is true, the reader is asked only for the default conversion flow
            // of the bill type.
            return businessFlowMetadataReader.GetBusinessFlow(formId, billTypeId, onlyDefault);
        }

        /// <summary>
        /// 加载业务流程元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="versionId">版本Id</param>
        /// <returns></returns>
        public BusinessFlowVersionMetadata LoadFlowVersionMetadata(Context ctx, string versionId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.ReaderVersionMetadata(versionId, true);
        }


        /// <summary>
        /// 获取业务流程表定义。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId">单据元数据标识</param>
        /// <param name="entityKey">单据体标识</param>
        /// <returns></returns>
        public TableDefine LoadTableDefine(Context ctx, string formId, string entityKey)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            // Same as calling the four-argument overload with addForNotExist set to true.
            return businessFlowMetadataReader.GetTableDefine(formId, entityKey, true);
        }

        public TableDefine LoadTableDefine(Context ctx, string formId, string entityKey, bool addForNotExist)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetTableDefine(formId, entityKey, addForNotExist);
        }

        /// <summary>
        /// Looks the table definition up by its table number instead of by form and entity key.
        /// </summary>
        public TableDefine LoadTableDefine(Context ctx, string tableNumber)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetTableDefine(tableNumber);
        }

        public bool AddFavouriteBFlow(Context ctx, long[] publishEntryIds)
        {
            BusinessFlowMetadataWriter businessFlowMetadataWriter = new BusinessFlowMetadataWriter(ctx);
            return businessFlowMetadataWriter.AddFavouriteBFlow(publishEntryIds);
        }

        public bool DelFavouriteBFlow(Context ctx, long[] ids)
        {
            BusinessFlowMetadataWriter businessFlowMetadataWriter = new BusinessFlowMetadataWriter(ctx);
            return businessFlowMetadataWriter.DelFavouriteBFlow(ids);
        }

        public string GetFlowVersionEntryFormId(Context ctx, string flowVersoionId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetFlowVersionEntryFormId(flowVersoionId);
        }

        /// <summary>
        /// 根据单据类型获取可用版本流程明细
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="billTypeId"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetBFPublishEntryByBillType(Context ctx, string billTypeId)
        {
            // Reads every publish entry row for the bill type, with its version, validity dates
            // and default flag; an unknown bill type gives an empty collection.
            string sql =
                @"select FENTRYID,FID,FBILLTYPEID,FBFVERSIONID,FBEGINDATE,FENDDATE,FISDEFAULT from t_BF_PublishEntry where FBILLTYPEID = @FBILLTYPEID";
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, new SqlParam("@FBILLTYPEID", System.Data.DbType.AnsiString, billTypeId));
        }

        public void SetBillTypeDefaultFlow(Context ctx, string rowPKId)
        {
            // Both updates go into one batch, so the old default is cleared and the new one is set
            // in a single call.
            List<SqlObject> arParams = new List<SqlObject>();
            //把所有的置为非默认
            arParams.Add(new SqlObject(@"UPDATE T_BF_PUBLISHENTRY SET FISDEFAULT = '0' WHERE FBILLTYPEID IN (SELECT FBILLTYPEID FROM T_BF_PUBLISHENTRY WHERE FENTRYID = @FENTRYID)",
                            new SqlParam("@FENTRYID", DbType.Int32, rowPKId)));
            //修改默认设置
            arParams.Add(new SqlObject(@"UPDATE T_BF_PUBLISHENTRY SET FISDEFAULT = '1' WHERE FENTRYID = @FENTRYID",
                            new SqlParam("@FENTRYID", DbType.Int32, rowPKId)));

            DBUtils.ExecuteBatch(ctx, arParams);
        }

        public string SaveModel(Context ctx, BusinessflowModel model)
        {
            BusinessFlowMetadataWriter businessFlowMetadataWriter = new BusinessFlowMetadataWriter(ctx);
            return businessFlowMetadataWriter.SaveModel(model);
        }

        public string SaveModelBase64(Context ctx, BusinessflowModel model)
        {
            // The client sends KernelXml and DesignerXml as Base64; both are decoded back to XML
            // text here before the writer parses KernelXml.
            model.KernelXml = FlowElement.DeserializeFromBase64(Convert.ToString(model.KernelXml));
            model.DesignerXml = FlowElement.DeserializeFromBase64(Convert.ToString(model.DesignerXml));

            BusinessFlowMetadataWriter businessFlowMetadataWriter = new BusinessFlowMetadataWriter(ctx);
            // Returns the model id, as SaveModel does.
            return businessFlowMetadataWriter.SaveModel(model);
        }

        public BusinessflowModel GetModelById(Context ctx, string modelId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetModelById(modelId);
        }

        public BusinessflowModel GetDummyModel(Context ctx, string modelId, string versionId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetDummyModel(modelId, versionId);
        }

        public bool IsFlowUsed(Context ctx, string procDefId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.IsFlowUsed(procDefId);
        }

        public DynamicObjectCollection GetUsedFlowIds(Context ctx, string[] flowIds)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetUsedFlowIds(flowIds);
        }

        public void SetVersionsStatus(Context ctx, string[] versionIds, int status)
        {
            BusinessFlowMetadataWriter businessFlowMetadataWriter = new BusinessFlowMetadataWriter(ctx);
            businessFlowMetadataWriter.SetVersionsStatus(versionIds, status);
        }

        public void SetDefaultVersion(Context ctx, string procDefId, string versionId)
        {
            BusinessFlowMetadataWriter businessFlowMetadataWriter = new BusinessFlowMetadataWriter(ctx);
            businessFlowMetadataWriter.SetDefaultVersion(procDefId, versionId);
        }

        public string[] ValidateConvert(Context ctx, BusinessflowModel bfModel)
        {
            // Only KernelXml is decoded here, since conversion validation reads only the kernel
            // flow; the model passed in is changed in place.
            bfModel.KernelXml = FlowElement.DeserializeFromBase64(Convert.ToString(bfModel.KernelXml));
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            // The returned strings are the messages produced by the reader's conversion check.
            return businessFlowMetadataReader.ValidateConvert(bfModel);
        }

        public string GetVersionSerialNumber(Context ctx, string procDefId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetVersionSerialNumber(procDefId);
        }

        public bool ValidateVersionNo(Context ctx, string procDefId, string version)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.ValidateVersionNo(procDefId, version);
        }

        public TableDefine GetTabelDefineByFormId(Context ctx, string formId)
        {
            BusinessFlowMetadataReader businessFlowMetadataReader = new BusinessFlowMetadataReader(ctx);
            return businessFlowMetadataReader.GetTabelDefineByFormId(formId);
        }
    }
}
