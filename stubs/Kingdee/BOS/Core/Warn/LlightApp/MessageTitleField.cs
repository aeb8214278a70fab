// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageTitleField: a field shown in the title line of a light-app message group.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageTitleField
    {
        public string Name { get; set; }

        public string Filed { get; set; }
    }
}
