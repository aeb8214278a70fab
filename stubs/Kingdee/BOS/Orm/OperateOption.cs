// Stand-in for the platform's Kingdee.BOS.Orm.OperateOption: the options of an operation, a bag of named variables.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Orm
{
    [Serializable]
    public class OperateOption
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        // The workflow's callback, run when the operation has succeeded; not a variable, so copies leave it out.
        [NonSerialized]
        private Func<IInParameter, IOutParameter> _wfCallBackFunc;

        public Func<IInParameter, IOutParameter> WfCallBackFunc
        {
            get { return _wfCallBackFunc; }
            set { _wfCallBackFunc = value; }
        }

        public static OperateOption Create()
        {
            return new OperateOption();
        }

        public void SetVariableValue(string name, object value)
        {
            _variables[name] = value;
        }

        public bool ContainsVariable(string name)
        {
            return _variables.ContainsKey(name);
        }

        public bool RemoveVariable(string name)
        {
            return _variables.Remove(name);
        }

        // An unset variable reads as the type's default.
        public T GetVariableValue<T>(string name)
        {
            return GetVariableValue<T>(name, default(T));
        }

        public T GetVariableValue<T>(string name, T defaultValue)
        {
            T value;
            return TryGetVariableValue<T>(name, out value) ? value : defaultValue;
        }

        public bool TryGetVariableValue<T>(string name, out T value)
        {
            object stored;
            value = default(T);
            if (name == null || !_variables.TryGetValue(name, out stored))
            {
                return false;
            }
            if (stored == null)
            {
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            }
            if (stored is T)
            {
                value = (T)stored;
                return true;
            }
            if (stored is IConvertible && typeof(IConvertible).IsAssignableFrom(Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)))
            {
                value = (T)Convert.ChangeType(stored, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                return true;
            }
            return false;
        }

        public IDictionary<string, object> GetVariables()
        {
            return new Dictionary<string, object>(_variables, StringComparer.OrdinalIgnoreCase);
        }

        // A copy of these options, with the variables of the other options that these lack.
        public OperateOption Merge(OperateOption other)
        {
            OperateOption merged = Copy();
            if (other != null)
            {
                foreach (KeyValuePair<string, object> item in other._variables)
                {
                    if (!merged._variables.ContainsKey(item.Key))
                    {
                        merged._variables[item.Key] = item.Value;
                    }
                }
            }
            return merged;
        }

        public OperateOption Copy()
        {
            OperateOption copy = new OperateOption();
            foreach (KeyValuePair<string, object> item in _variables)
            {
                copy._variables[item.Key] = item.Value;
            }
            return copy;
        }
    }
}
