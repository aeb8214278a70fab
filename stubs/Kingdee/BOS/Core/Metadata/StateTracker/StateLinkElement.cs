// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.StateLinkElement: a move allowed from one state to another, in a link group.
namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class StateLinkElement : Element
    {
        public BusinessStateElement SourceState { get; set; }

        public BusinessStateElement TargetState { get; set; }

        public string LinkGroup { get; set; }

        public bool IsReverse { get; set; }

        // The formula that groups the source rows of the link.
        public LinkFormula GroupFormula { get; set; }

        public class LinkFormula
        {
            public string Formula { get; set; }
        }
    }
}
