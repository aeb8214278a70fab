// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StatusElement.StatusConvertItem: an operation's parameter telling which status field it sets to which value.
namespace Kingdee.BOS.Core.Metadata.StatusElement
{
    public class StatusConvertItem
    {
        public string ConvertStatusKey { get; set; }

        public string ConvertStatusValue { get; set; }

        public string HeadStatusKey { get; set; }

        public string HeadStatusValue { get; set; }

        public string PassStatusValue { get; set; }

        public string RejectStatusValue { get; set; }

        // The field holding the approval comment.
        public string IdeaKey { get; set; }

        // Whether the status is the bill head's, rather than each entry row's.
        public bool IsHeadOperation { get; set; }

        // Whether the head status changes only when every row has reached the status.
        public bool IsAllCompass { get; set; }

        public bool IsCheckWorflow { get; set; }
    }
}
