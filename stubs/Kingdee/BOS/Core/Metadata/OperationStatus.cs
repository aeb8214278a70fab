// Stand-in for the platform's Kingdee.BOS.Core.Metadata.OperationStatus: the state a bill is opened in.
namespace Kingdee.BOS.Core.Metadata
{
    public enum OperationStatus
    {
        ADDNEW,
        EDIT,
        VIEW
    }
}
