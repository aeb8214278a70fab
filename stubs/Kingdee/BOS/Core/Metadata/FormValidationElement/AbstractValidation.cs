// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.AbstractValidation: a validation rule of a form's metadata, the settings a validator runs with.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public abstract class AbstractValidation : Element
    {
        // A condition on the row; the rule checks only rows that meet it. Empty checks every row.
        public string PreCondition { get; set; }

        // The rule's expression (its settings, in the form each validator reads).
        public string Express { get; set; }

        public string EntityKey { get; set; }

        public string FieldKey { get; set; }

        // The field(s) an error is shown on.
        public string DisplayToFieldKey { get; set; }

        // The ErrorLevel of the errors the rule reports.
        public int LevelId { get; set; }

        public LocaleValue Description { get; set; } = new LocaleValue();

        public bool IsUsed { get; set; } = true;

        // The field keys an operation loads for the expression, once worked out.
        public List<string> ExpressRefFields { get; set; }

        // The field keys the expression refers to, once worked out.
        public List<string> ExpressRefFieldsExt { get; set; }

        // The validator of this library that runs the rule: XValidation of FormValidationElement[.Sub] is run by
        // Kingdee.BOS.App.Core.Validation[.Sub].XValidator (a rule named XValidator by the validator of that name).
        public virtual AbstractValidator CreateValidator()
        {
            Type type = this.GetType();
            const string prefix = "Kingdee.BOS.Core.Metadata.FormValidationElement";
            string ns = "Kingdee.BOS.App.Core.Validation" + (type.Namespace.StartsWith(prefix) ? type.Namespace.Substring(prefix.Length) : string.Empty);
            string name = type.Name.EndsWith("Validator") ? type.Name : (type.Name.EndsWith("Validation") ? type.Name.Substring(0, type.Name.Length - "Validation".Length) : type.Name) + "Validator";
            string className = ns + "." + name + ", Kingdee.BOS.App.Core";
            Type validatorType = TypesContainer.GetOrRegister(className);
            if (validatorType == null)
            {
                throw new KDException("BOS", string.Format("Cannot load the validator class {0}.", className));
            }
            AbstractValidator validator = (AbstractValidator)Activator.CreateInstance(validatorType);
            validator.Validation = this;
            if (!string.IsNullOrEmpty(this.EntityKey))
            {
                validator.EntityKey = this.EntityKey;
            }
            return validator;
        }
    }
}
