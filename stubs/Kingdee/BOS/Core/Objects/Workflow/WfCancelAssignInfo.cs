// Stand-in for the platform's Kingdee.BOS.Core.Objects.Workflow.WfCancelAssignInfo: one bill whose approval assignment is to be cancelled.
namespace Kingdee.BOS.Core.Objects.Workflow
{
    public class WfCancelAssignInfo
    {
        public string KeyValue { get; set; }

        public string AssignId { get; set; }

        public string DocumentStatusFieldKey { get; set; }

        public string SubmitStatusFieldKey { get; set; }
    }
}
