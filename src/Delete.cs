/*
 * Deletes business records together with their attachments, reserve data and business-flow
 * tracking. Initialization registers a tree-model plugin for tree forms and a workflow plugin when
 * that type resolves. Validators and prepared fields gain extra entries for forms whose
 * ElementType equals FlexEntityElementType. Before the transaction, DeleteConvertData runs the
 * tracker's delete and keeps its ReserveContext. The transaction then applies that context,
 * removes attachments and deletes the entities in batches, clearing caches for flex forms. After a
 * successful Excute, ComputeRepairNo runs on the deleted entities.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 删除基类
    /// </summary>
    internal class Delete : AbstractOprerationService
    {
        #region 字段
        /// <summary>
        /// This ElementType value switches on the flex handling in PreparePropertys, AddValidators
        /// and ClearCache.
        /// </summary>
        private const int FlexEntityElementType = 400;

        /// <summary>
        /// Written by DeleteConvertData before the transaction and read by ExecuteReserveServer
        /// inside it; null means there is no reserve work.
        /// </summary>
        private ReserveContext _reserveContext;
        #endregion

        #region 属性
        /// <summary>
        /// 上下文
        /// </summary>
        public Delete(Kingdee.BOS.Context ctx) : base(ctx)
        {
        }
        #endregion

        #region
        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formid"></param>
        /// <param name="interIds"></param>
        private void DelAttachement(Kingdee.BOS.Context ctx, string formid, object[] interIds)
        {
            // 不存在附件管理操作
            if (this.BusinessInfo.GetForm().GetOperation("AttachmentMgr") == null)
            {
                // Forms without the AttachmentMgr operation are skipped and the database is not
                // touched.
                return;
            }
            List<SqlParam> listParam = new List<SqlParam>();

            // Both statements share this parameter list, so the FINTERID parameter built here
            // serves the thumbnail delete and the attachment delete alike.
            string filterInterIdSql = this.GetFilterInterIdSql(listParam, interIds);
            listParam.Add(new SqlParam("@FBILLTYPE", KDDbType.String, formid));
            // 简单附件临时，不需要删除缩略图
            string delSql = $@"DELETE T_BAS_Thumbnail WHERE FTHUMBNAILID IN (
  SELECT FTHUMBNAILID FROM T_BAS_Attachment WHERE FFILESTORAGE = 0 AND FBILLTYPE=@FBILLTYPE AND {filterInterIdSql})";

            // Thumbnails are deleted first because their ids are found through T_BAS_Attachment.
            // Deleting the attachments first would leave that subquery empty.
            List<SqlObject> sqlList = new List<SqlObject>();
            sqlList.Add(new SqlObject(delSql, listParam));
            delSql = string.Format("DELETE T_BAS_ATTACHMENT WHERE FBILLTYPE=@FBILLTYPE AND {0}", filterInterIdSql);
            sqlList.Add(new SqlObject(delSql, listParam));
            // 已经是批量操作，直接执行
            DBUtils.ExecuteBatch(ctx, sqlList);
        }

        /// <summary>
        /// 获取Bos业务实体内部标识的where条件
        /// </summary>
        /// <param name="listParams"></param>
        /// <param name="interIds"></param>
        /// <returns></returns>
        private string GetFilterInterIdSql(List<SqlParam> listParams, object[] interIds)
        {
            // The condition depends on the id count: none gives a comparison with no parameter,
            // one id gives a scalar parameter, up to 20 ids give an inline literal list, and more
            // give a table-valued parameter.
            string filter;
            if (interIds == null || interIds.Length <= 0)
            {
                filter = "FINTERID = ''";
            }
            else if (interIds.Length == 1)
            {
                filter = "FINTERID = @FINTERID";
                listParams.Add(new SqlParam("@FINTERID", KDDbType.String, interIds[0]));
            }
            else if (interIds.Length <= 20)
            {
                // Quotes inside each literal are doubled, so the ids a and b'c give FINTERID IN
                // ('a','b''c'). This branch adds no parameter.
                filter = $"FINTERID IN ('{string.Join("','", interIds.Select(a => ObjectUtils.GetString(a).Replace("'", "''")))}')";
            }
            else
            {
                // Above 20 ids, GetSqlWithCardinality builds the IN clause over the @FINTERID
                // string array that is added next.
                filter = $"FINTERID IN {StringUtils.GetSqlWithCardinality(interIds.Length, "@FINTERID", 3, true)}";
                listParams.Add(new SqlParam("@FINTERID", KDDbType.udt_nvarchartable, interIds.Select(a => ObjectUtils.GetString(a)).ToArray()));
            }
            return filter;
        }

        /// <summary>
        ///  执行删除
        /// </summary>
        public override IOperationResult Excute(object[] ids)
        {
            // ComputeRepairNo runs on base.DataEntities only when the whole base operation reports
            // success.
            IOperationResult result = base.Excute(ids);
            if (result.IsSuccess == true)
            {
                this.ComputeRepairNo(base.DataEntities);
            }
            return result;
        }

        /// <summary>
        /// 注册插件
        /// </summary>
        /// <param name="info"></param>
        public override void Initialize(BusinessInfo info, string operation, OperateOption option = null)
        {
            base.Initialize(info, operation, option);

            // Tree-model forms get a delete plugin, registered before the workflow plugin. Each
            // plugin receives the context, business info, operation and option before it is
            // registered.
            if (base.BusinessInfo.GetForm().UseTreeModel)
            {
                TreeModelDeletePlugIn plugIn = new TreeModelDeletePlugIn();
                plugIn.SetContext(base.Context, this.BusinessInfo, this.FormOperation, this.Option);
                base.PlugInProxy.RegisterPlugIn(plugIn);
            }

            this.RegisterWorkflowPlugIn();
        }

        /// <summary>
        /// 准备属性
        /// </summary>
        /// <param name="fieldKeys"></param>
        protected override void PreparePropertys(List<string> fieldKeys)
        {
            // Flex forms need the use-org field loaded. Its key defaults to FUSEORGID when
            // UseOrgFieldKey is blank. It is added only if the form defines that field and the
            // list does not already hold it.
            if (this.BusinessInfo.GetForm().ElementType == FlexEntityElementType)
            {
                string key = ObjectUtils.IsNullOrEmptyOrWhiteSpace(BusinessInfo.GetForm().UseOrgFieldKey) ? "FUSEORGID" : BusinessInfo.GetForm().UseOrgFieldKey;
                if (!fieldKeys.Contains(key) && BusinessInfo.GetField(key) != null)
                {
                    fieldKeys.Add(key);
                }
            }
            base.PreparePropertys(fieldKeys);

            // Tracker field keys are added to the same list after the base preparation has run.
            BusinessFlowTrackerApply trackerApply = new BusinessFlowTrackerApply(base.Context, this.BusinessInfo, this.Option);
            trackerApply.PreparePropertys(this.FormOperation, fieldKeys);
        }

        /// <summary>
        /// 添加验证器
        /// </summary>
        /// <param name="validators"></param>
        protected override void AddValidators(List<AbstractValidator> validators)
        {
            // Push validation is added first, then the flex validator bound to the first entity's
            // key, then the base validators.
            IsPushValidation validation = new IsPushValidation();
            validators.Add(validation.CreateValidator());
            if (this.BusinessInfo.GetForm().ElementType == FlexEntityElementType)
            {
                FlexDeleteValidator vali = new FlexDeleteValidator();
                vali.EntityKey = this.BusinessInfo.Entrys[0].Key;
                validators.Add(vali);
            }
            base.AddValidators(validators);
        }

        protected override void BeforeInvokeFormBusiness(DynamicObject[] objs)
        {
            // Runs the tracker delete and captures the reserve context that the transaction step
            // later applies.
            this.DeleteConvertData(objs);
        }

        /// <summary>
        /// 执行删除操作
        /// </summary>
        /// <param name="objs"></param>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // Reserve processing comes before the deletes. It does nothing when DeleteConvertData
            // left no reserve context or no sheets.
            ExecuteReserveServer();
            // The ids come from each object's Id property and feed both the attachment removal and
            // the entity delete.
            object[] ids = objs.Select(p => p["Id"]).ToArray();

            DelAttachement(Context, BusinessInfo.GetForm().Id, ids);

            DeleteDataEntitys(ids, BusinessInfo.GetDynamicObjectType());
        }

        /// <summary>
        /// 业务流程跟踪--删除操作
        /// </summary>
        /// <param name="objs"></param>
        private void DeleteConvertData(DynamicObject[] objs)
        {
            // Uses the sub-business info when one is set, otherwise the form's own business info.
            BusinessFlowTrackerApply convertApply = new BusinessFlowTrackerApply(base.Context, _subBusinessInfo ?? this.BusinessInfo, this.Option);
            convertApply.IsReleaseAfterOperation = true;
            convertApply.NetWorkCtrlResults = WB_NetWorkCtrlResults;
            if (BFNetworkCtrlRequest == null)
            {
                // Created on first use and stored on the instance, so the tracker and the
                // operation share one network-control request.
                BFNetworkCtrlRequest = new BFNetworkCtrlRequest();
            }
            convertApply.BFNetworkCtrlRequest = this.BFNetworkCtrlRequest;
            convertApply.Delete(objs, "Delete");
            _reserveContext = convertApply.ReserveContext;
        }

        /// <summary>
        /// 执行预留处理(删除)
        /// </summary>
        private void ExecuteReserveServer()
        {
            if (_reserveContext == null || _reserveContext.Sheets == null)
            {
                return;
            }
            ReserveApply apply = new ReserveApply(Context, _reserveContext);
            apply.Execute();

        }

        /// <summary>
        /// 删除数据实体
        /// </summary>
        /// <param name="objID">需要删除的id数组</param>
        /// <param name="dynamicObjectType"></param>
        public void DeleteDataEntitys(object[] objID, DynamicObjectType dynamicObjectType)
        {
            // 考虑到锁的问题，此处直接写库，可以提高整体效率
            IDbDriver dataBase = new OLEDbDriver(Context);
            // Deletes through a data manager on a new OLE DB driver with a batch size of 2000,
            // then clears the caches for the same ids.
            IDataManager manager = DataManagerUtils.GetDataManager(dynamicObjectType, dataBase, null);
            OperateOption option = OperateOption.Create();

            // 明确指定批量的数量
            option.SetVariableValue("BatchSize", 2000);
            manager.Delete(objID, null, option);

            this.ClearCache(dynamicObjectType, objID);
        }

        /// <summary>
        /// 清除实体缓存
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oids"></param>
        private void ClearCache(Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType dt, IEnumerable<object> oids)
        {
            // 快速基础资料 清除缓存
            if (this.BusinessInfo.GetForm().ElementType == FlexEntityElementType)
            {
                // Cache removal happens only for flex forms. Null ids are skipped, and the removal
                // call is made only when at least one id remains.
                using (DataEntityCacheManager cm = new DataEntityCacheManager(this.Context, dt))
                {
                    List<string> ids = new List<string>();
                    foreach (var item in oids)
                    {
                        if (item != null)
                        {
                            ids.Add(item.ToString());
                        }
                    }
                    if (ids.Count > 0)
                    {
                        cm.RemoveCacheByPrimaryKeys(ids);
                    }
                }
                // The named cache is cleared under a key made by concatenating the database id and
                // the form id.
                CacheUtil.ClearRCache(this.Context.DBId + this.BusinessInfo.GetForm().Id, "BOS_QuickBaseDataCache");

            }
        }

        /// <summary>
        /// 注册工作流插件
        /// </summary>
        private void RegisterWorkflowPlugIn()
        {
            // The workflow plugin type is looked up by assembly-qualified name. When it cannot be
            // resolved, no workflow plugin is registered.
            Type pluginType = TypesContainer.GetOrRegister("Kingdee.BOS.Workflow.App.Core.PlugIn.WorkflowDeletePlugIn,Kingdee.BOS.Workflow.App.Core");
            if (pluginType == null)
            {
                return;
            }

            // The instance is created by reflection and cast to the plugin base type. It then gets
            // the same context as the tree plugin before registration.
            AbstractOperationServicePlugIn plugIn = (AbstractOperationServicePlugIn)Activator.CreateInstance(pluginType);

            plugIn.SetContext(this.Context, this.BusinessInfo, this.FormOperation, this.Option);
            base.PlugInProxy.RegisterPlugIn(plugIn);
        }
        #endregion
    }
}
