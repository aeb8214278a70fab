// Stand-in for the platform's Kingdee.BOS.Scripting.ConstExpression: an expression that is a constant value.
using System;

namespace Kingdee.BOS.Scripting
{
    public class ConstExpression : Expression
    {
        public ConstExpression(object value)
        {
            this.ConstStorage = new Storage(value);
        }

        public Storage ConstStorage { get; private set; }

        internal override string Text
        {
            get { return Convert.ToString(this.ConstStorage.GetValue()); }
        }

        internal override bool IsStatement
        {
            get { return false; }
        }

        public class Storage
        {
            private readonly object _value;

            public Storage(object value)
            {
                _value = value;
            }

            public object GetValue()
            {
                return _value;
            }
        }
    }
}
