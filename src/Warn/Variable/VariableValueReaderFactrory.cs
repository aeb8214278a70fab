namespace Kingdee.BOS.App.Core.Warn.Variable
{
    /// <summary>
    /// VariableReaderFactrory
    /// </summary>
    public class VariableValueReaderFactrory
    {
        /// <summary>
        /// Create
        /// </summary>
        /// <returns></returns>
        public static IVariableValueReader Create() {
            // Each call returns a new head with its own LCID and level, so settings made for a
            // nested read do not leak into other readers.
            return new VariableValueReader();
        }
    }
}
