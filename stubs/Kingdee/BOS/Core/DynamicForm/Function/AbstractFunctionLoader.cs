// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Function.AbstractFunctionLoader: a function loader over a table of function names (any case) and classes.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DynamicForm.Function
{
    public abstract class AbstractFunctionLoader : IFunctionLoader
    {
        protected Dictionary<string, Type> _functionType = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public virtual AbstractFunction CreateFunction(string name)
        {
            Type type;
            if (name == null || !_functionType.TryGetValue(name.Trim(), out type))
            {
                return null;
            }
            return (AbstractFunction)Activator.CreateInstance(type);
        }
    }
}
