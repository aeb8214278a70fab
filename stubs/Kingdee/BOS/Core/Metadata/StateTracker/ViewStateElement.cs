// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.ViewStateElement: a state a bill shows, with the fields it writes back and checks.
namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public class ViewStateElement : Element
    {
        public string StateKey { get; set; }

        public ViewStateType ViewStateType { get; set; }

        public string ViewFieldKey { get; set; }

        public string WriteBackFieldKey { get; set; }

        public string PushHighLimitFieldKeyOrConst { get; set; }

        public string CloseFieldKey { get; set; }

        public string EntryCloseFieldKey { get; set; }

        public string CloseLowerLimitFieldKeyOrConst { get; set; }
    }
}
