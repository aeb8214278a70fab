// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.ValidationResult: the outcome of checking a bill's print settings.
namespace Kingdee.BOS.Core.NotePrint
{
    public class ValidationResult
    {
        public string Message { get; set; }
    }
}
