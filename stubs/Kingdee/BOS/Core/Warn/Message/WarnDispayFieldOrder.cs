// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDispayFieldOrder: a sort key of an alert plan's message list.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDispayFieldOrder
    {
        public long Id { get; set; }

        public int Seq { get; set; }

        public string Key { get; set; }

        public string DisplayOrder { get; set; }
    }
}
