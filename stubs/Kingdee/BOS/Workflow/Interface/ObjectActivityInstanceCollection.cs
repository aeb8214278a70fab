// Stand-in for the platform's Kingdee.BOS.Workflow.Interface.ObjectActivityInstanceCollection: the workflow activity instances an operation
// runs under, handed in by the workflow engine (which no machine here runs).
namespace Kingdee.BOS.Workflow.Interface
{
    public class ObjectActivityInstanceCollection
    {
    }
}
