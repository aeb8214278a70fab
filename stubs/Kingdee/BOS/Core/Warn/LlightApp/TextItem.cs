// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.TextItem: a text and value pair shown in a light-app group header.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class TextItem
    {
        public string Text { get; set; }

        public string Value { get; set; }
    }
}
