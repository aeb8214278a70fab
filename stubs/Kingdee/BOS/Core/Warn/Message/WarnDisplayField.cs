// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDisplayField: a column an alert plan shows in its message list.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDisplayField
    {
        public long Id { get; set; }

        public long EntryId { get; set; }

        public int Seq { get; set; }

        public string Key { get; set; }

        public string FullKey { get; set; }

        public string FieldWidth { get; set; }

        public string TotalSet { get; set; }

        public bool isLink { get; set; }
    }
}
