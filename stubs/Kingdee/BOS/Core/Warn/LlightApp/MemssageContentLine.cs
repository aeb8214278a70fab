// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MemssageContentLine: one line of a light-app alert summary.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MemssageContentLine
    {
        public string Text { get; set; }
    }
}
