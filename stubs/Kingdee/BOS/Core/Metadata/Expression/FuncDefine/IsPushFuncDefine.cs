// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Expression.FuncDefine.IsPushFuncDefine: the expression function telling whether a row was pushed down.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Metadata.Expression.FuncDefine
{
    public class IsPushFuncDefine
    {
        // The parameters name ActiveInfo (the BusinessInfo) and ActiveObject (the row).
        public IsPushFuncDefine(object parameter)
        {
            this.Parameter = parameter;
        }

        public object Parameter { get; private set; }

        // The function asks the expression service that the row's form model holds (the server registers IExprFuncService there) about the row.
        public object GetFuncDefine()
        {
            IDictionary<string, object> values = (IDictionary<string, object>)this.Parameter;
            BOSDynamicRow row = (BOSDynamicRow)values["ActiveObject"];
            return new Func<bool>(() => ((AbstractDynamicFormModel)row.Model).GetService<IExprFuncService>().IsPush(row.Model, (BusinessInfo)values["ActiveInfo"], row));
        }
    }
}
