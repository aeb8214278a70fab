// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IDefaultValueCalculator: works out the default values of a form model's fields.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDefaultValueCalculator
    {
        void Initialize(IDynamicFormModel model);

        // Null when the field has no default value.
        DefaultValue GetDefaltValue(Field field);
    }
}
