// Stand-in for the platform's Kingdee.BOS.Business.DynamicForm.DefaultValue.DefaultValueCalculator, which the code loads by name from the
// assembly Kingdee.BOS.Business.DynamicForm: hands its work to the default-value calculator of this library.
using System;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Business.DynamicForm.DefaultValue
{
    public class DefaultValueCalculator : IDefaultValueCalculator
    {
        private readonly IDefaultValueCalculator calculator = (IDefaultValueCalculator)Activator.CreateInstance(
            Type.GetType("Kingdee.BOS.App.Core.DefaultValueService.DefaultValueCalculator,Kingdee.BOS.App.Core", true));

        public void Initialize(IDynamicFormModel model)
        {
            calculator.Initialize(model);
        }

        public Kingdee.BOS.Core.Metadata.DefaultValue GetDefaltValue(Field field)
        {
            return calculator.GetDefaltValue(field);
        }
    }
}
