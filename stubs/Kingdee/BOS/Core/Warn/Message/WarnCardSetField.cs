// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardSetField: a field an alert card shows.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardSetField
    {
        public long Id { get; set; }

        public long EntryId { get; set; }

        public int Seq { get; set; }

        public string Key { get; set; }

        public string FullKey { get; set; }

        public string FieldName { get; set; }

        public string TotalSet { get; set; }

        public bool IsHighLightField { get; set; }
    }
}
