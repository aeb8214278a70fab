/*
 * Runs the form business services set up for a conversion against the target bill's data. Do
 * gathers services from the policy configuration, sorted by Seq, and adds the target form's
 * enabled link-set services that are not excluded for the current rule. It then lets plug-ins see
 * the list, resolves each service to an executor class and runs it inside one shared target form
 * model. Executors act on the extended data entities of the service's loop entity, either row by
 * row or once in batch. Plug-ins are notified again after all services finish, together with the
 * entity set the services worked on.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Bill;
using System.Reflection;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 表单服务执行器([表单业务映射关系]中执行动作逻辑)
    /// </summary>
    public sealed class ExecuteFormBusinessAction : ConvertLogicalUnit<ConvertFormBusinessPolicyElement>
    {
        #region 属性

        /// <summary>
        /// 上下文
        /// </summary>
        [InputProperty]
        public Context Context
        {
            get;
            set;
        }

        /// <summary>
        /// 目标单据的业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 插件代理
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy
        {
            get;
            set;
        }

        /// <summary>
        /// 静态选项参数集合
        /// </summary>
        [InputProperty]
        public OperateOption Option
        {
            get;
            set;
        }

        /// <summary>
        /// 创建下游实体数据后执行，还是创建下游实体集合之后执行。
        /// </summary>
        [InputProperty]
        public Boolean AfterCreateLink
        {
            get;
            set;
        }

        /// <summary>
        /// 目标单据的扩展引用数据包
        /// </summary>
        [OutputProperty, InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities
        {
            // The set is marked as both input and output, so after Do the entity set the executors
            // worked on is handed back to the engine.
            get;
            set;
        }

        /// <summary>
        /// 转换规则
        /// </summary>
        [InputProperty]
        public ConvertRuleElement Rule
        {
            get;
            set;
        }

        /// <summary>
        /// 处理步骤
        /// </summary>
        [OutputProperty]
        public Int32 ExecSort
        {
            get;
            set;
        }

        /// <summary>
        /// 逻辑单元名称
        /// </summary>
        public override string Name
        {
            get
            {
                return "ExecuteFormBusinessAction";
            }
        }

        #endregion

        #region 方法

        public override void Do()
        {
            // 业务映射关系FormBusiness数组
            List<FormBusinessService> set = new List<FormBusinessService>();

            // A null configuration list only means there are no configured services; the target
            // form's services can still be added.
            if (this.Configuration.FormBusinessList != null)
            {
                set.AddRange(this.Configuration.FormBusinessList);
            }
            // Sorts ascending by Seq, so Seq 3, 1, 2 run as 1, 2, 3; the target form's services
            // are appended after this sort, so they run after these in their link-set order.
            set.Sort(delegate(FormBusinessService x, FormBusinessService y) { return x.Seq - y.Seq; });

            //业务映射关系配置(FormBusiness)
            Form tgForm = this.TargetBusinessInfo.GetForm();
            if (tgForm != null && tgForm.LinkSet != null)
            {
                List<FormBusinessService> serviceItems = tgForm.LinkSet.ConvertFormBusinessServices;
                if (serviceItems != null)
                {
                    // 控制哪个转换规则中不执行
                    foreach (FormBusinessService service in serviceItems)
                    {
                        // Disabled services are skipped before any exclusion check.
                        if (service.IsEnabled)
                        {
                            bool excluded = false;
                            if (!string.IsNullOrEmpty(service.ExcludedRuleIds))
                            {
                                // ExcludedRuleIds is a comma list and each entry is trimmed before
                                // comparison; for example "A, B" splits into "A" and " B", which
                                // trims to "B", so a rule whose Id is B skips this service.
                                string[] ruleIds = service.ExcludedRuleIds.Split(new char[] { ',' });
                                foreach (string ruleId in ruleIds)
                                {
                                    if (Rule.Id.Equals(ruleId.Trim()) == true)
                                    {
                                        excluded = true;
                                        break;
                                    }
                                }
                            }
                            if (!excluded)
                            {
                                set.Add(service);
                            }
                        }
                    }
                }
        }

            //监听【从某单据转换获取下推的映射关系】接口
            ConvertBusinessServiceEventArgs convertBusinessServiceArgs = new ConvertBusinessServiceEventArgs(Context, set, TargetBusinessInfo);
            // Plug-ins are given the assembled service list and the target business info before
            // any service runs.
            this.EventProxy.FireOnGetConvertBusinessService(convertBusinessServiceArgs);

            // Service type rows are loaded once per Do and used to find a service's executor class
            // by its ActionId.
            List<FormBusinessServiceType> allServiceType = GetAllFormBusiness(Context);

            // 函数库
            FunctionService s = new FunctionService();
            // The function library is fetched once and cached on every service, and
            // ExecuteFormBusinessService reads it from that cache.
            FunctionManage functionLib = s.GetFunctionLib(this.Context);

            // One form model over the target business info is shared by all services and is
            // disposed when the loop ends, even if a service throws.
            using (Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelProxy tgFormModel = Kingdee.BOS.App.Core.PlugInProxy.DynamicFormModelHelper.CreateModelProxy(this.Context, this.TargetBusinessInfo))
            {
                foreach (FormBusinessService service in set)
                {
                    service.SetCacheData("FunctionManage", functionLib);
                    // A service whose executor cannot be resolved is skipped.
                    IPushFormBusinessService executeService = GetExecuteService(allServiceType, service);
                    if (executeService != null)
                    {
                        ExecuteFormBusinessService(tgFormModel, service, executeService);
                    }
                }
            }

            //监听【转换完成工具】接口，以便更改结果
            AfterConvertBusinessServiceEventArgs afterConvertBusinessServiceArgs = new AfterConvertBusinessServiceEventArgs(Context, this.TargetBusinessInfo, TargetExtendedDataEntities);
            this.EventProxy.FireOnAfterConvertBusinessService(afterConvertBusinessServiceArgs);
        }

        /// <summary>
        /// 执行转换
        /// </summary>
        /// <param name="model">DynamicFormModel</param>
        /// <param name="service">FormBusiness</param>
        /// <param name="executeService">转换执行器</param>
        private void ExecuteFormBusinessService(Kingdee.BOS.Core.DynamicForm.IDynamicFormModel model, FormBusinessService service, IPushFormBusinessService executeService)
        {
            // The executor chooses which entity the service loops over; only the data entities of
            // that key are processed, and when there are none nothing runs.
            Entity entity = executeService.GetLoopEntity(TargetBusinessInfo, service);
            ExtendedDataEntity[] dataEntities = this.TargetExtendedDataEntities.FindByEntityKey(entity.Key);
            if (dataEntities == null || dataEntities.Length == 0)
            {
                return;
            }

            FunctionManage functionLib;
            // Do normally caches the library beforehand; this fallback loads and caches it when
            // that step has not happened.
            if (!service.TryGetCacheData<FunctionManage>("FunctionManage", out functionLib))
            {
                // 函数库
                FunctionService s = new FunctionService();
                functionLib = s.GetFunctionLib(this.Context);
                service.SetCacheData("FunctionManage", functionLib);
            }

            // A single args object serves every row; only DataEntity changes between calls.
            PushBusinessServiceArgs args = new PushBusinessServiceArgs(this.Context, TargetBusinessInfo, TargetExtendedDataEntities, entity, service, functionLib);
            args.Option = this.Option;
            args.Model = model;
            args.DynamicRowModel = new DynamicRowModel(entity.Key, model);

            // A batch executor is validated against the first row only and, if that passes,
            // DoActionBatch runs once; for example, with 5 rows the expression is checked on row 1
            // alone.
            if (executeService.RequestBatchProcess)
            {
                args.DataEntity = dataEntities[0];
                if (executeService.ValidateExpression(args))
                {
                    executeService.DoActionBatch(args);
                }
            }
            else
            {
                // Otherwise each row is checked and acted on separately, so a failing expression
                // skips only that row.
                for (int index = 0; index < dataEntities.Length; index++)
                {
                    args.DataEntity = dataEntities[index];
                    if (executeService.ValidateExpression(args))
                    {
                        executeService.DoAction(args);
                    }
                }
            }
        }

        /// <summary>
        /// 获指定转换动作的执行器
        /// </summary>
        /// <param name="allServiceType">全部表单服务类型</param>
        /// <param name="service">转换动作</param>
        /// <returns>转换执行器</returns>
        private IPushFormBusinessService GetExecuteService(List<FormBusinessServiceType> allServiceType, FormBusinessService service)
        {
            // A service without its own class name takes it from the service type with the same
            // ActionId, and the name is stored back on the service so later lookups skip this
            // search.
            if (string.IsNullOrEmpty(service.PushClassName))
            {
                FormBusinessServiceType type = allServiceType.Find(p => p.Id.Equals(service.ActionId));
                if (type != null)
                {
                    service.PushClassName = type.PushClassName;
                }
            }
            // A whitespace-only name passes the first check but fails this one, so no executor is
            // built.
            if (!string.IsNullOrWhiteSpace(service.PushClassName))
            {
                // TypesContainer resolves or registers the type by name; if a name cannot be
                // resolved, there is no executor.
                Type serviceType = TypesContainer.GetOrRegister(service.PushClassName);
                if (serviceType == null)
                {
                    return null;
                }

                // The type needs a public parameterless constructor; a type not derived from
                // AbstractPushBusinessService throws InvalidCastException here.
                AbstractPushBusinessService ss = (AbstractPushBusinessService)Activator.CreateInstance(serviceType);

                // SetContext is non-public, so it is found by reflection and given the context and
                // this unit's conversion result; if the method is not found, the executor is
                // returned without them.
                MethodInfo method = typeof(AbstractPushBusinessService).GetMethod("SetContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (method != null)
                {
                    method.Invoke(ss, new Object[] { Context, base.ConvertOperationResult });
                }
                return ss;
            }
            return null;
        }

        private List<FormBusinessServiceType> GetAllFormBusiness(Context ctx)
        {
            List<FormBusinessServiceType> result = new List<FormBusinessServiceType>();
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            // Loads every BOS_FormBusinessServiceType row, passing null for both other arguments,
            // and wraps each row as a FormBusinessServiceType.
            DynamicObject[] objs = dataReader.Load("BOS_FormBusinessServiceType", null, null);
            foreach (var item in objs)
            {
                FormBusinessServiceType t = new FormBusinessServiceType(item);
                result.Add(t);
            }

            return result;
        }
        #endregion
    }
}
