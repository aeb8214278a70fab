// Stand-in for the platform's Kingdee.BOS.Workflow.Contracts.ProcInstOperationType: what a call to the workflow engine does to a process instance.
namespace Kingdee.BOS.Workflow.Contracts
{
    public enum ProcInstOperationType
    {
        AbortProcInst,
        CancelAssign
    }
}
