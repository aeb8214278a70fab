// Stand-in for the platform's Kingdee.BOS.Scripting.ExpressionContext: where the evaluator reads the values of a formula's names and writes the values it assigns.
namespace Kingdee.BOS.Scripting
{
    public delegate bool TryGetValueHandler(string name, out object value);

    public delegate bool TrySetValueHandler(string name, object value);

    public class ExpressionContext
    {
        private TryGetValueHandler _getField;

        private TrySetValueHandler _setField;

        public ExpressionContext BindGetField(TryGetValueHandler handler)
        {
            this._getField = handler;
            return this;
        }

        public ExpressionContext BindSetField(TrySetValueHandler handler)
        {
            this._setField = handler;
            return this;
        }

        public virtual bool TryGetValue(string name, out object value)
        {
            value = null;
            return this._getField != null && this._getField(name, out value);
        }

        public virtual bool TrySetValue(string name, object value)
        {
            return this._setField != null && this._setField(name, value);
        }
    }
}
