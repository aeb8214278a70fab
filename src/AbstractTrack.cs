/*
 * Runs a tracking operation over a set of expanded document nodes. Excute stores the nodes as the
 * data entities, fills in a default business info and result object, raises the plug-in initialize
 * event, optionally validates, and then hands the nodes to ExecuteTrack. The result object is a
 * TrackOperationResult, and a null or empty node array makes validation fail.
 * CallOperatinTransaction wraps the plug-in events and the transaction work in one required
 * transaction scope. It turns any exception into a validation error on the shared OperationResult
 * instead of rethrowing it.
 */
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// DYNAMICFORM相关操作的抽象类
    /// 追踪服务
    /// </summary>
    public abstract class AbstractTrack : AbstractOprerationService
    {
        public AbstractTrack(Context ctx) : base(ctx)
        {

        }

        protected override IOperationResult CreateOperationResult()
        {
            return new TrackOperationResult();
        }

        protected override bool Validate()
        {
            // The value returned by the base check is discarded; only OperationResult.IsSuccess,
            // as it stands after the empty-input check below, decides the result.
            base.Validate();
            if (DataEntities == null || DataEntities.Length <= 0)
            {
                this.OperationResult.IsSuccess = false;
            }
            return this.OperationResult.IsSuccess;
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            try
            {
                // Complete is reached only when every step succeeds; if a step throws, the scope
                // is disposed without Complete, so the work done inside is not committed, and the
                // catch block records the error.
                using (KDTransactionScope transactionScope = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    PlugInProxy.FireBeginOperationTransaction(this.CreateBeginOperationTransactionArgs(objs));
                    InvokeFormBusiness(objs, 0);
                    ExecuteOperatinTransaction(objs);
                    PlugInProxy.FireEndOperationTransaction(new EndOperationTransactionArgs(objs));
                    transactionScope.Complete();
                }

            }
            catch (Exception ex)
            {
                // The exception is swallowed: callers learn of it only through IsSuccess being
                // false and the error appended to ValidationErrors, which is created here if still
                // null.
                this.OperationResult.IsSuccess = false;
                this.OperationResult.IsShowMessage = true;
                if(this.OperationResult.ValidationErrors == null)
                {
                    this.OperationResult.ValidationErrors = new List<ValidationErrorInfo>();
                }

                ValidationErrorInfo rt = null;
                // A KDException supplies its Code as both the error key and the title, while other
                // exceptions use Source in those places; both get the same localized caption and
                // the Error level.
                if (ex is KDException)
                {
                    KDException kdex = ex as KDException;
                    rt = new ValidationErrorInfo(kdex.Code, "", 0, 0, kdex.Code, kdex.Message, ResManager.LoadKDString("上下查", "002002030002113", Kingdee.BOS.Resource.SubSystemType.BASE), ErrorLevel.Error);
                }
                else
                {
                    rt = new ValidationErrorInfo(ex.Source, "", 0, 0, ex.Source, ex.Message, ResManager.LoadKDString("上下查", "002002030002113", Kingdee.BOS.Resource.SubSystemType.BASE), ErrorLevel.Error);
                }
                this.OperationResult.ValidationErrors.Add(rt);

            }
        }

        public override IOperationResult Excute(DynamicObject[] expandNodes)
        {
            DataEntities = expandNodes;
            // An existing sub business info or result object is kept, so a caller may set them
            // before calling; only missing ones get defaults.
            if (this._subBusinessInfo == null)
            {
                this._subBusinessInfo = this.BusinessInfo;
            }
            if (this.OperationResult == null)
            {
                this.OperationResult = this.CreateOperationResult();
            }
            this.PlugInProxy.FireInitializeOperationResult(this.OperationResult);
            // Validation runs only when the operate option asks for it; when it fails,
            // ExecuteTrack is skipped and the result is returned as it is.
            if (OperateOptionUtils.GetValidateFlag(this.Option) && !this.Validate())
            {
                return this.OperationResult;
            }
            ExecuteTrack(expandNodes);

            return this.OperationResult;
        }

        /// <summary>
        /// Subclasses override this to change what tracking does with the nodes; the default passes
        /// them to TrackHelper.BuildBillNodeParent.
        /// </summary>
        protected virtual void ExecuteTrack(DynamicObject[] expandNodes)
        {
            TrackHelper.BuildBillNodeParent(expandNodes);
        }
    }
}
