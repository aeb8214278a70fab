// Stand-in for the platform's Kingdee.BOS.Orm.IOutParameter: what an operation's callback hands back.
namespace Kingdee.BOS.Orm
{
    public interface IOutParameter
    {
    }
}
