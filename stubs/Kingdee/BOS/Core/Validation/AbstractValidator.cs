// Stand-in for the platform's Kingdee.BOS.Core.Validation.AbstractValidator: the base of a check run over the rows of one entity before an operation.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Validation
{
    public abstract class AbstractValidator
    {
        // The entity whose rows the validator checks.
        public virtual string EntityKey { get; set; }

        public AbstractValidation Validation { get; set; }

        // Whether the validator runs even where an operation's options turn validation off.
        public bool AlwaysValidate { get; set; }

        public ExtendedDataEntity[] DataEntities { get; set; }

        public ExtendedDataEntitySet ExtendedDataEntitySet { get; private set; }

        public Context Context { get; private set; }

        // The timing points (Enum_TimingPoint names, comma separated) the validator runs at.
        public string TimingPointString { get; set; }

        public List<string> TimingPoints
        {
            get
            {
                return (this.TimingPointString ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            }
        }

        public virtual void InitializeConfiguration(ValidateContext validateContext, Context ctx, ExtendedDataEntitySet extendedDataEntitySet)
        {
            this.ExtendedDataEntitySet = extendedDataEntitySet;
            this.InitializeConfiguration(validateContext, ctx);
        }

        public virtual void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            this.Context = ctx;
            this._businessInfo = validateContext.BusinessInfo;
        }

        public virtual void Initialize(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            this.Context = ctx;
        }

        // The error level of the rule (its LevelId), Error without a rule.
        public ErrorLevel Level
        {
            get { return this.Validation == null ? ErrorLevel.Error : (ErrorLevel)this.Validation.LevelId; }
        }

        private BusinessInfo _businessInfo;

        // True when the validator checks the rows of the bill head.
        public bool ValidateHeadEntity
        {
            get { return this._businessInfo != null && !string.IsNullOrEmpty(this.EntityKey) && this._businessInfo.GetEntity(this.EntityKey) is HeadEntity; }
        }

        // Null when the form has no such entity.
        protected Entity GetEntity(string entityKey, BusinessInfo businessInfo)
        {
            return businessInfo.GetEntity(entityKey);
        }

        // The field of that entity; null when the form has no such field in that entity.
        protected Field GetField(string entityKey, string fieldKey, BusinessInfo businessInfo)
        {
            Field field = businessInfo.GetField(fieldKey);
            if (field == null || (!string.IsNullOrEmpty(entityKey) && field.Entity != null && !string.Equals(field.Entity.Key, entityKey, System.StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            return field;
        }

        // The primary key of the bill a row belongs to (the row's topmost parent).
        protected string GetHeadPkValue(DynamicObject dataEntity)
        {
            DynamicObject head = dataEntity;
            while (head != null && head.Parent is DynamicObject)
            {
                head = (DynamicObject)head.Parent;
            }
            object pk = head == null ? null : head.GetPrimaryKeyValue(false);
            return pk == null ? string.Empty : pk.ToString();
        }

        protected virtual string GetPkFieldValue(Entity entity, DynamicObject dynamicObject)
        {
            object pk = dynamicObject == null ? null : dynamicObject.GetPrimaryKeyValue(false);
            return pk == null ? string.Empty : pk.ToString();
        }

        // Checks the rows and reports what is wrong to the context; the base reports nothing.
        public virtual void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
        }
    }
}
