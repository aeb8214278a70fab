/*
 * Carries out the save half of a split. Before the normal operation flow it gives every entity a
 * primary key and a master id. For each split-quantity field of the form, it then runs the
 * follow-up form business services that a subclass supplies, and finally writes the resulting head
 * entities to the database. The overridden CallOperatinTransaction routes the entities through
 * RunBusinessService before the base operation continues, and ExecuteOperatinTransaction saves
 * them and commits any open ORM transaction. Each service's push class is resolved by name and
 * created by reflection, and it is applied to the rows of its loop entity, skipping rows whose
 * split quantity is zero.
 */
namespace Kingdee.BOS.App.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Metadata.ElementMetadata;
    using Kingdee.BOS.Core.Bill;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.DynamicForm.Operation;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.App.Core.PlugInProxy;

    /// <summary>
    /// 拆分操作服务：拆分后按拆分数量字段执行单据方案功能类型的后续操作，再保存数据。
    /// </summary>
    public class DisaMergeService : AbstractOprerationService
    {
        /// <summary>
        /// 持久化聚合根对象前的预处理，子类可按需重写
        /// </summary>
        /// <param name="objs">聚合根集合</param>
        protected virtual void BeforeExecuteOperatinTransaction(DynamicObject[] objs)
        {

        }

        /// <summary>
        /// 持久化聚合根对象到数据库。
        /// </summary>
        /// <param name="objs">聚合根集合</param>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            // The subclass hook runs first so that any changes it makes to the aggregates are
            // included in the save.
            BeforeExecuteOperatinTransaction(objs);

            BusinessDataWriter dataWriter = new BusinessDataWriter(this.Context);
            dataWriter.Save(objs);

            // _ormTran may be null, in which case nothing is committed here; otherwise its queued
            // SQL tasks are committed right after the save.
            if (this._ormTran != null)   //如果有事务则提交
                this._ormTran.CommitSqlTask();
        }

        /// <summary>
        /// 构造方法(公共，便于被创建实例)
        /// </summary>
        /// <param name="ctx"></param>
        public DisaMergeService(Kingdee.BOS.Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Supplies the form business services to run for one split-quantity field. This version
        /// returns null, so RunBusinessService skips every field unless a subclass overrides it; an
        /// empty list is skipped the same way.
        /// </summary>
        protected virtual List<FormBusinessService> GetFormBusinessServiceByDisaField(DisassemblyQtyField DisassemblyField)
        {

            return null;
        }

        /// <summary>
        /// 子类可按需重写此方法
        /// </summary>
        public override IOperationResult Excute(DynamicObject[] dataEntities)
        {
            // The first entity's type is used for the whole batch, so all entities are expected to
            // share one type and the array must hold at least one entity. Keys are assigned before
            // SetMasterID because that method copies the primary key into the master id.
            var dynamicObjectType = dataEntities[0].DynamicObjectType;
            SequenceReader sequeneceReader = new SequenceReader(this.Context);
            sequeneceReader.AutoSetPrimaryKey(dataEntities, dynamicObjectType);

            SetMasterID(dataEntities);
            return base.Excute(dataEntities);
        }
        /// <summary>
        /// 要执行的操作方案
        /// </summary>        
        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            // Business services may change entities in place; the array handed on is rebuilt from
            // the head rows of the parsed set rather than taken from the incoming array.
            List<DynamicObject> listData = RunBusinessService(objs.ToList());

            base.CallOperatinTransaction(listData.ToArray());//执行父类方法
        }

        /// <summary>
        /// 操作前要保证FMasterId的值必须存在
        /// </summary>
        /// <param name="dataEntities"></param>
        private void SetMasterID(DynamicObject[] dataEntities)
        {
            // For each entity, only the first property named like the master id constant is
            // inspected. A value that is null, blank or the text "0" is replaced with the entity's
            // primary key, so a new entity with key 1001 and master id 0 ends with master id 1001.
            // Non-zero values are left untouched.
            foreach (DynamicObject dynamicObject in dataEntities)
            {
                DynamicProperty dynamicPrimaryKey = dynamicObject.DynamicObjectType.PrimaryKey;
                foreach (var item in dynamicObject.DynamicObjectType.Properties)
                {
                    if (item.Name == FormConst.MASTER_ID)
                    {
                        if (item.GetValue(dynamicObject) == null || string.IsNullOrWhiteSpace(item.GetValue(dynamicObject).ToString()) || item.GetValue(dynamicObject).ToString() == "0")
                        {

                            item.SetValue(dynamicObject, dynamicPrimaryKey.GetValue(dynamicObject));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the entities into an extended set once and loads every service type and the
        /// function library once. Then, for each split-quantity field, it runs that field's
        /// services against a model proxy that is created for the field and disposed afterwards.
        /// </summary>
        protected List<DynamicObject> RunBusinessService(List<DynamicObject> lstDataEntitys)
        {
            ExtendedDataEntitySet extendedEntitys = new ExtendedDataEntitySet();
            extendedEntitys.Parse(lstDataEntitys, this.BusinessInfo);

            var disaFields = (from p in BusinessInfo.GetFieldList()
                              where p.ElementType == (int)MetaDataType.DisassemblyQtyField
                              select p).ToList();

            var allFormBusiness = GetAllFormBusiness(Context);

            var service = new FunctionService();
            var flib = service.GetFunctionLib(this.Context);
            foreach (var disaField in disaFields)
            {
                var disassemblyField = disaField as DisassemblyQtyField;
                var formBusinessServices = GetFormBusinessServiceByDisaField(disassemblyField);
                if (formBusinessServices==null || formBusinessServices.Count<=0)
                {
                    continue;
                }
                // Subtracting Seq values sorts ascending, so services with Seq 3, 1 and 2 run in
                // the order 1, 2, 3.
                formBusinessServices.Sort((x, y) => x.Seq - y.Seq);

                using (var model = DynamicFormModelHelper.CreateModelProxy(this.Context, BusinessInfo))
                {
                    foreach (var formBusinessService in formBusinessServices)
                    {
                        // The function library is cached on each service so that
                        // ExecuteFormBusinessService can read it instead of loading it again.
                        formBusinessService.SetCacheData("FunctionManage", flib);
                        // A service whose push class cannot be resolved or created is skipped
                        // without stopping the remaining services.
                        IPushFormBusinessService executeService = this.GetExecuteService(Context, allFormBusiness, formBusinessService);
                        if (executeService == null)
                        {
                            continue;
                        }
                        ExecuteFormBusinessService(Context, this.BusinessInfo, extendedEntitys, model, formBusinessService, executeService, disaField);
                    }
                }
            }
            // Only the data entities of the head entity are returned to the caller.
            return extendedEntitys.FindByEntityKey("FBillHead").Select(p => p.DataEntity).ToList<DynamicObject>(); //返回结果
        }


        /// <summary>
        /// Runs one service against the rows of the entity it loops over; when that entity has no
        /// rows, it does nothing.
        /// </summary>
        private void ExecuteFormBusinessService(Context ctx, BusinessInfo info, ExtendedDataEntitySet set, IDynamicFormModel model, FormBusinessService service, IPushFormBusinessService executeService, Field field)
        {
            Entity loopEntity = executeService.GetLoopEntity(info, service);
            ExtendedDataEntity[] rows = set.FindByEntityKey(loopEntity.Key);
            if (rows == null || rows.Length == 0)
            {
                return;
            }
            // When the cache entry is missing, the function library is loaded here and stored on
            // the service for later calls.
            FunctionManage flib;
            if (!service.TryGetCacheData<FunctionManage>("FunctionManage", out flib))
            {
                var functionService = new FunctionService();
                flib = functionService.GetFunctionLib(ctx);
                service.SetCacheData("FunctionManage", flib);
            }
            PushBusinessServiceArgs pushArgs = new PushBusinessServiceArgs(ctx, info, set, loopEntity, service, flib);
            pushArgs.Option = Kingdee.BOS.Orm.OperateOption.Create();
            pushArgs.Model = model;
            pushArgs.DynamicRowModel = new Kingdee.BOS.Core.DependencyRules.RowModel.DynamicRowModel(loopEntity.Key, model);

            // A batch service is called once with the first row as the current entity, so only
            // that row's split quantity and the service expression decide whether the whole batch
            // runs. Otherwise each row is checked and acted on separately.
            if (executeService.RequestBatchProcess)
            {
                pushArgs.DataEntity = rows[0];
                //判断数据是否需要执行后续服务类型操作
                var IsNeedExecute = ExecuteBusinessServiceOrNot(pushArgs.DataEntity, field);
                if (IsNeedExecute && executeService.ValidateExpression(pushArgs))
                {
                    executeService.DoActionBatch(pushArgs);
                }
            }
            else
            {
                for (int i = 0; i < rows.Length; i++)
                {
                    pushArgs.DataEntity = rows[i];
                    //判断数据是否需要执行后续服务类型操作
                    var IsNeedExecute = ExecuteBusinessServiceOrNot(pushArgs.DataEntity, field);
                    // A row is acted on only when its split quantity is not zero and the service
                    // expression holds for it.
                    if (IsNeedExecute && executeService.ValidateExpression(pushArgs))
                    {
                        executeService.DoAction(pushArgs);
                    }
                }
            }
        }

        /// <summary>
        /// 获取执行的服务
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="allServiceType"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        private IPushFormBusinessService GetExecuteService(Context ctx, List<FormBusinessServiceType> allServiceType, FormBusinessService service)
        {
            // A service with no push class name takes it from the service type whose Id equals its
            // ActionId. The value is written back onto the service object, so later lookups reuse
            // it.
            if (string.IsNullOrEmpty(service.PushClassName))
            {
                var serviceType = allServiceType.Find(p => p.Id.Equals(service.ActionId));
                if (serviceType != null)
                {
                    service.PushClassName = serviceType.PushClassName;
                }
            }
            if (!string.IsNullOrWhiteSpace(service.PushClassName))
            {
                // An unresolvable class name is logged and yields null, which the caller treats as
                // a reason to skip the service.
                var pushClass = TypesContainer.GetOrRegister(service.PushClassName);
                if (pushClass == null)
                {
                    Logger.Info("DisaMergeService", string.Format(ResManager.LoadKDString("创建拆分执行服务失败，服务名：{0}", "002002000003408", SubSystemType.BOS), service.PushClassName));
                    return null;
                }
                // The created type must derive from AbstractPushBusinessService. Its non-public
                // SetContext is invoked by reflection with the context and a fresh
                // ConvertOperationResult; if that method is not found, the service is returned
                // without the call.
                AbstractPushBusinessService executeService = (AbstractPushBusinessService)Activator.CreateInstance(pushClass);
                var methodInfo = typeof(AbstractPushBusinessService).GetMethod("SetContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(executeService, new object[] { ctx, new ConvertOperationResult() });
                }

                return executeService;
            }
            return null;
        }

        /// <summary>
        /// 获取所有单据方案功能类型
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private List<FormBusinessServiceType> GetAllFormBusiness(Context ctx)
        {
            // Loads every row of the service type form with no field selection or filter and wraps
            // each row as a FormBusinessServiceType; RunBusinessService calls this once per run.
            List<FormBusinessServiceType> serviceTypes = new List<FormBusinessServiceType>();
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObject[] typeObjects = dataReader.Load("BOS_FormBusinessServiceType", (List<SelectorItemInfo>)null, (OQLFilter)null);
            foreach (DynamicObject typeObject in typeObjects)
            {
                FormBusinessServiceType serviceType = new FormBusinessServiceType(typeObject);
                serviceTypes.Add(serviceType);
            }
            return serviceTypes;
        }

        /// <summary>
        /// Returns false only when the row's type has a property named after the split field and
        /// its value converts to decimal zero; a missing property or a null value means the service
        /// runs. For example, a row with split quantity 0 is skipped, while entry rows that lack a
        /// head field's property still run.
        /// </summary>
        private bool ExecuteBusinessServiceOrNot(ExtendedDataEntity dataEntity, Field pushServiceBindField)
        {
            bool runServices = true;
            if (dataEntity.DataEntity.DynamicObjectType != null && dataEntity.DataEntity.DynamicObjectType.Properties.ContainsKey(pushServiceBindField.PropertyName))
            {
                var splitValue = dataEntity.DataEntity[pushServiceBindField.PropertyName];
                if (splitValue != null && Convert.ToDecimal(splitValue) == 0)
                {
                    runServices = false;
                }
            }
            return runServices;
        }
    }
}
