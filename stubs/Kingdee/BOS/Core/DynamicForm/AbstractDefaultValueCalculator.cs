// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AbstractDefaultValueCalculator: a field's default is its DefValue; a text default that calls a function of the loader is evaluated.
using System;
using Kingdee.BOS.Core.DynamicForm.Expression;
using Kingdee.BOS.Core.DynamicForm.Function;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public abstract class AbstractDefaultValueCalculator : IDefaultValueCalculator
    {
        private ExpressionEvaluator _evaluator;

        public IDynamicFormModel Model { get; private set; }

        public virtual void Initialize(IDynamicFormModel model)
        {
            this.Model = model;
            _evaluator = null;
        }

        protected abstract IFunctionLoader GetFunctionLoader();

        protected abstract DynamicObject GetLookUpObjectInfo(Context ctx, BaseDataField field, string formId);

        public virtual DateTime GetCurrentUserTime()
        {
            return DateTime.Now;
        }

        public virtual DateTime GetCurrentSystemTime()
        {
            return DateTime.Now;
        }

        public virtual DefaultValue GetDefaltValue(Field field)
        {
            DefaultValue defValue = field == null ? null : field.DefValue;
            string text = defValue == null ? null : defValue.Value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return defValue;
            }
            if (_evaluator == null)
            {
                _evaluator = new ExpressionEvaluator(this.Model, this.GetFunctionLoader());
            }
            return new DefaultValue { Value = _evaluator.Evaluate(text) };
        }
    }
}
