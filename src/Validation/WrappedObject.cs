/*
 * Holds a regular expression pattern together with an expression string.
 */
namespace Kingdee.BOS.App.Core.Validation
{
    internal class WrappedObject
    {
        public string RegexPattern { get; set; }

        public string Expression { get; set; }
    }
}
