/*
 * Writes business flow data: saves flow models and published versions through MetadataXmlWriter,
 * updates version status and default flags in T_BF_DEFVERSION with SQL, and adds or removes the
 * current user's favourite publish entries in t_BF_MyFavourite through the ORM. Each instance is
 * bound to one Context, which supplies the user, organization and database connection. SaveModel
 * also writes a system log entry when it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.AppServer;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 业务流程元数据写入器。
    /// </summary>
    internal class BusinessFlowMetadataWriter : AppServerObject
    {
        public BusinessFlowMetadataWriter(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 保存流程版本
        /// </summary>
        /// <param name="metadata"></param>
        internal void PublishVersion(BusinessFlowVersionMetadata metadata)
        {
            // The parent flow definition is read first so the version can copy its name, object
            // type and flow graph, which keeps the saved version in line with the parent.
            BusinessFlowMetadataReader reader = new BusinessFlowMetadataReader(this.Context);
            BusinessFlowMetadata bizMetadata = reader.ReaderMetadata(metadata.ProcDefId, false);
            metadata.ModelTypeId = (int)MetaDataType.BusinessFlowVersion;
            metadata.Name = bizMetadata.Name;
            metadata.ObjectTypeId = bizMetadata.Flow.ObjectTypeId;
            metadata.Flow = bizMetadata.Flow;
            //存元数据
            MetadataXmlWriter xmlWriter = new MetadataXmlWriter(this.Context);
            xmlWriter.Save(metadata, true);
        }

        /// <summary>
        /// 设置版本状态
        /// </summary>
        /// <param name="versionIds"></param>
        /// <param name="status"></param>
        internal void SetVersionsStatus(string[] versionIds, int status)
        {
            // Each id is wrapped in single quotes with any embedded quote doubled, and a null id
            // becomes an empty string; for example {"a", "b'c"} becomes 'a','b''c'. The ids are
            // written into the SQL text, while the status is bound as a parameter.
            string sIds = string.Join(",", versionIds.Select((t) => { return "'" + (t ?? string.Empty).Replace("'", "''") + "'"; }));
            string sqlBatchSetVersionsStatus = @"UPDATE T_BF_DEFVERSION SET FSTATUS = @FSTATUS WHERE FID in (" + sIds + ") ";

            // The integer status is written as its decimal text, for example 2 becomes "2".
            DBUtils.Execute(Context, sqlBatchSetVersionsStatus, new SqlParam("@FSTATUS", DbType.AnsiString, status.ToString()));
        }

        /// <summary>
        /// 设置默认版本
        /// </summary>
        /// <param name="procDefId"></param>
        /// <param name="versionId"></param>
        internal void SetDefaultVersion(string procDefId, string versionId)
        {
            List<SqlObject> arParams = new List<SqlObject>();

            //修改单据体设置，把所有的置为非默认
            string sql = @"UPDATE T_BF_DEFVERSION SET FISDEFAULT = '0' WHERE FPROCDEFID = @FPROCDEFID ";
            arParams.Add(new SqlObject(sql,
                            new SqlParam("@FPROCDEFID", DbType.AnsiString, procDefId)));

            //修改默认设置
            sql = @"UPDATE T_BF_DEFVERSION SET FISDEFAULT = '1' WHERE FID = @FID ";
            arParams.Add(new SqlObject(sql,
                            new SqlParam("@FID", DbType.AnsiString, versionId)));

            DBUtils.ExecuteBatch(Context, arParams);
        }

        /// <summary>
        /// 添加已订阅的单据转换流程
        /// </summary>
        /// <param name="publishEntryIds"></param>
        /// <returns></returns>
        internal bool AddFavouriteBFlow(long[] publishEntryIds)
        {
            // An empty array returns false and writes nothing, while a non-empty array whose
            // entries are all favourites already returns true.
            if (publishEntryIds.Count() == 0)
            {
                return false;
            }
            //先过滤已存在的单据转换流程
            List<MyFavBFlowEntity> entities = new List<MyFavBFlowEntity>();
            List<DynamicObject> ormDatas = new List<DynamicObject>();
            long orgId = this.Context.CurrentOrganizationInfo.ID;
            long userId = this.Context.UserId;

            // Each id is checked on its own against the database, so duplicates inside the array
            // are not found and would each get a new entity.
            foreach (long publishEntryId in publishEntryIds)
            {
                if (this.ExistFavourite(userId, orgId, publishEntryId) == false)
                {
                    MyFavBFlowEntity myFavBFlowEntity = new MyFavBFlowEntity(new DynamicObject(MyFavBFlowEntity.MyFavBFlowEntityType));
                    myFavBFlowEntity.PublishEntryId = publishEntryId;
                    myFavBFlowEntity.UserId = userId;
                    myFavBFlowEntity.OrgId = orgId;
                    entities.Add(myFavBFlowEntity);
                }
            }
            if (entities.Count == 0)
            {
                return true;
            }

            // One sequence value is drawn for each new entity and assigned in list order. For
            // example, ids {5, 6, 7} where 6 is already a favourite give two entities, so two
            // sequence values are drawn and used as the ids for 5 and 7.
            SequenceReader seq = new SequenceReader(this.Context);
            List<int> seqs = seq.GetSequence("t_BF_MyFavourite", entities.Count).ToList();
            int i = 0;
            foreach (MyFavBFlowEntity bflow in entities)
            {
                bflow.Id = seqs[i];
                ormDatas.Add(bflow.DataEntity);
                i++;
            }
            //继续处理数据
            IDbDriver dbDriver = new OLEDbDriver(this.Context);
            IDataManager myOrmMgr = DataManagerUtils.GetDataManager(MyFavBFlowEntity.MyFavBFlowEntityType, dbDriver);
            // All new rows are saved together through the ORM data manager for MyFavBFlowEntity,
            // using the OLE DB driver on this Context.
            myOrmMgr.Save(ormDatas);

            return true;
        }

        /// <summary>
        /// 检查是否存在收藏记录，如果存在，就不用重复插入了
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="orgId"></param>
        /// <param name="publishEntryId"></param>
        private bool ExistFavourite(long userId, long orgId, long publishEntryId)
        {
            // The query matches on publish entry and user only; orgId is accepted but not used as
            // a filter.
            string sql = @"SELECT 1 FROM t_BF_MyFavourite WHERE FPublishEntryId = @FPublishEntryId AND FUserID = @FUserId ";

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FPublishEntryId", DbType.Int64, publishEntryId));
            paramList.Add(new SqlParam("@FUserId", DbType.Int64, userId));
            bool result = false;
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql, paramList))
            {
                // A single row is enough to count as a match.
                if (reader.Read())
                {
                    result = true;
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// 删除已订阅的单据转换流程
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        internal bool DelFavouriteBFlow(long[] ids)
        {
            IDbDriver dbDriver = new OLEDbDriver(this.Context);
            IDataManager myOrmMgr = DataManagerUtils.GetDataManager(MyFavBFlowEntity.MyFavBFlowEntityType, dbDriver);

            // The ids are taken as MyFavBFlowEntity primary keys, and the method returns true with
            // no check of how many rows were deleted.
            myOrmMgr.Delete(ids);
            return true;
        }

        internal string SaveModel(BusinessflowModel model)
        {
            BusinessFlowMetadata flowMetadata = new BusinessFlowMetadata();
            // When a flow with this id already exists in T_BF_PROCDEF, OldId is set to the same id
            // before saving.
            if (MetadataUtils.IsFlowExist(Context, model.Id))
            {
                flowMetadata.OldId = model.Id;
            }
            else
            {
                flowMetadata.ISV = new ISV() { Name = "kingdee" };
                flowMetadata.ModelTypeId = (int)MetaDataType.BusinessFlow;
            }
            flowMetadata.Id = model.Id;
            flowMetadata.Name = model.Name;
            flowMetadata.Description = model.Description;
            flowMetadata.ISV = new ISV() { Name = "kingdee" };
            flowMetadata.ModelTypeId = (int)MetaDataType.BusinessFlow;

            // KernelXml is parsed into a FlowElement only when it holds non-blank text; otherwise
            // Flow is left unset. DesignerXml is stored as text without being parsed.
            if (!string.IsNullOrWhiteSpace(model.KernelXml))
            {
                DcxmlSerializer dcxmlSerializer = FlowElement.GetDcxmlSerializer();
                FlowElement flow = (FlowElement)dcxmlSerializer.DeserializeFromString(model.KernelXml);
                flowMetadata.Flow = flow;
            }

            flowMetadata.DesignerXml = model.DesignerXml;
            flowMetadata.Number = model.Number;
            flowMetadata.ObjectTypeId = model.ObjectTypeId;
            flowMetadata.EnableStatus = model.EnableStatus;
            flowMetadata.Status = model.Status;
            MetadataXmlWriter xmlWriter = new MetadataXmlWriter(this.Context);
            xmlWriter.Save(flowMetadata, true);
            // The log message is written only after the save returns; if the save throws, no log
            // entry is made.
            WriteLog(ResManager.LoadKDString("保存", "002002030007666", SubSystemType.BILL), string.Format(ResManager.LoadKDString("业务流程“{0}”保存成功", "002002030007669", SubSystemType.BILL), flowMetadata.Name));
            return model.Id;
        }

        /// <summary>
        /// Writes a system-environment log entry under object type BOS_FLowDesigner and the
        /// business flow subsystem, for the current Context.
        /// </summary>
        private void WriteLog(string operateName, string message)
        {
            LogObject logObject = new LogObject();
            logObject.Environment = OperatingEnvironment.System;
            logObject.OperateName = operateName;
            logObject.ObjectTypeId = "BOS_FLowDesigner";
            logObject.SubSystemId = FormConst.BFSubSysId;
            logObject.Description = message;
            ILogService logService = ServiceHelper.GetService<ILogService>();
            logService.WriteLog(this.Context, logObject);
        }
    }
}
