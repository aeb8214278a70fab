// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.NeedTypeBill: a form that has bill types (META_NeedTypeBill).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class NeedTypeBill : AbstractPreInsertData
    {
        // The id the form had before, when it was renamed.
        public string FormOldId { get; set; }

        public string Number { get; set; }

        public string SubSystemId { get; set; }

        public string DocumentStatus { get; set; }

        public string ForbidStatus { get; set; }
    }
}
