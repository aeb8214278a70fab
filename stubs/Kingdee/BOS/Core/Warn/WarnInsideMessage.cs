// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnInsideMessage: a saved alert message as its processing sees it.
namespace Kingdee.BOS.Core.Warn
{
    public class WarnInsideMessage
    {
        public string Id { get; set; }

        public string KeyValue { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public bool IsProcess { get; set; }
    }
}
