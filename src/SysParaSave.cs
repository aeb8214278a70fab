/*
 * Saves one system parameter object as XML in T_BAS_SysParameter, keyed by parameter object id,
 * organization, account book and accounting policy. The transaction args pass these four keys on
 * to operation plug-ins. Inside the save transaction it counts matching rows, numbers blank entry
 * row ids, optionally sends a data-change log, and serializes the first data object. It then
 * inserts a new row or updates the existing one, and afterwards drops the cached copies of the
 * parameter so later reads reload it. Validation combines each field's own checks, entity checks
 * and the base save validators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Serialization;
using System.Globalization;

using Kingdee.BOS.App.Data;
using Kingdee.BOS.Apm.DataChange;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Apm;
using System.Xml;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class SysParaSave : AbstractSave
    {
        /// <summary>
        /// Confirm table that receives each change-log batch guid, the same guid that goes out in
        /// the asynchronous log request.
        /// </summary>
        private const string CONFIRM_TRAN_TABLE = "T_APM_TRANCONFIRM";

        /// <summary>
        /// The four key properties must be set before the save runs; they select the row in the
        /// count, insert and update statements and build the cache key, so wrong values write to or
        /// clear a different parameter set.
        /// </summary>
        public string ParameterObjId
        {
            get;
            set;
        }
        public long OrgId
        {
            get;
            set;
        }
        public long AcctBookId
        {
            get;
            set;
        }

        public long AcctpolicyID { get; set; }

        public SysParaSave(Context ctx) : base(ctx)
        {

        }


        /// <summary>
        /// Both the begin and end args carry the same four keys, so plug-ins at either end of the
        /// transaction can see which parameter row is being saved.
        /// </summary>
        protected override EndOperationTransactionArgs CreateEndOperationTransactionArgs(Orm.DataEntity.DynamicObject[] objs)
        {
            return new EndSysParaTransactionArgs(objs, this.ParameterObjId, this.OrgId, this.AcctBookId,this.AcctpolicyID);
        }

        protected override BeginOperationTransactionArgs CreateBeginOperationTransactionArgs(Orm.DataEntity.DynamicObject[] objs)
        {
            return new BeginSysParaTransactionArgs(objs, this.ParameterObjId, this.OrgId, this.AcctBookId,  this.AcctpolicyID);
        }

        /// <summary>
        /// Gives every entry row whose Id is empty or zero a number that no other row in the same
        /// entry holds, so rows are stored with distinct ids; entities with at most one row are
        /// left untouched. Integer and long keys receive an int, any other key type its string
        /// form. Example with ids 0, 2, 0: used = {2}; row one gets 1, row two keeps 2, row three
        /// gets 3.
        /// </summary>
        private void ResetEntityPrimaryId(DynamicObject obj) {
            List<EntryEntity> entryEntities = this.BusinessInfo.Entrys.OfType<EntryEntity>().ToList().OfType<EntryEntity>().ToList();
            using (DynamicFormModelProxy dynamicFormModelProxy = DynamicFormModelHelper.CreateModelProxy(this.Ctx, this.BusinessInfo, null))
            {
                int rowNo;
                DynamicObjectCollection dataEntityDataObject;
                foreach (EntryEntity entity in entryEntities)
                {
                    rowNo = 1;
                    // The proxy is bound to the same object again for each entity before that
                    // entity's rows are read.
                    dynamicFormModelProxy.DataObject = obj;
                    dataEntityDataObject = dynamicFormModelProxy.GetEntityDataObject(entity);
                    if (dataEntityDataObject.Count > 1)
                    {
                        // Existing non-empty, non-zero ids are collected first, so a generated
                        // number never duplicates an id that appears later in the list.
                        HashSet<string> usedIds = new HashSet<string>(dataEntityDataObject
                            .Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o["Id"]) && o["Id"].ToString() != "0")
                            .Select(o => o["Id"].ToString()));
                        foreach (DynamicObject entryRow in dataEntityDataObject) {
                            if (entity.PkFieldType == typeof(int) || entity.PkFieldType == typeof(long))
                            {
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entryRow["Id"]) || entryRow["Id"].ToString() == "0")
                                {
                                    while (usedIds.Contains(rowNo.ToString())) rowNo++;
                                    entryRow["Id"] = rowNo;
                                    usedIds.Add(rowNo.ToString());
                                }
                            }
                            else if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entryRow["Id"]) || entryRow["Id"].ToString() == "0")
                            {
                                while (usedIds.Contains(rowNo.ToString())) rowNo++;
                                entryRow["Id"] = rowNo.ToString();
                                usedIds.Add(rowNo.ToString());
                            }
                            // The counter advances for every row, including rows that keep their
                            // id, so an assigned id equals the row position unless another row
                            // already holds that value.
                            rowNo++;
                        }
                    }
                }
            }
        }

        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // The count picks insert or update, and also tells the data log whether the save is an
            // add or a modify.
            string strSql = String.Format("SELECT count(*) FROM {0} WHERE FParameterObjId = @FParameterObjId AND FOrgId=@FOrgId AND FAcctBookId=@FAcctBookId AND FACCTPOLICYID= @FACCTPOLICYID ", "T_BAS_SysParameter");

            SqlParam[] paramList = new SqlParam[4];
            paramList[0] = new SqlParam("@FParameterObjId", KDDbType.String, this.ParameterObjId);
            paramList[1] = new SqlParam("@FOrgId", KDDbType.Int64, this.OrgId);
            paramList[2] = new SqlParam("@FAcctBookId", KDDbType.Int64, this.AcctBookId);
            paramList[3] = new SqlParam("@FACCTPOLICYID", KDDbType.Int64, this.AcctpolicyID);


            int existingCount = DBUtils.ExecuteScalar<int>(this.Ctx, strSql, 0, paramList);
            
            // Ids are filled before logging and serialization, so both the log request and the
            // stored XML see the final row ids.
            this.ResetEntityPrimaryId(objs[0]);
            // The change log is only sent when data monitoring is enabled on the form; it runs
            // before the write, so for an existing row the previous values can still be loaded
            // from the database.
            if (this.BusinessInfo.GetForm().DataMonitorEnabled)
            {
                this.AddParaDataLog(objs[0], this.BusinessInfo.GetForm().Id, this.ParameterObjId, this.OrgId, this.AcctBookId, existingCount == 0);
            }

            DcxmlBinder cxmlBinder = new DynamicObjectDcxmlBinder(this.BusinessInfo);
            DcxmlSerializer dcxmlSerializer = new DcxmlSerializer(cxmlBinder);
            dcxmlSerializer.NeedDBIgnore = false;
            // The invariant culture keeps number and date text in the XML independent of the
            // server's locale.
            cxmlBinder.Culture = CultureInfo.InvariantCulture;
            // Only the first data object is stored, as one XML value for the whole object.
            string parametersXml = dcxmlSerializer.SerializeToString(objs[0]);
            List<SqlParam> paramsList = new List<SqlParam>();
            if (existingCount == 0)
            {
                strSql = String.Format("INSERT INTO {0} (FId, FParameterObjId, FOrgId,FAcctBookId,FParameters, FACCTPOLICYID)", "T_BAS_SysParameter")
                                + "  VALUES (@FId, @FParameterObjId, @FOrgId, @FAcctBookId, @FParameters, @FACCTPOLICYID)";

                // A new sequential GUID becomes the key of the inserted row.
                paramsList.Add(new SqlParam("@FId", KDDbType.String, SequentialGuid.NewGuid().ToString()));
                paramsList.Add(new SqlParam("@FParameterObjId", KDDbType.String, this.ParameterObjId));
                paramsList.Add(new SqlParam("@FOrgId", KDDbType.Int64, this.OrgId));
                paramsList.Add(new SqlParam("@FAcctBookId", KDDbType.Int64, this.AcctBookId));
                paramsList.Add(new SqlParam("@FParameters", KDDbType.Xml, parametersXml));
                paramsList.Add(new SqlParam("@FACCTPOLICYID", KDDbType.Int64, this.AcctpolicyID));
            }
            else
            {
                // The update rewrites only the XML column; the four key columns stay as they are.
                strSql = String.Format("UPDATE {0} SET FPARAMETERS = @FParameters WHERE FParameterObjId = @FParameterObjId AND FOrgId=@FOrgId AND FAcctBookId=@FAcctBookId AND FACCTPOLICYID = @FACCTPOLICYID ", "T_BAS_SysParameter");
                paramsList.Add(new SqlParam("@FParameters", KDDbType.Xml, parametersXml));
                paramsList.Add(new SqlParam("@FParameterObjId", KDDbType.String, this.ParameterObjId));
                paramsList.Add(new SqlParam("@FOrgId", KDDbType.Int64, this.OrgId));
                paramsList.Add(new SqlParam("@FAcctBookId", KDDbType.Int64, this.AcctBookId));
                paramsList.Add(new SqlParam("@FACCTPOLICYID", KDDbType.Int64, this.AcctpolicyID));
                 
            }
            DBUtils.Execute(this.Ctx, strSql, paramsList);
            // The cache is cleared after the statement, so a later reload picks up the new XML.
            ClearParaCache();
        }

        /// <summary>
        /// Removes three entries from the system parameter cache region of this database: the
        /// combined key, the bare parameter object id, and the combined key with an _EMPTY suffix.
        /// Saving the BOS_PlatformConfig form also clears the LimitPolicy cache.
        /// </summary>
        private void ClearParaCache()
        {
           string paraCacheKey =   GetParameterCacheKey(this.ParameterObjId, this.OrgId, this.AcctBookId, this.AcctpolicyID);

            List<string> itemList = new List<string>();
            itemList.Add(paraCacheKey);
            itemList.Add(ParameterObjId);
            itemList.Add(paraCacheKey + "_EMPTY");

            var service = new BusinessDataService();
            service.ClearCache("Para_Cache_SystemParameterRegion"
                , this.Ctx.GetDBCacheKey()
                , itemList);

            if (StringUtils.EqualsIgnoreCase(this.BusinessInfo.GetForm().Id, "BOS_PlatformConfig"))
            {
                CacheUtil.ClearCache(this.Ctx.DBId, "LimitPolicy");
            }
         
        }

        /// <summary>
        /// Queues one parameter-change request holding the new object, plus the stored object for a
        /// modify, tagged with a fresh batch guid that is also written to the confirm table. For an
        /// add the previous object stays null.
        /// </summary>
        private void AddParaDataLog(DynamicObject obj, string formId, string parameterObjId, long orgId, long acctBookId, bool isNew)
        {
            //批次guid；用户确定批次日志保存是否成功
            string batchGuid = Guid.NewGuid().ToString();

            //数据操作类型
            DataOperateType dataOperateType = isNew ? DataOperateType.Add : DataOperateType.Modify;
            //先保存到临时表，等待事务执行成功后，删除;
            AddTransactionConfirmTask(batchGuid);

            //加载原始数据,不缓存
            DynamicObject previewObj = null;
            if (!isNew)
            {
                var sysParaSrv = new SystemParameterService();
                previewObj = sysParaSrv.LoadWithNoCache(this.Ctx, orgId, acctBookId, parameterObjId);
            }

            //请求服务
            IDispatcherRequestService requestService = ApmServiceHelper.GetRequestServiceInst();
            IDbInfo iDbInfo = this.Ctx.DBClientInfo;
            DispatcherParameterChangeRequest request = new DispatcherParameterChangeRequest(iDbInfo)
            {
                ParaChangeEntity =
                {
                    CurrentObject = obj,
                    PreviewObject = previewObj,
                    BatchGuid = batchGuid,
                    FormId = formId,
                    OperateType = dataOperateType,
                    IsNew = isNew,
                    OrgnazationId = orgId,
                    AccountBookId = acctBookId
                }
            };

            List<IDispatcherRequest> batchRequests = new List<IDispatcherRequest> {
                request                
            };
            // The request is sent asynchronously, so the save does not wait for the log to be
            // processed.
            requestService.SendAsync(batchRequests);
        }

        private void AddTransactionConfirmTask(string guid)
        {
            string tableName = CONFIRM_TRAN_TABLE;
            string strSql = string.Format("INSERT INTO {0} (FID) VALUES (@FID)", tableName);
            List<SqlParam> parameters = new List<SqlParam> {
                  new SqlParam("@FID", KDDbType.AnsiString, guid)
              };
            DBUtils.Execute(Ctx, strSql, parameters);
        }

        /// <summary>
        /// Joins the four keys with '$'; for example parameter id P, org 100, book 0 and policy 0
        /// give P$100$0$0. ClearParaCache removes entries under this key, so a cached entry only
        /// matches when its key is built the same way.
        /// </summary>
        public static string GetParameterCacheKey(string parameterObjId, long orgId, long acctBookId, long acctpolicyID)
        {
            return string.Concat(parameterObjId, "$", orgId, "$", acctBookId, "$", acctpolicyID);
        }

        /// <summary>
        /// Each field with a dynamic property contributes its own checks, built with an empty
        /// case-insensitive bill-type control map so no bill-type overrides apply. Entities whose
        /// EntityType is 1 add their own validators, and the base validators are added last.
        /// </summary>
        protected override void AddValidators(List<AbstractValidator> validators)
        {
            //添加字段本身自带的必录检查和业务规则检查
            var fields = this.BusinessInfo.GetFieldList();
            foreach (var field in fields)
            {
                if (field.DynamicProperty == null)
                {
                    continue;
                }
                List<AbstractValidator> fieldValidators = BuildFieldValidation(field, new Dictionary<string, BillTypeFieldControl>(StringComparer.InvariantCultureIgnoreCase));
                validators.AddRange(fieldValidators);
            }

            //添加实体上本身的检查:新增BD标识的实体(Detail)
            int cnt = this.BusinessInfo.GetEntryCount();
            for (int i = 0; i < cnt; ++i)
            {
                Entity entity = this.BusinessInfo.GetEntity(i);
                if (entity != null && entity.EntityType == 1)
                {
                    validators.AddRange(entity.GetValidators());
                }
            }

            //Add Save Plugin
            base.AddValidators(validators);
        }
    }
}
