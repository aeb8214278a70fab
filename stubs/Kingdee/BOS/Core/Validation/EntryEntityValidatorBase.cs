// Stand-in for the platform's Kingdee.BOS.Core.Validation.EntryEntityValidatorBase<T>: the base of a validator of an entry entity rule of type T.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Validation
{
    public abstract class EntryEntityValidatorBase<T> : AbstractValidator where T : AbstractValidation
    {
        private BusinessInfo _businessInfo;

        public new T Validation
        {
            get { return base.Validation as T; }
            set { base.Validation = value; }
        }

        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);
            this._businessInfo = validateContext.BusinessInfo;
        }

        protected bool IsLocaleField(Field field)
        {
            return field is MultiLangTextField;
        }

        protected bool IsLocaleField(string fieldKey)
        {
            return this._businessInfo != null && this.IsLocaleField(this._businessInfo.GetField(fieldKey));
        }

        // The field's value in a row of its entity (or the bill when the field is on the head).
        protected TValue GetFieldValue<TValue>(Field field, DynamicObject dataEntity)
        {
            if (field == null || field.DynamicProperty == null || dataEntity == null)
            {
                return default(TValue);
            }
            object value = field.DynamicProperty.GetValue(dataEntity);
            if (value == null || value is TValue)
            {
                return (TValue)value;
            }
            return (TValue)Convert.ChangeType(value, typeof(TValue));
        }
    }
}
