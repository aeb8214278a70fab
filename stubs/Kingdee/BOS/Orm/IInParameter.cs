// Stand-in for the platform's Kingdee.BOS.Orm.IInParameter: the input a caller (such as the workflow) hands to an operation's callback.
namespace Kingdee.BOS.Orm
{
    public interface IInParameter
    {
    }
}
