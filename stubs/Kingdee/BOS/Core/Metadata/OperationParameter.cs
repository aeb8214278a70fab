// Stand-in for the platform's Kingdee.BOS.Core.Metadata.OperationParameter: the plain parameter of an operation that needs no settings of its own.
namespace Kingdee.BOS.Core.Metadata
{
    public class OperationParameter
    {
    }
}
