/*
 * Changes the business status of documents. Initialize stores extra parameters. Validate reads the
 * operation parameters and fails the result when no status field is found. The transaction step
 * assigns primary keys before the base transaction. The transaction arguments carry the status
 * field's entity key, the selected entry ids and the stored parameters.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core
{
    public class SetStatus : AbstractSetStatus
    {
        public SetStatus(Context ctx) : base(ctx)
        {
        }

        public void Initialize(BusinessInfo info, string operation, OperateOption option, List<Object> paras)
        {
            base.Initialize(info, operation, option);
            // These parameters are later passed into BeginSetStatusTransactionArgs.
            this.Paras = paras;
        }

        protected override bool Validate()
        {
            bool rs = base.Validate();
            // StatusField is checked only after GetParameters runs.
            this.GetParameters();
            
            if (this.StatusField == null)
            {
                // The missing field is reported as a fatal error and IsSuccess is cleared. The
                // method still returns the base validation result, so failure is signalled through
                // OperationResult.
                this.OperationResult.ValidationErrors.Add(
                    new ValidationErrorInfo("",
                        "",
                        0,
                        0,
                        "",
                        ResManager.LoadKDString("单据缺少业务状态字段!","002002030008008",
                        SubSystemType.BASE),
                    "",
                    ErrorLevel.FatalError));

                this.OperationResult.IsSuccess = false;
                
            }
            return rs;
        }

        protected override void CallOperatinTransaction(DynamicObject[] objs)
        {
            // The type comes from the first object, so an empty array throws here.
            DynamicObjectType type = objs[0].DynamicObjectType;

            SequenceReader seqReader = new SequenceReader(this.Context);
            // Primary keys are assigned from the sequence before the base transaction runs.
            seqReader.AutoSetPrimaryKey(objs, type);

            base.CallOperatinTransaction(objs);
        }

        protected override BeginOperationTransactionArgs CreateBeginOperationTransactionArgs(DynamicObject[] objs)
        {
            // Requires StatusField to be non-null, which Validate checks.
            return new BeginSetStatusTransactionArgs(objs, this.StatusField.EntityKey, this.PkEntryIds, this.Paras);
        }


        protected override void  AddValidators(List<AbstractValidator> validators)
        {
            // Validators injected here come before the base validators.
            InjectionValidators(validators);
            
             base.AddValidators(validators);
        }

        private void InjectionValidators(List<AbstractValidator> validators)
        {
 
        }
    }
}
