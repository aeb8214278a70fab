/*
 * Runs a form operation over a batch of business data packages. Initialize must be called first:
 * it resolves the operation metadata, builds the plug-in proxy from plug-ins declared in metadata
 * and plug-ins registered in the database, reads the option flags, and creates the custom app
 * business service instances. Either Excute overload then either takes the data entities as given
 * or loads them by id after preparing the needed fields, and hands control to DoExcete. DoExcete
 * validates, lets plug-ins cancel the run, calls the services that run before the transaction, and
 * runs CallOperatinTransaction once for the whole batch or once per entity. After that come the
 * result events, the services that run after the transaction, the outbound actions and the
 * operation log; shared fields such as OperationResult, _successDataEntities and the service
 * caches carry state between these steps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using OpenResult = Kingdee.BOS.Core.Interaction.OperateOptionExt;
using Kingdee.BOS.VerificationHelper.Verifiers;



namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 操作服务基类
    /// </summary>
    public abstract class AbstractOprerationService : AppServerObject
    {
        /// <summary>
        /// Stores the context in Ctx as well as passing it to the base. GetReferenceFields and the
        /// app service helpers read Ctx, while the rest of the class reads the inherited Context.
        /// </summary>
        public AbstractOprerationService(Context ctx) : base(ctx)
        {
            this.Ctx = ctx;
        }
        #region Public Property
        /// <summary>
        /// 业务上下文
        /// </summary>
        public Context Ctx
        {
            get;
            private set;
        }


        /// <summary>
        /// 业务信息
        /// </summary>
        public BusinessInfo BusinessInfo
        {
            // Initialize sets this to the full business metadata. Excute(ids) later derives
            // _subBusinessInfo from it, keeping only the fields that were prepared.
            get;
            private set;
        }

        /// <summary>
        /// 操作码
        /// </summary>
        public FormOperation FormOperation
        {
            // Initialize resolves this from the operation number. Its Parmeter decides ConvertItem
            // and StatusField, and its validations, app services and flags drive the rest of the
            // run.
            get;
            private set;
        }

        /// <summary>
        /// 数据包集合
        /// </summary>
        public DynamicObject[] DataEntities { get; protected set; }

        /// <summary>
        /// 状态转换项
        /// </summary>
        public StatusConvertItem ConvertItem { get; set; }


        /// <summary>
        /// 单据状态
        /// </summary>
        public BillStatusField StatusField { get; set; }
        /// <summary>
        /// 操作选项
        /// </summary>
        public OperateOption Option { get; private set; }
        /// <summary>
        /// 创建日期字段
        /// </summary>
        public IEnumerable<CreateDateField> CreateDateTimeFields { get; private set; }

        /// <summary>
        /// 单据编号字段
        /// </summary>
        public Field BillNoFiled { get; private set; }

        /// <summary>
        /// 操作结果
        /// </summary>
        public IOperationResult OperationResult { get; protected set; }
        /// <summary>
        /// 只针对交互，操作结果将返回的交互服务的结果
        /// 如果调用端（现在还是List和Form的操作服务UI）支持交互，则结果应固定为交互结果，
        /// 只有非交互调用者，才能用到OperationResult
        /// </summary>
        public AbstractInteractionResult InteractionResult
        {
            // Returns null when OperationResult is not an AbstractInteractionResult. The
            // interaction branches in DoExcete, CallOperatinTransaction and ClearInteractionFlag
            // read InteractionContext through this property without a null check, so they need
            // OperationResult to be of that type.
            get
            {
                //为了保证非交互调用者所保有的标准结果
                //OperationResult也如果交互后，也永远是交互的结果
                return this.OperationResult as AbstractInteractionResult;
            }
        }
        #endregion

        #region Plugin 代理

        /// <summary>
        /// 服务插件代理
        /// </summary>
        internal OperationServicePlugInProxy PlugInProxy { get; private set; }

        #endregion Plugin 代理

        /// <summary>
        /// Does the operation-specific work. CallOperation calls it inside the transaction when one
        /// is used, passing the entities left after plug-ins handled BeginOperationTransaction. It
        /// is not called when a plug-in sets CancelOperation or when that array is empty.
        /// </summary>
        protected abstract void ExecuteOperatinTransaction(DynamicObject[] objs);
        /// <summary>
        /// Holds the app business service definitions taken from the operation metadata, with
        /// forbidden entries removed. The list is sorted by Seq and may be extended by
        /// AttatchBusinessService, and every Invoke* loop walks it in this order.
        /// </summary>
        private List<FormBusinessService> _appBusinessServices = new List<FormBusinessService>();
        /// <summary>
        /// Holds every service instance created successfully, in creation order. It is used for the
        /// calls after the transaction, for rollback notification and for disposal.
        /// </summary>
        private List<IAppFormBusinessService> _cacheService = new List<IAppFormBusinessService>();
        /// <summary>
        /// Holds the same instances keyed by definition Id, compared without regard to case.
        /// Definitions whose class could not be created have no entry and are skipped by every
        /// lookup. Dictionary.Add throws if two definitions share an Id.
        /// </summary>
        private Dictionary<string, IAppFormBusinessService> _dctCacheService = new Dictionary<string, IAppFormBusinessService>(StringComparer.OrdinalIgnoreCase);
        internal Kingdee.BOS.Core.NetworkCtrl.BFNetworkCtrlRequest BFNetworkCtrlRequest { get; set; }
        /// <summary>
        /// A process-wide cache of service type metadata keyed by Context.DBId. GetAllFormBusiness
        /// fills it on first use for each database, and every instance reads the same list.
        /// </summary>
        private static ConcurrentDictionary<string, List<FormBusinessServiceType>> _cacheDctFormBusinessType=new ConcurrentDictionary<string, List<FormBusinessServiceType>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A function library shared by every instance once GetFunctionLib has loaded it. It is
        /// built from the context of whichever caller loads it first.
        /// </summary>
        private static FunctionManage _functionLib = null;
        /// <summary>
        /// Guards the lazy loading of _functionLib and of the service type cache.
        /// </summary>
        private static object _lockobject = new object();
        /// <summary>
        /// Initialize reads these rows from the option, for subclasses that work on rows selected
        /// in a list.
        /// </summary>
        protected IEnumerable<ListSelectedRow> SelectedRows { get; set; }
        /// <summary>
        /// A per-instance reference to the cached service types. It is used to fill in class names
        /// by ActionId and by AttatchBusinessService.
        /// </summary>
        private List<FormBusinessServiceType> _metaFormBusinessList;
        /// <summary>
        /// Holds the entities whose transaction call ended without an exception. DoExcete clears it
        /// at the start, and each CallOperatinTransaction call appends to it, so in per-entity mode
        /// it grows across calls.
        /// </summary>
        private List<DynamicObject> _successDataEntities;
        /// <summary>
        /// An offset read from the option in Initialize and passed to the OperationResult it
        /// creates. It stays 0 when no option is supplied.
        /// </summary>
        protected int _entityListStartIndex = 0;
        /// <summary>
        /// Initialize copies this from the option. InvokeWorkFlowCallback runs only when both this
        /// parameter and the callback below are set.
        /// </summary>
        private IInParameter _wfInParams = null;
        /// <summary>
        /// The workflow callback copied from the option. Initialize then clears the option's
        /// workflow variables, so only this instance keeps them.
        /// </summary>
        private Func<IInParameter, IOutParameter> _WfCallBackFunc = null;
        /// <summary>
        /// Plug-ins can change this in OnPrepareOperationServiceOption. When true, all entities go
        /// through one CallOperatinTransaction call; when false, each entity gets its own call.
        /// </summary>
        protected bool _surportBatchTansaction = true;
        /// <summary>
        /// When false, CallOperatinTransaction runs CallOperation without opening a transaction
        /// scope or an ORM transaction. Its starting value is the negation of the IgnoreTransaction
        /// option variable, and plug-ins may still change it.
        /// </summary>
        protected bool _supportTransaction = true;
        /// <summary>
        /// When false, SetOperateResult is skipped at both of its call sites, so no success entries
        /// are added to the result.
        /// </summary>
        protected bool _allowSetOperationResult = true;
        [Obsolete]
        protected bool isRepairBillNo = false;
        /// <summary>
        /// Network control results that DoCommitNetworkCtrl commits and then clears at the end of
        /// each CallOperatinTransaction call. This happens whether the call succeeded or threw.
        /// </summary>
        public List<NetworkCtrlResult> WB_NetWorkCtrlResults { get; set; }
        protected List<NetworkCtrlResult> StartedNetworkCtrlResults;
        /// <summary>
        /// Built in Initialize and handed to plug-ins. Its flags are copied into the fields above,
        /// except RollbackWhenValidationError, which DoExcete reads from it directly.
        /// </summary>
        protected OnPrepareOperationServiceEventArgs _operationServiceOption;
        /// <summary>
        /// Taken from the option variable NotWriteOperationLogFlag. When true, WriteLog returns
        /// without writing anything.
        /// </summary>
        private bool _notWriteOperationLogFlag;
        /// <summary>
        /// When true, ReadFieldValidators removes every ScopeValidator from the list it returns.
        /// </summary>
        protected bool _ignoreScopeValidate;
        /// <summary>
        /// The ORM transaction created inside each transaction scope in CallOperatinTransaction and
        /// committed just before the scope completes. Subclasses can reach it while
        /// ExecuteOperatinTransaction runs.
        /// </summary>
        protected IOrmTransaction _ormTran;
        /// <summary>
        /// The business info trimmed to the prepared fields when entities are loaded by id.
        /// DoExcete falls back to the full BusinessInfo when it is null. Validation, app service
        /// arguments and precondition row models all use it.
        /// </summary>
        protected BusinessInfo _subBusinessInfo;
        /// <summary>
        /// The current user's object, loaded once per instance by LoadCurrentOperater and then
        /// reused for every entity's operator field.
        /// </summary>
        private DynamicObject _operater;
        #region 公共方法
        /// <summary>
        /// 操作初始化
        /// </summary>
        /// <param name="info">业务信息</param>
        /// <param name="operation">操作码</param>
        /// <param name="option">操作选项</param>
        public virtual void Initialize(BusinessInfo info, String operation, OperateOption option = null)
        {
            // A missing option is replaced by a new one, and in that case the entity list start
            // index keeps its default of 0.
            if (option == null)
            {
                option = OperateOption.Create();
            }
            else
            {
                _entityListStartIndex = OperateOptionExt.GetEntityListStartIndex(option);
            }
            // Replaced on every Initialize, so a re-initialized instance starts with an empty
            // success list.
            _successDataEntities = new List<DynamicObject>();
            this.BusinessInfo = info;
            // Everything below reads FormOperation, so this lookup by operation number has to come
            // first.
            FormOperation = info.GetForm().GetOperation(operation);
            this.Option = option;
            this.SelectedRows = option.GetBillOperationSelectedRows();
            _ignoreScopeValidate = OperateOptionUtils.GetIgnoreScopeValidateFlag(option);

            // Only operations that change status carry a StatusConvertItem as their parameter. For
            // those, StatusField is the bill status field named by ConvertStatusKey; otherwise
            // both stay null and every status step in this class is skipped.
            ConvertItem = FormOperation.Parmeter as StatusConvertItem;
            if (ConvertItem != null)
            {
                StatusField = (BillStatusField)BusinessInfo.GetField(ConvertItem.ConvertStatusKey);
            }
            BillNoFiled = BusinessInfo.GetBillNoField();
            // Plug-ins declared in metadata make up the list, and plug-ins registered in
            // T_META_OPERATESERVICEPLUGIN are appended after them.
            List<AbstractOperationServicePlugIn> lstPlugInServices=FormOperation.CreateServicePlugIns(Context, this.BusinessInfo);

            List<AbstractOperationServicePlugIn> _lstDyPlugInService = GetDynamicServicePlugIn(operation);

            if (!ListUtils.IsEmpty(_lstDyPlugInService))
            {
                lstPlugInServices.AddRange(_lstDyPlugInService);
            }
            // Each plug-in receives its context before the proxy is built, because the prepare
            // event fired further down already calls into the plug-ins.
            foreach (AbstractOperationServicePlugIn plugIn in lstPlugInServices)
            {
                plugIn.SetContext(Context, this.BusinessInfo, this.FormOperation, this.Option);
            }
            //获取当前业务对象的所有创建日期类型字段
            CreateDateTimeFields = DataManagerUtils.ToArray<CreateDateField>(BusinessInfo.GetFieldList().Where(p => p is CreateDateField));
            // When ApmConfig.IsOpenApm is true, the proxy is created through ApmProxyHelper.
            // Otherwise a plain proxy is built over the same plug-in list.
            if (Kingdee.BOS.Apm.ApmConfig.IsOpenApm())
            {
                this.PlugInProxy = Kingdee.BOS.Apm.ApmProxyHelper.CreateProxy<OperationServicePlugInProxy>(typeof(OperationServicePlugInProxy), lstPlugInServices);
            }
            else
            {
                this.PlugInProxy = new OperationServicePlugInProxy(lstPlugInServices);
            }
            // The starting flags come from the option. IgnoreTransaction=true turns transactions
            // off, and RollbackWhenValidationError is set only when the option says true. Plug-ins
            // may change any flag before the values are copied into fields.
            _operationServiceOption = new OnPrepareOperationServiceEventArgs(Context);
            bool isSignTransaction;
            Option.TryGetVariableValue("IgnoreTransaction", out isSignTransaction);
            _operationServiceOption.SupportTransaction = !isSignTransaction;
            bool blRollbackWhenValidationError = false;
            Option.TryGetVariableValue<bool>("RollbackWhenValidationError", out blRollbackWhenValidationError);
            if (blRollbackWhenValidationError)
            {
                this._operationServiceOption.RollbackWhenValidationError = blRollbackWhenValidationError;
            }
            Option.TryGetVariableValue("NotWriteOperationLogFlag", out _notWriteOperationLogFlag);
            // Fired before the flags are copied into fields, so whatever a plug-in sets here
            // applies to this run.
            this.PlugInProxy.FireOnPrepareOperationServiceOption(_operationServiceOption);
            _surportBatchTansaction = _operationServiceOption.SurportBatchTransaction;
            _supportTransaction = _operationServiceOption.SupportTransaction;
            _allowSetOperationResult = _operationServiceOption.AllowSetOperationResult;
            // 直接在已存在的单据界面执行的工作流审批操作，无任何插件的情况下，通过传递流程相关参数值解决。
            _wfInParams = option.GetWfFuncInParameter();
            _WfCallBackFunc = option.WfCallBackFunc;
            // Clears the workflow variables on the shared option after they have been copied, so
            // only this instance holds them.
            option.ClearWfFuncVariable();

            // Runs last because it needs FormOperation and the metadata loaded above. It fills the
            // service caches that both Excute overloads use.
            CreateAppBusinessServiceInstance();
        }

        /// <summary>
        /// Loads extra service plug-ins registered in the database for this form and operation
        /// number. Each row's class name is resolved through TypesContainer and instantiated
        /// through ApmProxyHelper. A blank name, an unresolvable type, a null instance or an
        /// exception is written to that row's FERRORMESSAGE and the row is skipped. One bad
        /// registration therefore removes only its own plug-in and does not stop the operation.
        /// </summary>
        private List<AbstractOperationServicePlugIn> GetDynamicServicePlugIn(string operation)
        {
            //1、读取动态插件
            List<AbstractOperationServicePlugIn> _lstPlugIn = new List<AbstractOperationServicePlugIn>();

            // The table name is formatted in as a constant, while the form id and operation number
            // are passed as SQL parameters.
            string strSql = String.Format("SELECT FID,FPLUGINCLASS FROM {0} WHERE FFORMID=@FFORMID AND FOPERATENUMBER=@FOPERATENUMBER", "T_META_OPERATESERVICEPLUGIN");
            List<SqlParam> parameter = new List<SqlParam>();
            parameter.Add(new SqlParam("@FFORMID", KDDbType.String, BusinessInfo.GetForm().Id));
            parameter.Add(new SqlParam("@FOPERATENUMBER", KDDbType.String, operation));

            // Only the first table of the returned data set is read.
            DataTable _dataTable = DBUtils.ExecuteDataSet(this.Context, strSql, parameter).Tables[0];

            foreach (DataRow item in _dataTable.Rows)
            {
                string sPluginClassDisplayInfo = Convert.ToString(item["FPLUGINCLASS"]);
                int entryId = Convert.ToInt32(item["FID"]);
                if (string.IsNullOrWhiteSpace(sPluginClassDisplayInfo))
                {
                    RecodePlugInErrorMsg(entryId, ResManager.LoadKDString("插件类型名称不能为空！", "002002000004238", SubSystemType.FORM));
                    continue;
                }
                try
                {
                    Type pluginType = TypesContainer.GetOrRegister(sPluginClassDisplayInfo);
                    if (pluginType == null)
                    {
                        string sPluginClassDisplayInfoFail = string.Format(ResManager.LoadKDString("{0}类型反射失败，请检查插件类名称是否正确！", "002002000004234", SubSystemType.FORM), sPluginClassDisplayInfo);
                        RecodePlugInErrorMsg(entryId, sPluginClassDisplayInfoFail);
                        continue;
                    }
                    // The proxy helper is used here even when monitoring is off. A null result is
                    // recorded as not being a valid service plug-in type.
                    AbstractOperationServicePlugIn _plugInService = Kingdee.BOS.Apm.ApmProxyHelper.CreateProxy<AbstractOperationServicePlugIn>(pluginType);
                    if (_plugInService != null)
                    {
                        _lstPlugIn.Add(_plugInService);
                        continue;
                    }
                    else
                    {
                        string sPluginClassErrorDisplayInfo = string.Format(ResManager.LoadKDString("{0}不是正确的服务插件类型！", "002002000004235", SubSystemType.FORM), sPluginClassDisplayInfo);
                        RecodePlugInErrorMsg(entryId, sPluginClassErrorDisplayInfo);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    // Stores the full exception text, including the stack trace, on the failing
                    // row.
                    RecodePlugInErrorMsg(entryId, e.ToString());
                    continue;
                }
            }

            return _lstPlugIn;
        }

        /// <summary>
        /// Overwrites the error message of the registration row with the given FID. Several
        /// failures for the same row keep only the last message.
        /// </summary>
        private void RecodePlugInErrorMsg(int entryId, string errorMsg)
        {
            string strSql = String.Format("UPDATE {0} SET FERRORMESSAGE=@FERRORMESSAGE WHERE FID=@FID"
                     , "T_META_OPERATESERVICEPLUGIN");

            List<SqlParam> parameter = new List<SqlParam>();

            parameter.Add(new SqlParam("@FERRORMESSAGE", KDDbType.String, errorMsg));
            parameter.Add(new SqlParam("@FID", KDDbType.Int32, entryId));

            DBUtils.Execute(Context, strSql, parameter);
        }

        /// <summary>
        /// Builds the ordered list of service definitions and their instances. It takes the result
        /// of CreateCopy on the operation's list, drops forbidden entries, and loads the service
        /// type metadata once per instance. It then sorts by Seq, lets AttatchBusinessService add a
        /// dependent service, and creates one instance per definition.
        /// </summary>
        private void CreateAppBusinessServiceInstance()
        {
            // A null result, or a result that is not a List<FormBusinessService>, leaves an empty
            // list, so no services run.
            this._appBusinessServices = (FormOperation.AppBusinessService.CreateCopy() as List<FormBusinessService>);
            if (this._appBusinessServices == null)
            {
                this._appBusinessServices = new List<FormBusinessService>();
            }
            else
            {
                this._appBusinessServices = this._appBusinessServices.Where(f => !f.IsForbidden).ToList();
            }
            if (this._metaFormBusinessList == null)
            {
                this._metaFormBusinessList = this.GetAllFormBusiness(Context);
            }
            if (this._appBusinessServices.Count > 0)
            {
                // Compares by subtraction: Seq 3 against Seq 7 gives -4, so 3 runs first.
                // List.Sort is not stable, so entries with equal Seq have no guaranteed relative
                // order.
                this._appBusinessServices.Sort(delegate (FormBusinessService x, FormBusinessService y)
                {
                    return x.Seq - y.Seq;
                });
                // Runs after sorting, so the inserted service stays where it is placed instead of
                // being re-sorted by Seq.
                AttatchBusinessService();
                // The return value is ignored; later steps reach each instance through
                // _dctCacheService by definition Id.
                foreach (var item in this._appBusinessServices)
                {
                    this.CreateAppBusinessServiceInstance(item);
                }
            }
        }

        /// <summary>
        /// When a service with ActionId 45 is present and none with ActionId 48 is, this adds an
        /// ActionId 48 service built from the cached type metadata. The new service goes just
        /// before the first ActionId 70 service, or at the end. Example: [45, 70] becomes [45, 48,
        /// 70]. For [70, 45], 70 sits at index 0 and only an index above 0 inserts, so the result
        /// is [70, 45, 48]. Nothing is added when type 48 is missing from the metadata.
        /// </summary>
        private void AttatchBusinessService()
        {
            if (_appBusinessServices.FirstOrDefault(p => p.ActionId == 45L) != null)
            {
                if (_appBusinessServices.FirstOrDefault(p => p.ActionId == 48L) == null)
                {
                    FormBusinessServiceType formBusinessServiceType = _metaFormBusinessList.FirstOrDefault(p => p.Id == 48L);
                    if (formBusinessServiceType != null)
                    {
                        FormBusinessService formBusinessService = new FormBusinessService()
                        {
                            ActionId = 48,
                            ClassName = formBusinessServiceType.ClassName
                        };
                        int index = _appBusinessServices.FindIndex(p => p.ActionId == 70L);
                        if (index > 0)
                        {
                            _appBusinessServices.Insert(index, formBusinessService);
                        }
                        else
                        {
                            _appBusinessServices.Add(formBusinessService);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初始化AppBusinessService的上下文
        /// </summary>
        protected void InitAppBusinessServiceContext()
        {
            // Gives each created instance its context and stores the current OperationResult in
            // the option under _OperationResultKey_. Definitions without an instance are skipped.
            // InvokeFormBusinessBeforeTransaction repeats this with the values current at that
            // point.
            foreach (FormBusinessService service in this._appBusinessServices)
            {
                if (!_dctCacheService.ContainsKey(service.Id))
                {
                    continue;
                }
                IAppFormBusinessService appService = this._dctCacheService[service.Id];
                InitializeContextEventArgs args = new InitializeContextEventArgs(Context, BusinessInfo, _subBusinessInfo, service, Option, FormOperation) { RequestBatchProcess = false };
                args.Option.SetVariableValue("_OperationResultKey_", this.OperationResult);// 给AppBusinessService用的,用于保存IOperationResult对象
                appService.InitializeContext(args);
            }
        }
        /// <summary>
        /// 事务外获取单据，通过插件调用自定义业务
        /// </summary>
        protected void InvokeFormBusinessBeforeTransaction(DynamicObject[] dataEntities)
        {
            // Re-initializes each instance, this time after validation, then calls
            // DoActionBeforeTransaction with the full entity array. This runs outside the
            // transaction; DoExcete catches a KDInteractionException from here and ends the run
            // without executing.
            foreach (FormBusinessService service in this._appBusinessServices)
            {
                if (!_dctCacheService.ContainsKey(service.Id))
                {
                    continue;
                }
                IAppFormBusinessService appService = this._dctCacheService[service.Id];
                InitializeContextEventArgs args = new InitializeContextEventArgs(Context, BusinessInfo, _subBusinessInfo, service, Option, FormOperation) { RequestBatchProcess = false };
                args.Option.SetVariableValue("_OperationResultKey_", this.OperationResult);// 给AppBusinessService用的,用于保存IOperationResult对象
                appService.InitializeContext(args);
                appService.DoActionBeforeTransaction(new AppServiceNoTransArgs(dataEntities));
            }
        }
        /// <summary>
        /// 事务后调用外部业务
        /// </summary>
        /// <param name="dataEntities"></param>
        protected void InvokeFormBusinessAfterTransaction(DynamicObject[] dataEntities)
        {
            // Calls each created instance's after-transaction action in creation order and
            // disposes it as soon as that action returns.
            foreach (IAppFormBusinessService appService in this._cacheService)
            {
                appService.DoActionAfterTransaction(new AppServiceNoTransArgs(dataEntities));
                appService.Dispose();
            }
        }

        /// <summary>
        /// Disposes every created instance. Each failure branch of CallOperatinTransaction calls
        /// this after RollbackStatus has notified the services.
        /// </summary>
        private void DisponseFormBusiness()
        {
            foreach (IAppFormBusinessService appService in this._cacheService)
            {
                appService.Dispose();
            }
        }

        /// <summary>
        /// 根据DataEntities执行
        /// </summary>
        /// <param name="dataEntities"></param>
        public virtual IOperationResult Excute(DynamicObject[] dataEntities)
        {
            // Checks the view-only restriction before doing anything else. The entities are used
            // as given, with no field preparation, so unless an earlier Excute(ids) set
            // _subBusinessInfo, DoExcete falls back to the full BusinessInfo.
            VerifyOnlyView();
            //DataEntities
            this.DataEntities = dataEntities;

            this.InitAppBusinessServiceContext();
            // Created after DataEntities is set, because CreateOperationResult wraps those
            // entities.
            this.OperationResult = CreateOperationResult();
            this.DoExcete();

            return this.OperationResult;
        }

        /// <summary>
        /// Passes the form id and operation identity to OnlyViewVerifier.Verify. It is skipped when
        /// Initialize has not set the context, operation or business info. Anything the verifier
        /// throws reaches the caller before any other step.
        /// </summary>
        private void VerifyOnlyView()
        {
            if (this.Context != null && this.FormOperation != null && this.BusinessInfo != null)
            {
                var info = new OnlyViewFormOperationInfo();
                info.FormId = BusinessInfo.GetForm().Id;
                info.OperationName = (string)this.FormOperation.OperationName;
                info.OperationId = this.FormOperation.OperationId;
                info.OperationNumber = this.FormOperation.Operation;

                OnlyViewVerifier.Verify(this.Context, info);
            }
        }


        /// <summary>
        /// 根据主键执行
        /// </summary>
        /// <param name="ids"></param>
        public virtual IOperationResult Excute(object[] ids)
        {
            VerifyOnlyView();

            this.InitAppBusinessServiceContext();
            // 准备业务字段
            List<String> lstFieldKeys = new List<string>();
            // Fields come first from this service's own preparation and then from plug-ins, which
            // see the same list before the trimmed business info is built from it.
            this.PreparePropertys(lstFieldKeys);
            this.PlugInProxy.FirePreparePropertys(new PreparePropertysEventArgs(lstFieldKeys));
            // Only the listed fields are loaded. Code that reads an optional field must check that
            // the property exists on the entity type, as GetMessage, GetLogObject and
            // RemoveConvertTakeInfo do.
            _subBusinessInfo = BusinessInfo.GetSubBusinessInfo(lstFieldKeys);
            DynamicObjectType objType = _subBusinessInfo.GetDynamicObjectType();
            // 读取业务数据包
            BusinessDataReader reader = new BusinessDataReader(this.Context);
            // Ids that no longer exist produce no entity, so the array can be shorter than ids.
            // NotExistRecords reports those after the run.
            DynamicObject[] dataEntities = reader.Load(ids, objType, true);
            this.DataEntities = dataEntities;

            this.OperationResult = CreateOperationResult();
            this.DoExcete();
            // Runs after DoExcete, so errors for missing records are added after whatever
            // validation produced.
            this.NotExistRecords(ids, dataEntities);

            return this.OperationResult;
        }

        /// <summary>
        /// 判断是否存在已经被删除的记录
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="objs"></param>
        private void NotExistRecords(object[] ids, DynamicObject[] objs)
        {
            // Runs only when fewer entities came back than ids were requested. Ids are compared as
            // strings with each entity's id property, and null or "0" ids are skipped. Example:
            // for ids {5, 7, 0} with only 5 loaded, 7 gets a not-exist error and 0 is ignored. An
            // id listed twice is checked twice.
            if (objs.Length < ids.Length)
            {
                foreach (object id in ids)
                {
                    if (id == null || id.ToString() == "0")
                        continue;

                    bool isExist = false;
                    foreach (DynamicObject obj in objs)
                    {
                        if (obj != null && id.ToString() == obj["id"].ToString())
                        {
                            isExist = true;
                            break;
                        }
                    }

                    if (!isExist)
                    {
                        String primaryKey = id.ToString();
                        String message = string.Format(ResManager.LoadKDString("内码为{0}的{1}不存在，可能已经被删除。", "002002000019584", SubSystemType.FORM), primaryKey, BusinessInfo.GetForm().Name);
                        // Adds an error-level entry keyed by the primary key string, leaving
                        // IsSuccess unchanged here.
                        this.OperationResult.ValidationErrors.Add(new ValidationErrorInfo("", primaryKey, 0, 0, primaryKey, message,"", ErrorLevel.Error));
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// The pipeline shared by both Excute overloads. Every early return leaves IsSuccess false
        /// and skips the transaction, the log and the after steps. Order: reset the success list,
        /// ensure sub business info and a result, validate, stop on blocking errors or when no rows
        /// are left, let plug-ins cancel or replace entities, run the pre-transaction services,
        /// then run the transaction once or per entity. The after events, post-transaction services
        /// and outbound actions run only while no ambient transaction has left the active state,
        /// and the log is written even if those steps throw.
        /// </summary>
        private void DoExcete()
        {
            #region 前期准备
            if (_successDataEntities != null)
            {
                _successDataEntities.Clear();
            }
            // Entities passed directly to Excute have not gone through field preparation, so the
            // full metadata stands in.
            if (_subBusinessInfo == null)
            {
                _subBusinessInfo = BusinessInfo;
            }
            this.PlugInProxy.SetSubBusinessInfo(_subBusinessInfo);
            if (this.OperationResult == null)
            {
                this.OperationResult = CreateOperationResult();
            }
            // Plug-ins receive the result before validation fills it.
            this.PlugInProxy.FireInitializeOperationResult(OperationResult);
            #endregion
            #region 校验
            try
            {
                // Validation runs only when the option's validate flag is set. A false return
                // stops the run unless AllowException is true (its default) and some rows remain.
                // The Validate defined in this class always returns true, so this branch matters
                // only for overrides.
                if (OperateOptionUtils.GetValidateFlag(Option) && !Validate())
                {
                    OperationResult.IsSuccess = false;

                    // Rows.ToList().Count == 0 means no entity is left eligible after validation.
                    if (!Option.GetVariableValue<bool>("AllowException", true) || (OperationResult.Rows != null && OperationResult.Rows.ToList().Count == 0))
                    {
                        return;
                    }
                }
            }
            catch (Kingdee.BOS.Core.Interaction.KDInteractionException ex)
            {
                // An interaction request raised during validation is stored on the result for the
                // caller, and the run ends without executing.
                InteractionResult.InteractionContext = ex.InteractionContext;
                InteractionResult.Sponsor = ex.Sponsor;
                this.OperationResult.IsSuccess = false;
                return;
            }
            #endregion
            // With RollbackWhenValidationError set, any entry left in ValidationErrors stops the
            // whole batch. Otherwise the run stops only when Rows is empty. Warnings count only if
            // Validate kept them, which it does unless the ignore-warning option is set.
            if ((_operationServiceOption.RollbackWhenValidationError && OperationResult.ValidationErrors.Count > 0) || ListUtils.IsEmpty(this.OperationResult.Rows))
            {
                this.OperationResult.IsSuccess = false;
                return;
            }

            // Plug-ins may cancel everything, supply a replacement entity array, or leave
            // DataEntitys null so that the rows' entities are used.
            BeforeExecuteOperationTransaction e = new BeforeExecuteOperationTransaction(this.OperationResult.Rows);
            this.PlugInProxy.FireBeforeExecuteOperationTransaction(e);
            if (e.Cancel)
            {
                OperationResult.IsSuccess = false;
                // A cancel message becomes a failed OperateResult entry. A cancel without a
                // message only sets IsSuccess to false.
                if (!ObjectUtils.IsNullOrEmpty(e.CancelMessage))
                {
                    OperationResult.OperateResult.Add(new OperateResult()
                    {
                        Message = e.CancelMessage,
                        SuccessStatus = false
                    }
                    );
                }
                return;
            }
            DynamicObject[] dataEntities;
            if (e.DataEntitys != null)
            {
                dataEntities = e.DataEntitys;
            }
            else
            {
                // The hash-signature hook is called only when plug-ins did not supply their own
                // entity array.
                dataEntities = this.OperationResult.Rows.Select(p => p.DataEntity).ToArray();
                this.BeforeValidateHashSignature(this.OperationResult.Rows.ToList());
            }

            try
            {
                #region 外部业务 注：事务外
                this.InvokeFormBusinessBeforeTransaction(dataEntities);
                #endregion
            }
            catch (Kingdee.BOS.Core.Interaction.KDInteractionException ex)
            {
                InteractionResult.InteractionContext = ex.InteractionContext;
                InteractionResult.Sponsor = ex.Sponsor;
                this.OperationResult.IsSuccess = false;
                return;
            }

            // In batch mode one transaction covers all entities, so one failure undoes the whole
            // batch. In per-entity mode each entity gets its own call. An exception that escapes
            // one call ends the loop, while an interaction request is caught inside the call and
            // the loop continues.
            if (_surportBatchTansaction)
            {
                this.CallOperatinTransaction(dataEntities);
            }
            else
            {
                foreach (DynamicObject obj in dataEntities)
                {
                    this.CallOperatinTransaction(new DynamicObject[] { obj });
                }
            }
            // If an ambient transaction exists and is no longer active, the after steps are
            // skipped and only the interaction option is merged. With no ambient transaction,
            // IsTransactionActive returns true and the run continues.
            if (!IsTransactionActive())
            {
                if (InteractionResult.InteractionContext != null)
                {
                    // Replaces the interaction context's option with its merge with this run's
                    // option before returning.
                    this.InteractionResult.InteractionContext.Option = this.InteractionResult.InteractionContext.Option.Merge(this.Option);
                }
                return;
            }
            try
            {
                AfterExecuteOperationTransaction args = new AfterExecuteOperationTransaction(this.OperationResult.Rows);
                // Plug-ins receive only the entities whose transaction call succeeded, while Rows
                // still holds every row.
                args.DataEntitys = _successDataEntities.ToArray();
                this.PlugInProxy.FireAfterExecuteOperationTransaction(args);
                // ExecuteIBPM, ExecuteSendMessage and GetLogObject all read SuccessDataEnity, so
                // it is set before any of them run.
                OperationResult.SuccessDataEnity = _successDataEntities;


                #region 注：事务外

                //调用通过appBusinessService处理的自定义业务
                this.InvokeFormBusinessAfterTransaction(dataEntities);

                //交互引用方是否有临时的服务需要调用
                if (this.InteractionResult.InteractionContext != null)
                {
                    this.InteractionResult.InteractionContext.Option = this.InteractionResult.InteractionContext.Option.Merge(this.Option);
                }

                //执行IBPM
                this.ExecuteIBPM();
                //发送事件消息
                this.ExecuteSendMessage();

                #endregion
                // The subclass hook runs after the outbound actions and before the log is written.
                this.AfterDoExecute(dataEntities);
            }
            finally
            {
                // WriteLog sits in finally, so successful results are logged even when a step
                // above throws.
                this.WriteLog();
            }
            // Reached only when the after steps completed without an exception.
            this.RemoveConvertTakeInfo();
        }

        /// <summary>
        /// 开发框架内的自动插件需要对单据实际值处理再验签的,重载此方法,新增代码
        /// </summary>
        /// <param name="enumerable">自动插件错误集合</param>
        protected virtual void BeforeValidateHashSignature(List<ExtendedDataEntity> enumerable)
        {
        }
        /// <summary>
        /// 操作执行之后
        /// </summary>
        /// <param name="objs">数据包</param>
        protected virtual void AfterDoExecute(DynamicObject[] objs)
        {

        }

        /// <summary>
        /// Sends the primary keys of the successful entities, joined with commas, to the action
        /// service along with the form and operation identity. Each key is read from the entity's
        /// first property by index. The service is called even when nothing succeeded, with an
        /// empty key string.
        /// </summary>
        private void ExecuteIBPM()
        {
            object[] ids = OperationResult != null && !ListUtils.IsEmpty(OperationResult.SuccessDataEnity) ? OperationResult.SuccessDataEnity.Select(m => m[0]).ToArray() : new object[0];

            Kingdee.BOS.IBPM.Contracts.IActionService service = Kingdee.BOS.IBPM.Contracts.ServiceFactory.GetService<Kingdee.BOS.IBPM.Contracts.IActionService>(this.Context);
            service.ExecuteAction(this.Context, new Kingdee.BOS.Core.Objects.IBPM.ActionOperationData
            {
                FormId = BusinessInfo.GetForm().Id,
                OperationId = FormOperation.OperationId,
                OperationCode = this.FormOperation.Operation,
                KeyValues = String.Join(",", ids)
            });
        }

        private void ExecuteSendMessage()
        {
            // Unlike ExecuteIBPM, this reads keys by the "id" property name and returns without
            // calling the service when no entity succeeded. Example: successes with ids 101 and
            // 102 give PKIds "101,102", and both entities go in Datas.
            object[] ids = OperationResult != null && !ListUtils.IsEmpty(OperationResult.SuccessDataEnity) ? OperationResult.SuccessDataEnity.Select(m => m["id"]).ToArray() : new object[0];

            if(ListUtils.IsEmpty(ids))
                return;
            Kingdee.BOS.MessageCenter.Contracts.IOperationActionService service = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetService<Kingdee.BOS.MessageCenter.Contracts.IOperationActionService>(this.Context);
            service.AsyncExecuteAction(this.Context, new Kingdee.BOS.MessageCenter.Model.OperationActionData()
            {
                FormId = BusinessInfo.GetForm().Id,
                OperationId = FormOperation.OperationId,
                OperationCode = this.FormOperation.Operation,
                PKIds = String.Join(",", ids),
                Datas = OperationResult.SuccessDataEnity.ToArray()
            });
        }

        /// <summary>
        /// 运行操作
        /// </summary>
        /// <param name="objs">数据包</param>
        protected virtual void CallOperatinTransaction(DynamicObject[] objs)
        {
            // Runs one batch, or one entity, through CallOperation, normally inside a Required
            // transaction scope with an ORM transaction committed before the scope completes.
            // Successful entities are appended to _successDataEntities. On an exception, status
            // changes are rolled back, plug-ins and services are notified, and instances are
            // disposed. The exception is then rethrown or translated, except interaction requests,
            // which are recorded and end the call normally. Network control commits always run,
            // and result entries are added only on success.
            if (objs == null || objs.Length <= 0)
            {
                return;
            }
            if (_successDataEntities == null)
            {
                _successDataEntities = new List<DynamicObject>();
            }

            string oldStatusValue = "";
            try
            {
                // The old status is captured only for a single entity whose status field is on the
                // header, the same condition RollbackStatus checks. Batches therefore never
                // restore a status there.
                if (StatusField != null && objs.Length == 1 && StatusField.Entity is HeadEntity)
                {
                    // ToString throws on a null status value; that exception is caught by the
                    // general handler below, which still runs the rollback steps.
                    oldStatusValue = StatusField.DynamicProperty.GetValue(objs[0]).ToString();
                }

                if (_supportTransaction)
                {
                    //开启事务操作
                    using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
                    {
                        // The ORM transaction is committed before scope.Complete. If CallOperation
                        // throws, neither line runs and control leaves the using block without
                        // completing the scope.
                        _ormTran = OLEDbDriver.CreateOrmTransaction(this.Context);
                        CallOperation(ref objs);
                        this._ormTran.Commit();
                        scope.Complete();
                    }
                }
                else
                {
                    CallOperation(ref objs);
                }
                // CallOperation may have replaced objs with the array plug-ins returned from
                // EndOperationTransaction. That array, possibly shorter than the input, is what
                // counts as successful.
                if (objs != null && objs.Length > 0)
                {
                    _successDataEntities.AddRange(objs);
                }
            }
            catch (SqlException ex)
            {
                // objs here still holds the input array, unless the failure came from the workflow
                // callback, which runs after CallOperation has already reassigned it.
                RollbackStatus(objs, oldStatusValue);
                DisponseFormBusiness();
                // For error number 2627, the sequences of every table of the form are checked and
                // created. When Context.ServiceType is not WebType.BCL, the error is rethrown as a
                // KDException telling the user to reopen the document, with the inner message
                // appended. For BCL, control falls through to the deadlock check and then the
                // original exception is rethrown.
                if (ex.Number == 2627)
                {
                    SequenceReader sqlReader = new SequenceReader(this.Context);
                    VerifyAndCreateSequenceByAllTable(this.BusinessInfo, sqlReader);
                    if (this.Context.ServiceType != WebType.BCL)
                    {
                        string errorMessage = ex.Message;
                        if (ex.InnerException != null)
                            errorMessage += " " + ex.InnerException.Message;
                        errorMessage = string.Format(ResManager.LoadKDString("操作失败，请退出当前单据重新打开。\n错误提示：{0}", "002002030032806", SubSystemType.FORM), errorMessage);
                        throw new KDException("CallOperatinTransaction", errorMessage, ex, true);
                    }
                }
                //增加死锁错误处理
                if (ex.Number == 1205)
                {
                    throw new KDException("", ResManager.LoadKDString("操作因数据库死锁未成功，请重试！", "002002030035618", SubSystemType.FORM), ex, true);
                }
                // throw; rethrows the original exception with its stack trace intact.
                throw;
            }
            catch (Oracle.DataAccess.Client.OracleException ex)
            {
                RollbackStatus(objs, oldStatusValue);
                DisponseFormBusiness();
                // OracleException numbers 1 and 60 are handled the same way as 2627 and 1205 in
                // the SqlException branch above.
                if (ex.Number == 1)
                {
                    SequenceReader sqlReader = new SequenceReader(this.Context);
                    VerifyAndCreateSequenceByAllTable(this.BusinessInfo, sqlReader);
                    if (this.Context.ServiceType != WebType.BCL)
                    {
                        string errorMessage = ex.Message;
                        if (ex.InnerException != null)
                            errorMessage += " " + ex.InnerException.Message;
                        errorMessage = string.Format(ResManager.LoadKDString("操作失败，请退出当前单据重新打开。\n错误提示：{0}", "002002030032806", SubSystemType.FORM), errorMessage);
                        throw new KDException("CallOperatinTransaction", errorMessage, ex, true);
                    }
                }
                //增加死锁错误处理
                if (ex.Number == 60)
                {
                    throw new KDException("", ResManager.LoadKDString("操作因数据库死锁未成功，请重试！", "002002030035618", SubSystemType.FORM), ex, true);
                }
                throw;
            }
            catch (KDExceptionDatabase ex)
            {
                RollbackStatus(objs, oldStatusValue);
                DisponseFormBusiness();
                // KDExceptionDatabase is matched by the code or number of its inner exception.
                // This branch has no deadlock translation.
                if (IsSqlIndexException(ex) || IsOracleIndexException(ex))
                {
                    SequenceReader sqlReader = new SequenceReader(this.Context);
                    VerifyAndCreateSequenceByAllTable(this.BusinessInfo, sqlReader);
                    if (this.Context.ServiceType != WebType.BCL)
                    {
                        string errorMessage = ex.Message;
                        if (ex.InnerException != null)
                            errorMessage += " " + ex.InnerException.Message;
                        errorMessage = string.Format(ResManager.LoadKDString("操作失败，请退出当前单据重新打开。\n错误提示：{0}", "002002030032806", SubSystemType.FORM), errorMessage);
                        throw new KDException("CallOperatinTransaction", errorMessage, ex, true);
                    }
                }
                throw;
            }
            catch (Kingdee.BOS.Core.Interaction.KDInteractionException ex)
            {
                RollbackStatus(objs, oldStatusValue);
                DisponseFormBusiness();
                // An interaction request ends the call quietly: IsSuccess is false, the entities
                // are not added to the success list, no result entries are added, and finally
                // still commits network control.
                InteractionResult.InteractionContext = ex.InteractionContext;
                InteractionResult.Sponsor = ex.Sponsor;
                this.OperationResult.IsSuccess = false;
                return;
            }
            catch
            {
                RollbackStatus(objs, oldStatusValue);
                DisponseFormBusiness();
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so pending network control results are
                // committed even when the operation rolled back.
                DoCommitNetworkCtrl();
            }
            // Reached only when no exception escaped and the call did not end on an interaction
            // request.
            ClearInteractionFlag();
            // When the option's forward flag is set, result entries come only from
            // InvokeWorkFlowCallback, which adds them only when workflow parameters exist. The two
            // call sites never both fire for the same call, so entries are not added twice.
            if (_allowSetOperationResult && !this.Option.GetOperateResultForwardDoFlag())
            {
                SetOperateResult(objs);
            }
        }

        /// <summary>
        /// True when the inner exception is a SqlException whose error code or number is 2627.
        /// </summary>
        private bool IsSqlIndexException(KDExceptionDatabase ex)
        {
            return ex.InnerException is SqlException && (((SqlException)ex.InnerException).ErrorCode == 2627 || ((SqlException)ex.InnerException).Number == 2627);
        }

        /// <summary>
        /// True when the inner exception is an OracleException whose error code or number is 1.
        /// </summary>
        private bool IsOracleIndexException(KDExceptionDatabase ex)
        {
            return ex.InnerException is Oracle.DataAccess.Client.OracleException && (((Oracle.DataAccess.Client.OracleException)ex.InnerException).ErrorCode == 1 || ((Oracle.DataAccess.Client.OracleException)ex.InnerException).Number == 1);
        }

        /// <summary>
        /// Returns false only when an ambient System.Transactions transaction exists and its status
        /// is not Active. No ambient transaction at all counts as active.
        /// </summary>
        private bool IsTransactionActive()
        {
            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status != TransactionStatus.Active)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 回退状态
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="oldStatusValue"></param>
        protected virtual void RollbackStatus(DynamicObject[] objs, string oldStatusValue)
        {
            // The status is restored only for a single entity with a header status field. Plug-ins
            // and every created service instance are told about the rollback with the same
            // entities, whatever the batch size.
            if (StatusField != null && objs.Length == 1 && StatusField.Entity is HeadEntity)
            {
                //回退状态
                this.RollBackBillStatus(objs, oldStatusValue);
            }
            //触发插件的OnRollbackData
            this.PlugInProxy.FireRollbackData(new OperationRollbackDataArgs(objs));
            //触发自定义实体的onRollbackData
            foreach (IAppFormBusinessService appService in this._cacheService)
            {
                appService.RollbackData(new OperationRollbackDataArgs(objs));
            }
        }
        /// <summary>
        /// 计算未重开编号(现在支持保存与删除)
        /// </summary>
        /// <param name="objs">.</param>
        protected void ComputeRepairNo(DynamicObject[] objs)
        {
            // Collects entities that carry a non-empty bill number and passes them to an
            // asynchronous repair computation. This happens only when the operation has
            // OpAutoRepairNo and the form has a bill number field with a property name. Entities
            // loaded from the database count only when the operation is not Save; new entities
            // always count. Example: Delete of two loaded bills with numbers sends both, while
            // Save of a loaded bill sends none.
            if (objs == null || objs.Length == 0)
            {
                return;
            }
            if (!this.FormOperation.OpAutoRepairNo)
            {
                return;
            }
            Field field = BusinessInfo.GetBillNoField();
            if (field == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.PropertyName))
            {
                return;
            }
            List<DynamicObject> objectList = new List<DynamicObject>();
            foreach (DynamicObject entity in objs)
            {
                if (!entity.DataEntityState.FromDatabase || this.FormOperation.OperationId != FormOperation.Operation_Save)
                {
                    //目前对于批量导入的过程做了特殊处理，这里不能单纯靠实体状态判断是从数据库加载的，
                    //也要判断是否操作为保存， 由于批量导入的实体，目前不能跳过这个地方，所以还是要做计算
                    if (entity.DynamicObjectType.Properties.Contains(field.PropertyName) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity[field.PropertyName]))
                    {
                        objectList.Add(entity);
                    }
                }
            }
            if (objectList.Count == 0)
            {
                return;
            }
            BusinessDataService service = new BusinessDataService();
            service.AsyncComputeRepairNo(this.Context, BusinessInfo, objectList, this.FormOperation.OperationId);
        }
        protected virtual void SetOperateResult(DynamicObject[] objs)
        {
            // isBatchOperate is true for any count other than exactly one entity. Each entity gets
            // one successful status entry with its key, its message and, when the field has a
            // dynamic property, its bill number.
            bool isBatchOperate = (objs.Length == 1) ? false : true;//非批量

            Field billNoField = BusinessInfo.GetBillNoField();
            foreach (DynamicObject obj in objs)
            {
                OperateResult operateResult = new OperateResult();
                // Reads the primary key through the property name "Id".
                operateResult.PKValue = obj["Id"];
                operateResult.RowIndex = 0;//为兼容以前代码，此处先初始化为0，以前用不到行号交互，证明用法有另外处理。再SAP结果代入中，有集体操作行序号不正确的行为。
                // Copies the entity's position from MapSuccessDataEnityIndex when its key is
                // mapped; otherwise DataEntityIndex keeps its default.
                if (this.OperationResult.MapSuccessDataEnityIndex != null && operateResult.PKValue != null && this.OperationResult.MapSuccessDataEnityIndex.ContainsKey(operateResult.PKValue))
                {

                    operateResult.DataEntityIndex = this.OperationResult.MapSuccessDataEnityIndex[operateResult.PKValue];

                }
                operateResult.SuccessStatus = true;
                operateResult.MessageType = MessageType.StatusMessage;
                operateResult.Message = GetMessage(isBatchOperate, obj, -1);
                if (billNoField != null && billNoField.DynamicProperty != null)
                {
                    operateResult.Number = Kingdee.BOS.Util.ObjectUtils.Object2String(billNoField.DynamicProperty.GetValueFast(obj));
                }
                OperationResult.OperateResult.Add(operateResult);
            }
        }

        /// <summary>
        /// 创建执行操作后的事件对象
        /// </summary>
        /// <param name="objs"></param>
        protected virtual EndOperationTransactionArgs CreateEndOperationTransactionArgs(DynamicObject[] objs)
        {
            // Overrides may return a derived type. CallOperation reads DataEntitys back from the
            // returned object to decide which entities succeeded.
            return new EndOperationTransactionArgs(objs);
        }

        /// <summary>
        /// 创建执行操作之前的事件对象
        /// </summary>
        /// <param name="objs"></param>
        protected virtual BeginOperationTransactionArgs CreateBeginOperationTransactionArgs(DynamicObject[] objs)
        {
            return new BeginOperationTransactionArgs(objs);
        }

        protected virtual string GetMessage(bool isBatch, DynamicObject data, int entryRow)
        {
            // Builds the success text as a prefix followed by the operation name and the localized
            // success word. The prefix comes from the operation's after-operation template when
            // one is set and entryRow is -1; otherwise it comes from the bill number, naming the
            // field, the value and the form. A space is inserted between name and success word
            // only when the user locale LCID is 1033.
            string operationMessage = string.Format("{0}{1}{2}", this.FormOperation.OperationName, (Context.UserLocale.LCID == 1033) ? " " : "", ResManager.LoadKDString("成功！", "002002030002089", SubSystemType.FORM));
            String alterMessage = "";
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(FormOperation.AfterOpAlterInfo)&&entryRow==-1)
            {
                // Each template placeholder resolves through its field's property name when that
                // field exists in the loaded data. Otherwise, the form's primary key name maps to
                // Id, and any other name is tried as a raw property, giving null when it is
                // absent.
                alterMessage = FormOperation.GetSuccessAlterContent(item =>
                {
                    Field _field = BusinessInfo.GetField(item);
                    if (_field == null || !data.DynamicObjectType.Properties.ContainsKey(_field.PropertyName))
                    {
                        if (BusinessInfo.GetForm().PkFieldName == item)
                        {
                            item = "Id";
                        }
                        if (data.DynamicObjectType.Properties.ContainsKey(item))
                        {
                            return data[item];
                        }
                        return null;
                    }
                    return data[_field.PropertyName];
                 });
                // A non-empty template result gets a trailing separator so the operation text can
                // follow it directly.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(alterMessage))
                {
                    alterMessage += "，";
                }
            }
            else if (BillNoFiled != null)
            {
                object number = data[BillNoFiled.PropertyName];
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(number))
                {
                    var form = BusinessInfo.GetForm();
                    alterMessage = string.Format(ResManager.LoadKDString("{0}为“{1}”的{2}，", "002002030007981", SubSystemType.FORM), BillNoFiled.Name, number, form.Name);
                    //基础资料附加名称字段
                    if (form.ElementType == 400 && !string.IsNullOrEmpty(form.NameFieldKey))
                    {
                        Field nameField = BusinessInfo.GetField(form.NameFieldKey);
                        // For ElementType 400 forms, the name is added only when the name field
                        // differs from the number field, was loaded, and has a value. Example:
                        // number "N1" with name "Bolt" produces the message variant that names
                        // both.
                        if (nameField != null && !StringUtils.EqualsIgnoreCase(BillNoFiled.PropertyName, nameField.PropertyName))
                        {
                            if (data.DynamicObjectType.Properties.ContainsKey(nameField.PropertyName))
                            {
                                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(data[nameField.PropertyName]))
                                {
                                    alterMessage = string.Format(ResManager.LoadKDString("{0}为“{1}”{2}为“{3}”的{4}，", "002002030032273", SubSystemType.FORM), BillNoFiled.Name, number, nameField.Name, data[nameField.PropertyName], form.Name);
                                }
                            }
                        }
                    }
                }
            }
            // entryRow -1 gives a header-level message, and any other value embeds the row number.
            // SetOperateResult always passes -1. Trim removes leading space when the prefix is
            // empty.
            if (entryRow == -1)
            {
                return string.Format(ResManager.LoadKDString("{0}{1}", "002002030002095", SubSystemType.FORM), alterMessage,
                    operationMessage).Trim();
            }
            else
            {
                return string.Format(ResManager.LoadKDString("{0}第{1}行分录，{2}", "002002030002320", SubSystemType.FORM), alterMessage, entryRow, operationMessage).Trim();
            }
        }
        /// <summary>
        /// 调用外部业务处理之前
        /// </summary>
        /// <param name="objs"></param>
        protected virtual void BeforeInvokeFormBusiness(DynamicObject[] objs)
        {
        }
        /// <summary>
        /// 清除单据的基础资料
        /// </summary>
        protected void ClearCache()
        {
            // Only ElementType 400 forms clear the quick lookup cache, keyed by the database id
            // joined to the form id.
            if (BusinessInfo.GetForm().ElementType == 400)
            {
                //清除快速检索缓存
                CacheUtil.ClearRCache(Context.DBId + BusinessInfo.GetForm().Id, "BOS_QuickBaseDataCache");
            }
        }

        /// <summary>
        /// 调用外部业务处理之后
        /// </summary>
        /// <param name="objs"></param>
        protected virtual void AfterInvokeFormBusiness(DynamicObject[] objs)
        {
        }

        /// <summary>
        /// y用特殊的字段填充方式。
        /// </summary>
        /// <param name="validate"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        private bool UseSpecialReferenceFields(AbstractValidation validate, string expression)
        {
            // Reports whether a validation expression is in the field-list form that
            // GetReferenceFieldsByPkValidation reads. The first ':' or the first ';' must appear
            // after position 0, and a ConditionValidation never qualifies. Example:
            // "[a:FNumber;b:FName]" qualifies, while "FQty > 0" does not.
            bool useSpecial = false;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(expression))
            {
                if ((expression.IndexOf(":") > 0) || expression.IndexOf(";") > 0)
                {
                    if (validate is Kingdee.BOS.Core.Metadata.FormValidationElement.ConditionValidation)//对无界面的校验，不应选择性取字段
                    {
                        return false;
                    }
                    useSpecial = true;
                }
            }
            return useSpecial;
        }

        #region 准备字段



        /// <summary>
        /// 准备用户使用到的业务对象属性
        /// </summary>
        /// <param name="fieldKeys">字段集合</param>
        protected virtual void PreparePropertys(List<String> fieldKeys)
        {
            // Collects every field key this run needs loaded: identity and organization fields,
            // fields used by active validations, app services and their preconditions, status
            // trackers, operator and date fields of the target status, creation date fields, and
            // code rule fields for auto-repair deletes. Some steps skip keys already present and
            // others do not, so the list can contain repeats.
            Form form = BusinessInfo.GetForm();
            // ElementType 400 forms contribute their number, name and use-org keys. Other forms
            // contribute the bill number key and the main organization key.
            if (form.ElementType == 400)
            {
                if (!string.IsNullOrWhiteSpace(form.NumberFieldKey))
                {
                    fieldKeys.Add(form.NumberFieldKey);
                }
                if (!string.IsNullOrWhiteSpace(form.NameFieldKey))
                {
                    fieldKeys.Add(form.NameFieldKey);
                }
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(form.UseOrgFieldKey))
                {
                    fieldKeys.Add(form.UseOrgFieldKey);//基础资料操作中添加使用组织字段准备
                }
            }
            else
            {
                Field billNo = BusinessInfo.GetBillNoField();
                if (billNo != null)
                {
                    fieldKeys.Add(billNo.Key);
                }
                if (BusinessInfo.MainOrgField != null)
                {
                    fieldKeys.Add(BusinessInfo.MainOrgField.Key);
                }
            }
            //增加动态校验字段的准备
            List<AbstractValidation> lstCurrentValidations=FormOperation.Validations.Where(o => o.IsUsed).ToList();
            // Each used validation contributes its precondition fields plus the expression fields
            // found by the parser matching its type. The types are tested in this order: multi-row
            // sum, string format, field-list form, then the general expression parser.
            if (lstCurrentValidations.Any())
            {
                foreach (var validate in lstCurrentValidations)
                {
                    GetReferenceFields(validate.PreCondition, ref fieldKeys);
                    if (validate is Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity.MulRowSumValidation)
                    {
                        this.GetReferenceFieldsByMulRowSumValidation(validate.Express, ref fieldKeys);
                    }
                    else if (validate is Kingdee.BOS.Core.Metadata.FormValidationElement.StringFormatValidation)
                    {
                        this.GetReferenceFieldsByStringFormatValidation(validate.Express, ref fieldKeys);
                    }
                    else if (UseSpecialReferenceFields(validate, validate.Express))
                    {
                        this.GetReferenceFieldsByPkValidation(validate.Express, ref fieldKeys);
                    }
                    else
                    {
                        if (validate.ExpressRefFields == null)//如果缓存中没有引用字段信息，则初始化，用于动态准备和在Validation中单独取。
                        {
                            // The parsed list is stored in ExpressRefFields on the validation
                            // object, so later calls on the same object reuse it instead of
                            // parsing again.
                            List<string> tmpFields = new List<string>();
                            GetReferenceFields(validate.Express, ref tmpFields);
                            validate.ExpressRefFields = tmpFields;
                        }
                        fieldKeys.AddRange(validate.ExpressRefFields);
                    }
                }
            }
            // 处理自定义服务的预取字段
            if (this._appBusinessServices != null && this._appBusinessServices.Count > 0)
            {
                foreach (FormBusinessService service in this._appBusinessServices)
                {
                    if (!_dctCacheService.ContainsKey(service.Id))
                    {
                        continue;
                    }
                    IAppFormBusinessService appService = this._dctCacheService[service.Id];
                    if (appService != null)
                    {
                        // Each service adds its own keys first; then the precondition of its
                        // definition is parsed for more.
                        appService.PreparePropertys(fieldKeys);
                        this.GetReferenceFields(service.PreCondition, ref fieldKeys);//准备与按钮操作服务类型中自定义的前置条件相关的字段
                    }
                }
            }
            #region 准备状态追踪依赖的字段
            // Tracker formulas are parsed the same way as validation expressions, so the fields
            // they reference are loaded.
            List<BillTrackerElement> lstBillTracker = BusinessInfo.GetForm().BillTrackers;
            if (lstBillTracker != null && lstBillTracker.Count > 0)
            {
                foreach (BillTrackerElement billTracker in lstBillTracker)
                {
                    GetReferenceFields(billTracker.Formula, ref fieldKeys);
                }
            }
            #endregion

            #region 准备审核状态依赖的字段

            if (ConvertItem != null)
            {
                StatusItem statusItem = null;
                // Finds the status item whose value is the operation's target and prepares its
                // operator and operation-date fields, which SetOperationInfo writes later.
                statusItem = StatusField.StatusItems.FirstOrDefault(o => o.StatusValue == ConvertItem.ConvertStatusValue);
                if (statusItem != null)
                {
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(statusItem.OperationerKey))
                    {
                        fieldKeys.Add(statusItem.OperationerKey);
                    }
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(statusItem.OperationDateKey))
                    {
                        fieldKeys.Add(statusItem.OperationDateKey);
                    }
                }
            }

            if (CreateDateTimeFields != null)
            {
                // Creation date fields are added without duplicates so UpdateCreateDateTimeField
                // finds them loaded.
                foreach (CreateDateField field in CreateDateTimeFields)
                {
                    if (!fieldKeys.Contains(field.Key))
                    {
                        fieldKeys.Add(field.Key);
                    }
                }
            }



            #endregion 准备审核状态依赖的字段

            #region 添加编码规则字段
            AddCodeRuleKey(fieldKeys);
            #endregion
        }
        /// <summary>
        /// 添加编码规则key
        /// </summary>
        /// <param name="fieldKeyList"></param>
        private void AddCodeRuleKey(List<String> fieldKeyList)
        {
            //变更：只有删除时需要保存规则ID信息
            if (this.FormOperation == null || !this.FormOperation.OpAutoRepairNo || this.FormOperation.OperationId != FormOperation.Operation_Delete)
            {
                return;
            }
            // Only auto-repair Delete operations reach this point. The bill type field is prepared
            // when any bill type in its metadata has a code rule. Then every runtime code rule of
            // this form adds the field keys named by its entries.
            BillTypeField billTypeField = BusinessInfo.GetBillTypeField();//用默认单据类型依赖的规则字段，作为已用编码规则的依赖字段
            string strQFormId = BusinessInfo.GetForm().Id;
            if (billTypeField != null && billTypeField.BillTypeInfo != null)
            {
                //关联查询出有效数据
                List<string> lstRuleIds = new List<string>();
                foreach (DynamicObject item in billTypeField.BillTypeInfo)
                {
                    DynamicObject oRule = item["BillCodeRuleID"] as DynamicObject;
                    if (oRule != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(oRule["Id"]))
                    {
                        lstRuleIds.Add(oRule["Id"].ToString());
                    }
                }
                if (lstRuleIds.Count > 0)
                {
                    if (!fieldKeyList.Contains(billTypeField.Key))
                    {
                        fieldKeyList.Add(billTypeField.Key);

                    }
                }
            }
            ViewService svService = new ViewService();
            List<SelectorItemInfo> selector = new List<SelectorItemInfo>();
            selector.Add(new SelectorItemInfo("FIsDefault"));
            selector.Add(new SelectorItemInfo("FProjectID"));
            OQLFilter filter = new OQLFilter();
            // The form id is placed inside single quotes with embedded quotes doubled, and a null
            // id formats as an empty value.
            filter.Add(new OQLFilterHeadEntityItem() { FilterString = string.Format("FBILLFORMID='{0}'", strQFormId == null ? null : strQFormId.Replace("'", "''")) });
            DynamicObject[] oDys = svService.Load(Context, "BOS_BillCodeRuleRuntime", selector, filter);
            if (oDys == null || oDys.Length == 0)
            {
                return;
            }
            foreach (var oRule in oDys)
            {
                if (oRule.DynamicObjectType.Properties.Contains("BillCodeRuleEntry"))
                {
                    DynamicObjectCollection objEntry = oRule["BillCodeRuleEntry"] as DynamicObjectCollection;
                    if (objEntry == null || objEntry.Count == 0)
                    {
                        continue;
                    }
                    foreach (var entry in objEntry)
                    {
                        if (entry.DynamicObjectType.Properties.Contains("ProjectID") && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(entry["ProjectID"]))
                        {
                            string fieldKey = entry["ProjectID"].ToString();
                            Field _field = BusinessInfo.GetField(fieldKey);
                            // A base property field is read through its controlling field, so that
                            // key is loaded instead of its own.
                            if (_field is BasePropertyField && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(((BasePropertyField)_field).ControlFieldKey))
                            {
                                fieldKey = ((BasePropertyField)_field).ControlFieldKey;
                            }
                            if (!fieldKeyList.Contains(fieldKey))
                            {
                                fieldKeyList.Add(fieldKey);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取得MulRowSumValidation的引用字段。
        /// </summary>
        /// <param name="express"></param>
        /// <param name="lstFieldKeys"></param>
        private void GetReferenceFieldsByMulRowSumValidation(string express, ref List<string> lstFieldKeys)
        {
            // Parses a comma-separated list of name=key pairs and adds each right-hand key that is
            // a field of the form and not already listed. Example: "a=FQty,b=FAmount,c" adds FQty
            // and FAmount. "c" has no '=' and is ignored, as is any pair containing more than one
            // '='.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(express))
            {
                string[] pairs = express.Split(',');
                var formFields = BusinessInfo.GetFieldList().Select(p => p.Key).ToList();
                foreach (string pair in pairs)
                {
                    string[] pairParts = pair.Split(new char[] { '=' });
                    if ((pairParts != null) && (pairParts.Count<string>() == 2))
                    {
                        string fieldKey = pairParts[1];
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldKey) && formFields.Contains(fieldKey) && !lstFieldKeys.Contains(fieldKey))
                        {
                            lstFieldKeys.Add(fieldKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通过StringFormat校验的引用字段。
        /// </summary>
        /// <param name="express"></param>
        /// <param name="lstFieldKeys"></param>
        private void GetReferenceFieldsByStringFormatValidation(string express, ref List<string> lstFieldKeys)
        {
            // Accepts either a JSON object holding Expression and RegexPattern, in which case its
            // Expression is used, or a raw expression. Either is split on ';', and the second
            // ':'-separated part of each item is added. Example: "name:FNumber;code:FCode" adds
            // FNumber and FCode. The keys are not checked against the form or for duplicates.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(express))
            {
                return;
            }
            Kingdee.BOS.App.Core.Validation.WrappedObject wrappedObject = null;
            string[] items = new string[] { };
            if (express.StartsWith("{", StringComparison.InvariantCultureIgnoreCase) && express.EndsWith("}", StringComparison.InvariantCultureIgnoreCase) && express.Contains("Expression") && express.Contains("RegexPattern"))
            {
                wrappedObject = Kingdee.BOS.JSON.KDObjectConverter.DeserializeObject<Kingdee.BOS.App.Core.Validation.WrappedObject>(express);
            }
            if (wrappedObject != null && !string.IsNullOrWhiteSpace(wrappedObject.Expression))
            {
                items = wrappedObject.Expression.Split(';');
            }
            else
            {
                items = express.Split(';');
            }
            if (items.Length == 0)
            {
                return;
            }
            foreach (string item in items)//如果有被include并且包含该字段的通过stringFormat校验的列，需要同时改掉。
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(item))
                {
                    continue;
                }
                string[] parts = item.Split(':');
                if (parts.Length > 1)
                {
                    lstFieldKeys.Add(parts[1]);
                }
            }
        }

        /// <summary>
        /// 通过主键校验的引用的字段。
        /// </summary>
        /// <param name="express"></param>
        /// <param name="lstFieldKeys"></param>
        private void GetReferenceFieldsByPkValidation(string express, ref List<string> lstFieldKeys)
        {
            // Takes the text before the first '|', strips surrounding brackets, and splits it on
            // ';'. It adds the second ':'-separated part of each item whose first ':' comes after
            // position 0, skipping keys already listed. Example: "[x:FNumber;y:FName]|rest" adds
            // FNumber and FName.
            string[] expressParts = express.Split(new char[] { '|' });
            string fieldsPart = expressParts[0].Trim(new char[] { '[', ']' });
            string[] items = fieldsPart.Split(';');
            foreach (string item in items)
            {
                if (!string.IsNullOrWhiteSpace(item) && (item.IndexOf(':') > 0))
                {
                    if (!lstFieldKeys.Contains(item.Split(':')[1]))
                    {
                        lstFieldKeys.Add(item.Split(':')[1]);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="objs"></param>
        private void CallOperation(ref DynamicObject[] objs)
        {
            // Runs inside CallOperatinTransaction's transaction. Plug-ins first see
            // BeginOperationTransaction and may cancel the operation, cancel the app services, or
            // change DataEntitys. Then the before hook, the services at action point 0, the
            // subclass operation, the services at action point 1 and the after hook run in that
            // order, each skipped when the array is empty. Finally plug-ins see
            // EndOperationTransaction, and the entities it returns replace objs.
            BeginOperationTransactionArgs args = CreateBeginOperationTransactionArgs(objs);
            // Both flags are reset before firing, so a plug-in sees false unless it cancels.
            args.CancelFormService = false;
            args.CancelOperation = false;
            this.PlugInProxy.FireBeginOperationTransaction(args);
            #region 外部业务处理（客户端明细业务）
            if (!args.CancelOperation && args.DataEntitys.Length > 0)
            {
                this.BeforeInvokeFormBusiness(args.DataEntitys);
            }
            if (!args.CancelFormService && args.DataEntitys.Length > 0)
            {
                // Point 0 runs before the operation and point 1 after it. A failing service
                // throws, which sends CallOperatinTransaction into its rollback handling.
                this.InvokeFormBusiness(args.DataEntitys, 0);
            }
            #endregion 外部业务处理
            #region 操作处理
            if (!args.CancelOperation && args.DataEntitys.Length > 0)  //CancelOperation 这个判断前台在不监听 BeginOperationTransaction事件，无业务逻辑
            {
                this.ExecuteOperatinTransaction(args.DataEntitys);
            }
            #endregion 操作处理
            #region 外部业务处理（操作之后）
            if (!args.CancelFormService && args.DataEntitys.Length > 0)
            {
                //InvokeFormBusiness：通过appservice处理自定义业务。调用者：abstractOperationService类
                this.InvokeFormBusiness(args.DataEntitys, 1);
            }
            if (!args.CancelOperation && args.DataEntitys.Length > 0)  //CancelOperation 这个判断前台在不监听 BeginOperationTransaction事件，无业务逻辑
            {
                this.AfterInvokeFormBusiness(args.DataEntitys);
            }
            #endregion 外部业务处理

            EndOperationTransactionArgs EndOperationArgs = CreateEndOperationTransactionArgs(args.DataEntitys);
            this.PlugInProxy.FireEndOperationTransaction(EndOperationArgs);
            // Reassigning the ref parameter is how filtering by plug-ins in the end event reaches
            // the caller's success list.
            objs = EndOperationArgs.DataEntitys;
            this.InvokeWorkFlowCallback(objs);
        }
        /// <summary>
        /// 工作流调用回调函数方法
        /// </summary>
        /// <param name="objs"></param>
        private void InvokeWorkFlowCallback(DynamicObject[] objs)
        {
            // Runs only when Initialize captured both a workflow parameter and a callback. It
            // publishes the current entities as SuccessDataEnity, adds result entries when the
            // forward flag is set, gives the workflow parameter the current OperationResult, and
            // invokes the callback inside a Required scope.
            if (objs == null || objs.Length == 0)
            {
                return;
            }
            if (this._wfInParams == null || this._WfCallBackFunc == null)
            {
                return;
            }

            this.OperationResult.SuccessDataEnity = objs;
            //处理结果
            if (_allowSetOperationResult && this.Option.GetOperateResultForwardDoFlag())
            {
                SetOperateResult(objs);
            }
            ((Kingdee.BOS.Core.Objects.Workflow.IWfInParameter)this._wfInParams).OpResult = this.OperationResult;
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                this._WfCallBackFunc(this._wfInParams);
                scope.Complete();
            }
        }




        #region 准备字段
        /// <summary>
        /// Extracts variable names from an expression and adds the field keys they need. Names
        /// already in the list are skipped, compared without regard to case. A variable the
        /// function library knows as BOS_&lt;name&gt; contributes the keys its preparation returns.
        /// Any other variable adds the part GetString(1, ".") returns, and in expressions
        /// containing "lambda " every dot-separated part is added as well.
        /// </summary>
        public void GetReferenceFields(string express, ref List<string> fieldKeys)
        {
            if (string.IsNullOrWhiteSpace(express))
            {
                return;
            }
            string[] variables = Kingdee.BOS.Core.Util.CalcExprParser.GetExprVariables(express);
            if ((variables == null) || (variables.Count<string>() == 0))
            {
                return;
            }
            // A null list is replaced through the ref parameter, so the caller receives the new
            // list.
            if (fieldKeys == null)
            {
                fieldKeys = new List<string>();
            }
            string[] newVariables;
            if (fieldKeys.Count > 0)
            {
                // Existing keys form a case-insensitive lookup. Blank keys are left out, and
                // Distinct removes repeats that differ only in case, so ToDictionary does not
                // throw on them.
                Dictionary<string, string> fieldList = (from p in fieldKeys
                                                        where !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p)
                                                        select p).Distinct<string>(StringComparer.OrdinalIgnoreCase).ToDictionary(p => p, p => p, StringComparer.OrdinalIgnoreCase);
                newVariables = (from p in variables
                             where !fieldList.ContainsKey(p)
                             select p).ToArray<string>();
            }
            else
            {
                newVariables = variables;
            }
            foreach (string _var in newVariables)
            {
                List<string> _args = null;
                string _funcName = string.Format("BOS_{0}", _var);
                // The shared library is fetched for each variable; after the first load this is
                // only a read of the cached field.
                FunctionManage _funcManage = this.GetFunctionLib(this.Ctx);
                if (_funcManage.TryGetFuncPreparePropertys(_funcName, ref _args, new FuncParameter { businessInfo = this.BusinessInfo }))
                {
                    if (_args != null)
                    {
                        foreach (string value in _args)
                        {
                            if (!fieldKeys.Contains(value))
                            {
                                fieldKeys.Add(value.GetString(1, "."));
                            }
                        }
                    }
                }
                else
                {
                    if (express.IndexOf("lambda ", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        string[] propertys = _var.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var p in propertys)
                        {
                            if (!fieldKeys.Contains(p))
                            {
                                fieldKeys.Add(p);
                            }
                        }
                    }
                    fieldKeys.Add(_var.GetString(1, "."));
                }
            }
        }
        #endregion


        /// <summary>
        /// 创建操作结果
        /// </summary>
        /// <returns></returns>
        protected virtual IOperationResult CreateOperationResult()
        {
            // Wraps the current DataEntities together with the start index, so DataEntities must
            // be set first, as both Excute overloads do.
            return new OperationResult(this.DataEntities, this._entityListStartIndex);
        }

        #region 校验
        /// <summary>
        /// 对业务对象进行校验
        /// </summary>
        /// <returns>true：校验通过，false：校验未通过</returns>
        protected virtual bool Validate()
        {
            #region 对目标单据进行校验
            // Always returns true. Failures are reported by filling ValidationErrors and setting
            // IsSuccess to false. With the ignore-warning option set, warnings are left out of the
            // stored list.
            ValidateContext validate = TryValidate();
            //没有对错误进行检查的标志

            if (OperateOptionUtils.GetIgnoreWarning(Option))
            {
                this.OperationResult.ValidationErrors = validate.Error().Where(p => p.Level != ErrorLevel.WARNING).ToList();

            }
            else
            {
                this.OperationResult.ValidationErrors = validate.Error();
            }
            if (this.OperationResult.ValidationErrors.Count > 0)
            {
                OperationResult.IsSuccess = false;
            }

            #endregion 对目标单据进行校验
            return true;
        }
        /// <summary>
        /// 尝试校验
        /// </summary>
        /// <returns>校验上下文</returns>
        protected ValidateContext TryValidate()
        {
            // Builds validators from metadata, from database registrations and from plug-ins, then
            // validates DataEntities. The errors are read from the returned context, and the list
            // the service outputs is not used.
            List<ValidationErrorInfo> lstValidationError;
            bool ignoreWarning = this.Option != null ? OperateOptionUtils.GetIgnoreWarning(this.Option) : false;
            ValidateContext ctx = this.CreateValidateContext(ignoreWarning);
            ctx.Option = this.Option;
            ValidationService validationService = this.CreateValidationService();
            List<AbstractValidator> validators = new List<AbstractValidator>();
            this.AddValidators(validators);
            this.PlugInProxy.FireOnAddValidators(new AddValidatorsEventArgs(validators, this.DataEntities));
            // 因为有的插件会修改ignoreWarning，所以需要重新设置ignoreWarning
            OperateOptionUtils.SetIgnoreWarning(this.Option, ignoreWarning);
            validationService.Validators = validators.ToArray();
            validationService.TryValidate(this.DataEntities, ctx, out lstValidationError);

            return ctx;
        }

        /// <summary>
        /// 创建校验上下文
        /// </summary>
        /// <param name="IgnoreWarning">是否校验警告</param>
        /// <returns>校验上下文</returns>
        protected virtual ValidateContext CreateValidateContext(bool IgnoreWarning)
        {
            FunctionManage _func = this.GetFunctionLib(this.Context);
            // Uses _subBusinessInfo, so when entities were loaded by id the validators see only
            // the prepared fields.
            return new ValidateContext(Enum_TimingPoint.ValidateWhenExecuteOperation, this._subBusinessInfo, _func, FormOperation.Operation, IgnoreWarning);
        }

        /// <summary>
        /// 创建校验服务
        /// </summary>
        /// <returns>校验服务</returns>
        protected virtual ValidationService CreateValidationService()
        {
            // Uses the same monitoring switch that Initialize uses for the plug-in proxy.
            if (Kingdee.BOS.Apm.ApmConfig.IsOpenApm())
            {
                return Kingdee.BOS.Apm.ApmProxyHelper.CreateProxy<ValidationService>(typeof(ValidationService), this.Context);
            }
            return new ValidationService(this.Context);
        }
        /// <summary>
        /// 添加校验器
        /// </summary>
        /// <param name="validators"></param>
        protected virtual void AddValidators(List<AbstractValidator> validators)
        {
            // Used metadata validations come first, then database-registered validators. With the
            // BOS validate flag off, neither is added, though plug-ins can still add their own in
            // TryValidate.
            if (!OperateOptionUtils.GetBOSValidateFlag(Option))
            {
                return;//如果设置了不执行系统校验，则直接返回
            }
            if (this.FormOperation == null)
            {
                return;
            }
            if (this.FormOperation.Validations != null)
            {
                foreach (AbstractValidation item in this.FormOperation.Validations)
                {
                    if (!item.IsUsed)
                    {
                        continue;
                    }
                    AbstractValidator validator = item.CreateValidator();
                    validators.Add(validator);
                }
            }
            AddDynamicValidator(validators);
        }

        private void AddDynamicValidator(List<AbstractValidator> validators)
        {
            // Reads validator classes registered under this form's operation plug-in rows, joined
            // on FID. Faults are written back to each validator row by FENTRYID and that row is
            // skipped, the same way GetDynamicServicePlugIn handles plug-ins.
            string strSql = string.Format("SELECT V.FENTRYID, V.FVALIDATORCLASS FROM {0} P INNER JOIN {1} V ON P.FID=V.FID WHERE P.FFORMID=@FFORMID AND P.FOPERATENUMBER=@FOPERATENUMBER",
                    "T_META_OPERATESERVICEPLUGIN", "T_META_OPERATEVALIDATOR");

            List<SqlParam> parameter = new List<SqlParam>();
            parameter.Add(new SqlParam("@FFORMID", KDDbType.String, BusinessInfo.GetForm().Id));
            parameter.Add(new SqlParam("@FOPERATENUMBER", KDDbType.String, this.FormOperation.Operation));

            DataTable _dataTable = DBUtils.ExecuteDataSet(this.Context, strSql, parameter).Tables[0];

            foreach (DataRow item in _dataTable.Rows)
            {
                string sValidatorClassDisplayInfo = Convert.ToString(item["FVALIDATORCLASS"]);

                int entryId = Convert.ToInt32(item["FENTRYID"]);
                if (string.IsNullOrWhiteSpace(sValidatorClassDisplayInfo))
                {
                    RecodeValidatorErrorMsg(entryId, ResManager.LoadKDString("校验器类型名称不能为空！", "002002000004239", SubSystemType.FORM));
                    continue;
                }
                try
                {
                    Type valType = TypesContainer.GetOrRegister(sValidatorClassDisplayInfo);

                    if (valType == null)
                    {
                        string sValidatorClassErrorDisplayInfo = string.Format(ResManager.LoadKDString("{0}类型反射失败，请检查校验器类名称是否正确！", "002002000004236", SubSystemType.FORM), sValidatorClassDisplayInfo);
                        RecodeValidatorErrorMsg(entryId, sValidatorClassErrorDisplayInfo);
                        continue;
                    }

                    // The first instance only tests the type; the validator that is added is a
                    // second, separate instance.
                    object valObj = System.Activator.CreateInstance(valType);

                    if (valObj != null && valObj is AbstractValidator)
                    {
                        validators.Add((AbstractValidator)System.Activator.CreateInstance(valType));
                        continue;
                    }
                    else
                    {
                        string sValidatorClassErrorDisplayInfo = string.Format(ResManager.LoadKDString("{0}不是正确的校验器类型！", "002002000004237", SubSystemType.FORM), sValidatorClassDisplayInfo);

                        RecodeValidatorErrorMsg(entryId, sValidatorClassErrorDisplayInfo);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    RecodeValidatorErrorMsg(entryId, e.ToString());
                    continue;
                }
            }
        }

        /// <summary>
        /// Writes the message into FERRORMESSAGEV of the validator row. The parameter name differs
        /// from the column name but is used the same way in the SQL and in the parameter list.
        /// </summary>
        private void RecodeValidatorErrorMsg(int entryId, string errorMsg)
        {
            string strSql = String.Format("UPDATE {0} SET FERRORMESSAGEV=@FEEEORMESSAGEV WHERE FENTRYID=@FENTRYID"
                     , "T_META_OPERATEVALIDATOR");

            List<SqlParam> parameter = new List<SqlParam>();

            parameter.Add(new SqlParam("@FEEEORMESSAGEV", KDDbType.String, errorMsg));
            parameter.Add(new SqlParam("@FENTRYID", KDDbType.Int32, entryId));

            DBUtils.Execute(this.Context, strSql, parameter);
        }

        #endregion



        /// <summary>
        /// 读取单据中的单据类型字段控制信息
        /// </summary>
        protected List<BillTypeFieldControl> ReadBillTypeFieldControls(ref bool bBillTypeValueSame)
        {
            // Returns the field control entries of the bill type shared by all DataEntities. It
            // returns an empty list when there are no entities, no bill type field, more than one
            // distinct bill type, the field is not loaded, or the type is not in the field's
            // metadata. Example: three entities of type T1 return T1's entries, while a T1/T2 mix
            // returns empty and sets the flag to false. The flag is never set to true here.
            List<BillTypeFieldControl> controls = new List<BillTypeFieldControl>();
            if (this.DataEntities == null || this.DataEntities.Length == 0)
            {
                return controls;
            }
            BillTypeField field = this.BusinessInfo.GetFieldList().FirstOrDefault(p => p is BillTypeField) as BillTypeField;
            if (field == null)
            {
                return controls;
            }
            var rDDPUos = this.DataEntities.DistinctBy(p => field.RefIDDynamicProperty.GetValue<string>(p));
            //获取不重复的单据类型，如果不重复的单据类型大于1个，那么所有字段控制信息退出校验。
            if (rDDPUos != null && rDDPUos.Count() > 1)
            {
                bBillTypeValueSame = false;
                return controls;
            }
            if (!this.DataEntities[0].DynamicObjectType.Properties.ContainsKey(field.PropertyName))
            {
                return controls;
            }
            var billTypeId = field.RefIDDynamicProperty.GetValue<string>(this.DataEntities[0]);
            // Bill type ids are compared as strings against the Id of each metadata entry.
            DynamicObject billType = field.BillTypeInfo.Find(p => p["Id"].ToString().Equals(billTypeId));
            if (billType != null)
            {
                controls = ((BillType)billType).FieldControlEntries;
            }
            if (controls == null)
            {
                controls = new List<BillTypeFieldControl>();
            }
            return controls;
        }

        /// <summary>
        /// 构造单据必录列的校验器
        /// </summary>
        /// <param name="field"></param>
        /// <param name="typeFieldControls"></param>
        protected List<AbstractValidator> BuildFieldValidation(Field field, Dictionary<string, BillTypeFieldControl> typeFieldControls)
        {
            // Starts from the field's own validators. When none of them is a required validation
            // and the bill type marks the field as must-input, a required validator bound to the
            // field's entity is added. Example: FDate with no required rule and MustInput true
            // gains one, while a field that already has a required rule ignores the bill type
            // control.
            List<AbstractValidator> tmpValidates = this.ReadFieldValidators(field);
            if (tmpValidates.FirstOrDefault(p => p.Validation is Kingdee.BOS.Core.Metadata.FormValidationElement.RequiredValidation) != null)//如果该字段已经设置过必录
            {
                return tmpValidates;
            }
            if (!typeFieldControls.ContainsKey(field.Key))
            {
                return tmpValidates;
            }
            BillTypeFieldControl control = typeFieldControls[field.Key];
            if (control != null && control.MustInput)
            {
                RequiredValidation required = new RequiredValidation();
                required.FieldKey = field.Key;
                required.DisplayToFieldKey = new LocaleValue(field.Key);
                AbstractValidator requiredValidator = required.CreateValidator();
                requiredValidator.EntityKey = field.Entity.Key;
                tmpValidates.Add(requiredValidator);
            }
            return tmpValidates;
        }
        /// <summary>
        /// 读取字段中的校验器
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        protected List<AbstractValidator> ReadFieldValidators(Field field)
        {
            // Removes scope validators in place from the list GetValidators returned, and only
            // when _ignoreScopeValidate is set.
            List<AbstractValidator> list = field.GetValidators();
            if (this._ignoreScopeValidate && list.Count > 0)
            {
                list.RemoveAll(o => o is ScopeValidator);
            }
            return list;
        }
        #region 修改单据状态

        /// <summary>
        /// 回退状态
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="statusValue"></param>
        private void RollBackBillStatus(DynamicObject[] dataEntities, string statusValue)
        {
            // Restores statuses only for operations that carry a status conversion. Entities with
            // a null status are skipped, and the others are reset only when their current status
            // passes the check for the operation. Example: a Save whose entity now reads "A", with
            // a captured old value "Z", is set back to "Z".
            FormOperation formOperation = this.FormOperation;
            if (formOperation == null)
            {
                return;
            }
            StatusConvertItem statusConvert = formOperation.Parmeter as StatusConvertItem;
            if (statusConvert == null)
            {
                return;
            }
            if ((statusConvert.ConvertStatusKey == null) || (statusConvert.ConvertStatusValue == null))
            {
                return;
            }
            // A blank captured value, such as an original status that was blank, falls back to the
            // operation's target value.
            string convertStatusValue = string.IsNullOrWhiteSpace(statusValue) ? statusConvert.ConvertStatusValue : statusValue;

            BillStatusField statusField = (BillStatusField)this.BusinessInfo.GetField(statusConvert.ConvertStatusKey);
            if (statusField == null)
            {
                return;
            }
            string propertyName = this.BusinessInfo.GetField(statusConvert.ConvertStatusKey).PropertyName;
            foreach (DynamicObject dataEntity in dataEntities)
            {
                if (dataEntity[propertyName] == null)
                {
                    continue;
                }
                string oldStatus = dataEntity[propertyName].ToString().ToUpperInvariant();
                if (formOperation.OperationId == FormOperation.Operation_Draft)
                {
                    if (string.IsNullOrWhiteSpace(oldStatus) || oldStatus == "Z")
                    {
                        statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                        continue;
                    }
                }
                if (formOperation.OperationId == FormOperation.Operation_Save)
                {
                    if (string.IsNullOrWhiteSpace(oldStatus) || oldStatus == "Z" || oldStatus == "A")
                    {
                        statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                        continue;
                    }
                }
                if (formOperation.OperationId == FormOperation.Operation_Submit)
                {
                    if (oldStatus == "Z" || oldStatus == "A" || oldStatus == "D")
                    {
                        statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                        continue;
                    }
                }
            }
        }
        /// <summary>
        /// 设置单据状态
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="statusValue"></param>
        /// <param name="bEnforce">是否强制设置状态</param>
        protected void SetBillStatus(DynamicObject[] dataEntities, string statusValue, bool bEnforce = false)
        {
            #region
            // Moves each entity to the target status when its current status is allowed for the
            // operation, and records the operator and date. For forms whose key is not a string,
            // it publishes each id's status as read before the change in the option. bEnforce sets
            // the status on every entity, including ones with a null status, and skips all other
            // work for them.
            Dictionary<string, bool> firstSaveFlag = null;
            if (this.Option.TryGetVariableValue<Dictionary<string, bool>>("FirstSaveFlag", out firstSaveFlag))
            {
                firstSaveFlag.Clear(); //避免第一次保存会影响以后的所有保存，导致保存后无法带弹出框
            }
            #endregion
            FormOperation formOperation = this.FormOperation;
            if (formOperation == null)
            {
                return;
            }
            StatusConvertItem statusConvert = formOperation.Parmeter as StatusConvertItem;
            if (statusConvert == null)
            {
                return;
            }
            if (statusConvert.ConvertStatusKey == null || statusConvert.ConvertStatusValue == null)
            {
                return;
            }
            string convertStatusValue = string.IsNullOrWhiteSpace(statusValue) ? statusConvert.ConvertStatusValue : statusValue;

            BillStatusField statusField = (BillStatusField)this.BusinessInfo.GetField(statusConvert.ConvertStatusKey);
            if (statusField == null)
            {
                return;
            }

            TimeService tService = new TimeService();
            DateTime nowTime = tService.GetSystemDateTime(this.Context);

            string propertyName = this.BusinessInfo.GetField(statusConvert.ConvertStatusKey).PropertyName;
            // Only forms whose key is not a string record old statuses, keyed by the id converted
            // to Int64 with 0 as the fallback.
            bool isNumberKeyBillOperation = !(this.BusinessInfo.GetForm().PkFieldType == EnumPkFieldType.String);

            Dictionary<long, string> dicNewStatus = new Dictionary<long, string>();
            foreach (DynamicObject dataEntity in dataEntities)
            {
                if (bEnforce)
                {
                    statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                    continue;
                }
                if (dataEntity[propertyName] == null)
                {
                    continue;
                }
                string oldStatus = dataEntity[propertyName].ToString().ToUpperInvariant();
                if (isNumberKeyBillOperation)
                {
                    // When two entities share an id, the later entity's old status wins.
                    dicNewStatus[ObjectUtils.Object2Int64(dataEntity["Id"], 0)] = oldStatus;
                }
                // Example: Save on a new entity with a blank status sets the target value and
                // marks the entity as first-saved. Save on an entity whose status is outside
                // blank, Z and A leaves the status alone, but operator and date are still stamped
                // below.
                if (formOperation.OperationId == FormOperation.Operation_Draft && (string.IsNullOrWhiteSpace(oldStatus) || oldStatus == "Z"))
                {
                    statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                }
                else if (formOperation.OperationId == FormOperation.Operation_Save && (string.IsNullOrWhiteSpace(oldStatus) || oldStatus == "Z" || oldStatus == "A"))
                {
                    statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                    if (string.IsNullOrWhiteSpace(oldStatus) || oldStatus == "Z")
                    {
                        if (firstSaveFlag == null)
                        {
                            firstSaveFlag = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                            this.Option.SetVariableValue("FirstSaveFlag", firstSaveFlag);
                        }
                        // The first-save key is the form id, then '_', then the entity's first
                        // property value.
                        string key = string.Format("{0}_{1}", this.BusinessInfo.GetForm().Id, Convert.ToString(dataEntity[0]));
                        firstSaveFlag[key] = true;
                    }
                }
                else if (formOperation.OperationId == FormOperation.Operation_Submit)//提交时，删除性为非保留的单据仍然变为已审核，导致历史记录缺失。
                {
                    if (oldStatus == "Z" || oldStatus == "A" || oldStatus == "D")
                    {
                        statusField.DynamicProperty.SetValue(dataEntity, convertStatusValue);
                    }
                }
                // Creation dates are filled only on Save from status Z. A blank old status does
                // not qualify here, even though it counts as a first save above.
                if (formOperation.OperationId == FormOperation.Operation_Save && !string.IsNullOrWhiteSpace(oldStatus) && oldStatus == "Z")
                {
                    //设置默认的创建日期
                    UpdateCreateDateTimeField(nowTime, dataEntity);
                }

                // Runs for every entity with a non-null status, including entities whose status
                // did not change.
                this.SetOperationInfo(dataEntity, statusField);
            }
            if (isNumberKeyBillOperation)
            {
                // The map holds the statuses read before the change, not the new ones, whatever
                // the variable name suggests. The status key tells readers of the option which
                // field the map belongs to.
                Option.SetVariableValue("BW_ConvertStatusKey", statusConvert.ConvertStatusKey);
                Option.SetVariableValue("BW_DicIdAndStatus", dicNewStatus);
            }
        }


        /// <summary>
        /// Sets each creation date field present on the entity's type to the given time, but only
        /// when the field is empty or DateTime.MinValue, so dates set earlier are kept.
        /// Convert.ToDateTime(null) yields MinValue, so an unset value also qualifies.
        /// </summary>
        private void UpdateCreateDateTimeField(DateTime nowTime, DynamicObject dynamicObject)
        {
            IDataEntityProperty temp;
            var fields = this.BusinessInfo.GetFieldList().Where(p => p is CreateDateField).ToArray();
            foreach (var field in fields)
            {
                if (dynamicObject.GetDataEntityType().Properties.TryGetValue(field.PropertyName, out temp))
                {
                    var createDate = Convert.ToDateTime(field.DynamicProperty.GetValue(dynamicObject));
                    if (ObjectUtils.IsNullOrEmpty(createDate) || createDate == DateTime.MinValue)
                    {
                        field.DynamicProperty.SetValue(dynamicObject, nowTime);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the status item for the operation's target value. Unless that item clears its
        /// operation keys, it writes the current user object and UserId into the operator field and
        /// the server time into the date field; when it clears them, both fields are reset. A field
        /// on a sub-header entity is written to the first row of that entity's collection.
        /// </summary>
        private void SetOperationInfo(DynamicObject dynamicObject, BillStatusField statusField)
        {
            StatusItem statusItem = null;
            statusItem = statusField.StatusItems.Where(o => o.StatusValue == ConvertItem.ConvertStatusValue).FirstOrDefault();
            if (statusItem != null)
            {
                var currentObj = dynamicObject;
                UserField userField = this.BusinessInfo.GetField(statusItem.OperationerKey) as UserField;
                if (userField != null)
                {
                    //如果既DynamicObjectType找到关联字段对象
                    if (userField.Entity is SubHeadEntity)
                    {
                        currentObj = ((DynamicObjectCollection)userField.Entity.DynamicProperty.GetValue(dynamicObject))[0];
                    }
                    if (!statusItem.IsClearOperationKey)
                    {
                        this.LoadCurrentOperater(userField);
                        userField.DynamicProperty.SetValue(currentObj, _operater);
                        userField.RefIDDynamicProperty.SetValue(currentObj, this.Context.UserId);
                    }
                    else
                    {
                        userField.DynamicProperty.ResetValue(currentObj);
                        userField.RefIDDynamicProperty.ResetValue(currentObj);
                    }
                }
                Field dateField = this.BusinessInfo.GetField(statusItem.OperationDateKey);
                if (dateField != null)
                {
                    if (dateField.Entity is SubHeadEntity)
                    {
                        currentObj = ((DynamicObjectCollection)dateField.Entity.DynamicProperty.GetValue(dynamicObject))[0];
                    }
                    if (!statusItem.IsClearOperationKey)
                    {
                        ITimeService tService = ServiceHelper.GetService<ITimeService>();
                        DateTime serverDate = tService.GetSystemDateTime(this.Context);
                        dateField.DynamicProperty.SetValue(currentObj, serverDate);
                    }
                    else
                    {
                        dateField.DynamicProperty.ResetValue(currentObj);
                    }
                }
            }

        }
        /// <summary>
        /// Loads the user once per instance with the operator field's reference type, so the same
        /// object is assigned to every entity in the run.
        /// </summary>
        private void LoadCurrentOperater(UserField field)
        {
            if (this._operater == null)
            {
                DynamicObjectType objectType = (DynamicObjectType)((IComplexProperty)field.DynamicProperty).ComplexPropertyType;
                ViewService viewService = new ViewService();
                _operater = viewService.LoadSingle(this.Context, this.Context.UserId, objectType);
            }
        }

        /// <summary>
        /// Returns the entity's current status in upper case, or "" when the operation has no
        /// status conversion key.
        /// </summary>
        protected string GetCurrentStatusValue(Context ctx, BusinessInfo info, DynamicObject dataEntities)
        {
            string sStatus = "";
            info.GetForm();
            FormOperation formOperation = this.FormOperation;
            if (formOperation != null)
            {
                StatusConvertItem statusConvert = formOperation.Parmeter as StatusConvertItem;
                if (statusConvert != null)
                {
                    if (statusConvert.ConvertStatusKey != null)
                    {
                        sStatus = info.GetField(statusConvert.ConvertStatusKey).PropertyName;
                    }
                }
            }
            if (sStatus != "")
            {
                return dataEntities[sStatus].ToString().ToUpperInvariant();
            }
            return "";
        }

        /// <summary>
        /// With parameters, the first one selects the name: "0" reject, "1" audit, "2" unaudit, and
        /// any other value gives "". Without parameters, the operation's own name is used.
        /// </summary>
        protected string GetOperationName(FormOperation operation, List<object> paras)
        {
            string sOperationName = "";
            if (paras != null)
            {
                string iOperation = paras[0].ToString();
                if (iOperation == "0") //驳回
                {
                    sOperationName = ResManager.LoadKDString("驳回", "002002030002101", SubSystemType.FORM);
                }
                else if (iOperation == "1") //审核
                {
                    sOperationName = ResManager.LoadKDString("审核", "002002030002104", SubSystemType.FORM);
                }
                else if (iOperation == "2") //反审核
                {
                    sOperationName = ResManager.LoadKDString("反审核", "002002030002107", SubSystemType.FORM);

                }
            }
            else
                sOperationName = (string)operation.OperationName;

            return sOperationName;
        }
        #endregion

        /// <summary>
        /// 返回处理结果Id值
        /// </summary>
        /// <returns></returns>
        protected object[] GetCurrentIds()
        {
            // Keys are read through each row's "Id" property, in row order.
            return this.OperationResult.Rows.Select(p => p["Id"]).ToArray();
        }

        /// <summary>
        /// 通过后台服务插件方式执行自定义代码
        /// </summary>
        /// <param name="objs">数据集合</param>
        /// <param name="iActionPoint">执行时点</param>
        protected void InvokeFormBusiness(DynamicObject[] objs, int iActionPoint = 0)
        {
            // Runs, in list order, every created service whose action point equals iActionPoint.
            // Services that support action points use the definition's ActionPoint, and others use
            // their own. Non-batch services run once per entity; batch services run once with all
            // entities. A failed result throws KDBusinessException, and warning results are
            // gathered into a single WARNING validation error. Example: three entities each
            // returning a warning give one error with three lines.
            if (this.FormOperation == null)
            {
                return;
            }
            if (this._appBusinessServices != null && this._appBusinessServices.Count > 0 && this._metaFormBusinessList != null)
            {
                StringBuilder sbMessage = new StringBuilder();
                foreach (FormBusinessService service in this._appBusinessServices)
                {
                    if (!_dctCacheService.ContainsKey(service.Id))
                    {
                        continue;
                    }
                    IAppFormBusinessService appService = this._dctCacheService[service.Id];
                    if (appService != null)
                    {
                        bool isAtActionPoint = false;
                        // Example: a service that supports action points, whose definition says 1,
                        // runs only in the call after the operation.
                        isAtActionPoint = isAtActionPoint || (appService.SupportActionPoint && service.ActionPoint == iActionPoint); //支持切面后保存metadata的ActionPoint字段到缓存中
                        isAtActionPoint = isAtActionPoint || ((!appService.SupportActionPoint && appService.ActionPoint == iActionPoint));
                        if (isAtActionPoint)
                        {
                            if (!appService.RequestBatchProcess)
                            {
                                foreach (DynamicObject obj in objs)
                                {
                                    OperateResult result = ExecuteFormBusinessService(appService, obj, service);
                                    if (!result.SuccessStatus)
                                    {
                                        throw new KDBusinessException("", result.Message);
                                    }
                                    if (result.MessageType == MessageType.Warning)
                                    {
                                        sbMessage.AppendLine(result.Message);
                                    }
                                }
                            }
                            else
                            {
                                int iRow = 0;
                                // iRow++ inside Select numbers the rows as ToArray enumerates
                                // them, giving 0, 1, 2 and so on.
                                OperateResult result = ExecuteFormBusinessService(appService, objs.Select(p => new ExtendedDataEntity(p, 0, iRow++)).ToArray(), service);
                                if (!result.SuccessStatus)
                                {
                                    throw new KDBusinessException("", result.Message);
                                }
                                if (result.MessageType == MessageType.Warning)
                                {
                                    sbMessage.AppendLine(result.Message);
                                }
                            }
                        }
                    }
                }
                string message = sbMessage.ToString();
                if (message.Length > 0)
                {
                    // The warning is keyed by the first entity's Id. objs is non-empty here
                    // because CallOperation calls this only when DataEntitys has items.
                    this.OperationResult.ValidationErrors.Add(new ValidationErrorInfo(ResManager.LoadKDString("自定义服务校验错误", "002002030007984", SubSystemType.FORM), Convert.ToString(objs[0]["Id"]), 0, 0, "E0", message, null, ErrorLevel.WARNING));
                }
            }
        }

        /// <summary>
        /// A definition without a class name takes its class and default raise type from the type
        /// metadata matching its ActionId. The type is resolved by name and instantiated through
        /// the monitoring proxy or through Activator. An instance that is not an
        /// IAppFormBusinessService becomes null and is not cached. Created instances go into both
        /// caches.
        /// </summary>
        private IAppFormBusinessService CreateAppBusinessServiceInstance(FormBusinessService service)
        {
            if (service == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(service.ClassName))
            {
                FormBusinessServiceType serviceType = this._metaFormBusinessList.FirstOrDefault(p => p.Id.Equals(service.ActionId));
                if (serviceType != null)
                {
                    service.ClassName = serviceType.ClassName;
                    service.DefaultRaiseEventType = (RaiseEventType)serviceType.DefaultRaiseType;
                }
            }
            if (service.ClassName != null)
            {
                Type type = TypesContainer.GetOrRegister(service.ClassName);
                if (type != null)
                {
                    IAppFormBusinessService instance;
                    if (Kingdee.BOS.Apm.ApmConfig.IsOpenApm())
                    {
                        instance = Kingdee.BOS.Apm.ApmProxyHelper.CreateProxy<IAppFormBusinessService>(type);
                    }
                    else
                    {
                        instance = System.Activator.CreateInstance(type) as IAppFormBusinessService;
                    }
                    if (instance != null)
                    {
                        this._cacheService.Add(instance);
                        this._dctCacheService.Add(service.Id, instance);
                    }
                    return instance;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the cached list for this database id. On first use it loads every
        /// BOS_FormBusinessServiceType record and stores the list under that id; a later
        /// AddOrUpdate for the same id replaces the stored list.
        /// </summary>
        private List<FormBusinessServiceType> GetAllFormBusiness(Context ctx)
        {
            List<FormBusinessServiceType> formBusinessType;
            _cacheDctFormBusinessType.TryGetValue(ctx.DBId,out formBusinessType);
            if (formBusinessType == null)
            {
                lock (_lockobject)
                {
                    if (formBusinessType == null)
                    {
                        formBusinessType = new List<FormBusinessServiceType>();
                        BusinessDataReader reader = new BusinessDataReader(ctx);
                        DynamicObject[] objs = reader.Load("BOS_FormBusinessServiceType", null, null);
                        foreach (DynamicObject obj in objs)
                        {
                            FormBusinessServiceType type = new FormBusinessServiceType(obj);
                            formBusinessType.Add(type);
                        }
                        _cacheDctFormBusinessType.AddOrUpdate(ctx.DBId, formBusinessType, (k,f) =>{ return formBusinessType;});
                    }
                }
            }
            return formBusinessType;
        }
        /// <summary>
        /// 执行自定义代码
        /// </summary>
        /// <param name="iBusiness"></param>
        /// <param name="dataObject"></param>
        /// <param name="service"></param>
        /// <returns>返回：true--成功，false--失败</returns>
        private OperateResult ExecuteFormBusinessService(IAppFormBusinessService iBusiness, DynamicObject dataObject, FormBusinessService service)
        {
            // Runs one service for one entity. The arguments carry a new sequential GUID as
            // OperationId, the OperateResult and the option. When the definition has a
            // precondition, it is evaluated against this entity through a row model on the first
            // entity of _subBusinessInfo, and a false result returns success without calling the
            // service. The returned result holds whatever the service wrote into the OperateResult
            // it was given.
            Dictionary<string, object> dicActionArgList = new Dictionary<string, object>();
            OperateResult operateResult = new OperateResult();
            operateResult.SuccessStatus = true;

            dicActionArgList["OperationId"] = SequentialGuid.NewGuid().ToString();
            dicActionArgList["OperateResult"] = operateResult;
            dicActionArgList["OperateOption"] = Option;

            FunctionManage _manage = this.GetFunctionLib(this.Ctx);
            //增加判断是否满足服务类型中自定义的前置条件，如果满足才执行
            if (!string.IsNullOrWhiteSpace(service.PreCondition))
            {
                using (DynamicFormModelProxy _DynamicFormModelProxy = DynamicFormModelHelper.CreateModelProxy(Context, _subBusinessInfo, null))
                {
                    DynamicRowModel _rowModel = new DynamicRowModel(this._subBusinessInfo.Entrys[0].Key, _DynamicFormModelProxy);

                    VerifyExpressionParameter _verfParam = new VerifyExpressionParameter(_rowModel, ConditionParser.PrepareExpression(service.PreCondition), _manage);
                    _verfParam.RowModel = _rowModel;
                    _verfParam.ActiveRow = dataObject;
                    _DynamicFormModelProxy.DataObject = dataObject;
                    if (!ConditionParser.VerifyExpression(_verfParam))
                    {
                        return operateResult;
                    }
                }
            }
            AppBusinessServiceArgs args = new AppBusinessServiceArgs(Context, BusinessInfo, _subBusinessInfo, dataObject, service, dicActionArgList) { FormOperation = this.FormOperation, Option = Option };
            iBusiness.DoAction(args);
            return operateResult; //真正业务中，会调用OperateResult类的AddSuccessResult，AddFailedResult两个方法,设置OperateResult的状态信息。
        }
        /// <summary>
        /// 执行自定义代码
        /// </summary>
        /// <param name="iBusiness"></param>
        /// <param name="dataEntities"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        private OperateResult ExecuteFormBusinessService(IAppFormBusinessService iBusiness, ExtendedDataEntity[] dataEntities, FormBusinessService service)
        {
            // The batch form evaluates the precondition for each entity and passes on only those
            // that satisfy it; without a precondition, every entity is passed. When none satisfies
            // it, the service is not called and success is returned. Example: of four entities,
            // two satisfy, so DoActionBatch receives those two.
            bool isConditionSatisfied = false;
            List<ExtendedDataEntity> satisfiedDataEntities = new List<ExtendedDataEntity>();

            Dictionary<string, object> dicActionArgList = new Dictionary<string, object>();
            OperateResult operateResult = new OperateResult();
            operateResult.SuccessStatus = true;


            dicActionArgList["OperationId"] = SequentialGuid.NewGuid().ToString();
            dicActionArgList["OperateResult"] = operateResult;
            dicActionArgList["OperateOption"] = Option;

            //增加判断是否满足服务类型中自定义的前置条件，如果满足才执行
            if (!string.IsNullOrWhiteSpace(service.PreCondition))
            {
                FunctionManage _manage = this.GetFunctionLib(this.Ctx);

                using (DynamicFormModelProxy _DynamicFormModelProxy =
                    DynamicFormModelHelper.CreateModelProxy(Context, _subBusinessInfo, null))
                {
                    DynamicRowModel _rowModel = new DynamicRowModel(this._subBusinessInfo.Entrys[0].Key, _DynamicFormModelProxy);

                    VerifyExpressionParameter _verfParam = new VerifyExpressionParameter(_rowModel, ConditionParser.PrepareExpression(service.PreCondition), _manage);
                    _verfParam.RowModel = _rowModel;
                    foreach (ExtendedDataEntity dataEntity in dataEntities)
                    {
                        _verfParam.ActiveRow = dataEntity.DataEntity;
                        _DynamicFormModelProxy.DataObject = dataEntity.DataEntity;
                        if (ConditionParser.VerifyExpression(_verfParam))
                        {
                            satisfiedDataEntities.Add(dataEntity);
                            isConditionSatisfied = true;
                        }
                    }
                }
            }
            else
            {
                satisfiedDataEntities.AddRange(dataEntities);
            }
            if (satisfiedDataEntities.Count <= 0)
            {
                // 如果没有满足条件的数据，直接返回成功
                return operateResult;
            }
            // isConditionSatisfied is true only when the precondition loop matched something, so
            // the filtered array is passed then and the full array otherwise, which is the same
            // set when there is no precondition.
            AppBusinessServiceArgs args = new AppBusinessServiceArgs(Context, BusinessInfo, _subBusinessInfo, isConditionSatisfied ? satisfiedDataEntities.ToArray() : dataEntities, service, dicActionArgList) { FormOperation = this.FormOperation, Option = Option };
            iBusiness.DoActionBatch(args);
            return operateResult; //真正业务中，会调用OperateResult类的AddSuccessResult，AddFailedResult两个方法,设置OperateResult的状态信息。
        }

        /// <summary>
        /// 装载当前表存储过程
        /// </summary>
        /// <param name="info"></param>
        /// <param name="seqReader"></param>
        protected void VerifyAndCreateSequenceByAllTable(BusinessInfo info, SequenceReader seqReader)
        {
            // Runs inside a scope opened with TransactionScopeOption.Suppress, outside the failed
            // operation's transaction.
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                // For each entity with a table name and an int or long key, its sequence is
                // verified. Split tables are checked as table_suffix for every entity, with the
                // int flag following the entity's key type. Example: table T_X with split suffix A
                // checks T_X and T_X_A.
                foreach (Entity entity in info.Entrys)
                {
                    //只有单据才需要处理表ID
                    if (!string.IsNullOrEmpty(entity.TableName))
                    {
                        //只有为长整型或者整数时才处理表头ID
                        if (entity.PkFieldType == typeof(int) || entity.PkFieldType == typeof(long))
                        {
                            seqReader.VerifyAndCreateSequence(entity.TableName, entity.PkFieldType == typeof(int));
                        }
                    }
                    foreach (SplitTable table in entity.SplitTables)
                    {
                        seqReader.VerifyAndCreateSequence(String.Format("{0}_{1}", entity.TableName, table.Suffix), entity.PkFieldType == typeof(int));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the library lazily into a static field with a double check under the lock. The ctx
        /// argument matters only on the first load; every later context gets that same library.
        /// </summary>
        protected Kingdee.BOS.Core.Metadata.Expression.FuncDefine.FunctionManage GetFunctionLib(Context ctx)
        {
            if (_functionLib == null)
            {
                lock (_lockobject)
                {
                    if (_functionLib == null)
                    {
                        FunctionService service = new FunctionService();
                        _functionLib = service.GetFunctionLib(ctx);
                    }
                }
            }
            return _functionLib;
        }

        /// <summary>
        /// 保存时更新代码规则流水号
        /// </summary>
        /// <param name="dataEntities">数据集合</param>
        protected void UpdateBillNoWhenSave(DynamicObject[] dataEntities)
        {
            // 处理思路：
            //   在保存单据时递增编码并管理状态
            if (dataEntities == null)
                return;

            if (dataEntities.Length == 0)
                return;

            string sBillNoPropName = null;
            // 获取单据编码属性，非编码类型单据可能返回为null
            Field _billNField = this.BusinessInfo.GetBillNoField();
            if (_billNField == null)
                return;
            sBillNoPropName = _billNField.PropertyName;

            // 递增代码规则流水号
            var Parameter = new Dictionary<string, object>();
            // Both values are passed to GetBillNo as 1. Numbers are written back by position only
            // when one result per entity came back, and a blank result leaves that entity's number
            // unchanged.
            Parameter["CodeTime"] = 1;
            Parameter["UpdateMaxNum"] = 1;

            // 为保存时的单号更新代码规则流水号
            BusinessDataService service = new BusinessDataService();
            var list = service.GetBillNo(Context, this.BusinessInfo, dataEntities, Parameter, "");
            // 把生成的编码更新到数据包上
            if (list != null && list.Count == dataEntities.Length)
            {
                for (int i = 0; i < dataEntities.Length; i++)
                {
                    if (!string.IsNullOrEmpty(list[i].BillNo))//如果编码重复，可能返回空，此刻不能更新业务编码数据。
                    {
                        dataEntities[i][sBillNoPropName] = list[i].BillNo;
                    }
                }
            }
        }



        #region 补中断的编码

        /// <summary>
        /// 操作完成以后的编码补全
        /// </summary>
        /// <param name="objs"></param>
        [Obsolete]
        protected void DeleteCompletedBillNo(DynamicObject[] objs)
        {
            // Acts only when the obsolete isRepairBillNo flag is set.
            if (this.isRepairBillNo)
            {
                BillCodeRuleService service = new BillCodeRuleService(this.Context);
                service.Businessinfo = this.BusinessInfo;
                service.DeleteBillNoInCache(objs);
            }
        }

        #endregion

        /// <summary>
        /// 清除交互标志
        /// </summary>
        private void ClearInteractionFlag()
        {
            //清除总体交互结果交互操作pattern的标志
            if (this.InteractionResult.InteractionContext != null && !this.InteractionResult.InteractionContext.Option.GetIgnoreInteractionFlag())
            {
                // Dereferences InteractionResult, so OperationResult must be an interaction result
                // here. Each option is cleared only when it does not carry its ignore-interaction
                // flag.
                this.InteractionResult.InteractionContext.Option.ClearInteractionFlag();
            }
            //清除服务中交互操作的标志
            if (!this.Option.GetIgnoreInteractionFlag())
            {
                this.Option.ClearInteractionFlag();
            }
        }

        /// <summary>
        /// 写操作日志
        /// </summary>
        protected virtual void WriteLog()
        {
            // Writes one log entry for each successful result that has a primary key, and only
            // when the operation writes logs, a result exists and the option flag allows it. Each
            // logged result is marked HadWriteLog. The message is the result message, followed by
            // its extra message on a new line when one is present.
            if ((this.FormOperation == null) || !this.FormOperation.WriteOperateLog)
            {
                return;
            }
            if (this.OperationResult == null)
            {
                return;
            }
            if (this._notWriteOperationLogFlag)
            {
                return;
            }
            OperateResult[] operateResultArray = ((OperateResult[])this.OperationResult.OperateResult.ToArray<OperateResult>());
            List<LogObject> list = new List<LogObject>();
            foreach (OperateResult obj in operateResultArray)
            {
                if ((obj.PKValue != null) && obj.SuccessStatus)
                {
                    string message = obj.Message + (ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj.ExtraMessage) ? string.Empty : "\r\n" + obj.ExtraMessage);
                    list.Add(this.GetLogObject(message, obj.PKValue.ToString()));
                    obj.HadWriteLog = true;//操作日志已写
                }
            }
            if (list.Count > 0)
            {
                //调用业务类方法，批量写业务操作日志
                ILogService logService = ServiceHelper.GetService<ILogService>();
                logService.BatchWriteLog(this.Context, list);
            }
        }

        /// <summary>
        /// 获取操作日志对象
        /// </summary>
        protected LogObject GetLogObject(string strDesc, string pkValue = "")
        {
            // Finds the successful entity by its Id string, then by msterId for forms based on
            // entries. From it, the main or use organization id and the bill number are taken when
            // they are loaded. The subsystem comes from the option, or else from the form.
            // Example: pk "100" matching an entity with organization id 1 and number "N1" gives
            // BizOrgId 1 and EncodeId "N1".
            long bizOrgId = 0;
            string EncodeId = "";
            if (OperationResult != null)
            {
                if (OperationResult.SuccessDataEnity != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(pkValue))
                {
                    var successEntity = OperationResult.SuccessDataEnity.FirstOrDefault(a => a["Id"].ToString() == pkValue);
                    if (successEntity == null)
                        successEntity = OperationResult.SuccessDataEnity.FirstOrDefault(a => a.DynamicObjectType.Properties.ContainsKey("msterId") && a["msterId"].ToString() == pkValue);//适用分录业务对象
                    OrgField field = GetMainOrUseOrgField(BusinessInfo);
                    if (field != null && successEntity != null && successEntity.Contains(field.PropertyName + "_Id"))
                    {
                        bizOrgId = long.Parse(successEntity[field.PropertyName + "_Id"].ToString());
                    }
                    if (BillNoFiled != null && successEntity != null && successEntity.Contains(BillNoFiled.PropertyName) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(successEntity[BillNoFiled.PropertyName]))
                    {
                        EncodeId = successEntity[BillNoFiled.PropertyName].ToString();
                    }
                }
            }
            string subSys = Option.GetVariableValue<string>("BOS_Operation_OpenParameter_SubSystemId", string.Empty);
            return new LogObject()
            {
                pkValue = pkValue,
                Description = strDesc,
                OperateName =(string)this.FormOperation.OperationName,
                ObjectTypeId = BusinessInfo.GetForm().Id,
                SubSystemId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(subSys) ? BusinessInfo.GetForm().SubsysId : subSys,
                Environment = OperatingEnvironment.BizOperate,
                BizOrgId = bizOrgId,
                EncodeId = EncodeId
            };

        }
        private OrgField GetMainOrUseOrgField(BusinessInfo businessInfo)
        {
            // ElementType 400 uses the use-org field and 100 the main organization field. Other
            // types have no field, so the log keeps organization 0.
            OrgField field = null;
            if (businessInfo.GetForm().ElementType == 400)
            {
                field = businessInfo.GetField(businessInfo.GetForm().UseOrgFieldKey) as OrgField;
            }
            else if (businessInfo.GetForm().ElementType == 100)
            {
                if (businessInfo.MainOrgField != null)
                {
                    field = businessInfo.MainOrgField;
                }
            }
            return field;
        }
        /// <summary>
        /// 保存成功后清除单据转换携带信息中的附件
        /// </summary>
        private void RemoveConvertTakeInfo()
        {
            // Applies only to Save and Draft. It clears the attachments in the convert carry-over
            // info of every entity whose Id is among the keys of successful results. Keys are
            // compared with object equality.
            if (!StringUtils.EqualsIgnoreCase(this.FormOperation.Operation, "Save") && !StringUtils.EqualsIgnoreCase(this.FormOperation.Operation, "Draft"))
            {
                return;
            }
            if (DataEntities == null || DataEntities.Length <= 0)
            {
                return;
            }
            var lstKey = OperationResult.OperateResult.Where(x => x.SuccessStatus).Select(x => x.PKValue).ToList();
            if (!lstKey.Any())
            {
                return;
            }
            foreach (DynamicObject obj in this.DataEntities)
            {
                if (obj.DynamicObjectType.Properties.Contains("BOS_ConvertTakeDataInfo") && lstKey.Contains(obj["Id"]))
                {
                    var info = obj["BOS_ConvertTakeDataInfo"] as ConvertTakeDataInfo;
                    if (info != null)
                    {
                        info.Attchments = null;
                    }
                }
            }
        }

        /// <summary>
        /// 提交网控
        /// </summary>
        private void DoCommitNetworkCtrl()
        {
            // Commits both kinds of pending network control results in scopes opened with
            // Suppress, then clears each one once its commit returns, so a later call does not
            // commit it again.
            if (this.WB_NetWorkCtrlResults != null && this.WB_NetWorkCtrlResults.Count > 0)
            {
                using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Suppress)) //已经在事务中，需要挂起事务再开启一个新的事务
                {
                    Kingdee.BOS.App.Core.NetworkCtrl.NetworkCtrlService service = new Kingdee.BOS.App.Core.NetworkCtrl.NetworkCtrlService();
                    service.BatchCommitNetCtrl(Context, WB_NetWorkCtrlResults);
                    scope.Complete();
                    this.WB_NetWorkCtrlResults = null;
                }
            }
            if (this.BFNetworkCtrlRequest != null && this.BFNetworkCtrlRequest.NetworkCtrlResults != null && this.BFNetworkCtrlRequest.NetworkCtrlResults.Count > 0)
            {
                using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Suppress))
                {
                    Kingdee.BOS.App.Core.NetworkCtrl.BFNetworkCtrlServiceHelper.CommitNetworkCtrl(this.Context, this.BFNetworkCtrlRequest);
                    scope.Complete();
                    this.BFNetworkCtrlRequest = null;
                }
            }
        }

        
    }
}
