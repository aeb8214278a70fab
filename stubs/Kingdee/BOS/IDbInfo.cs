// Stand-in for the platform's Kingdee.BOS.IDbInfo: the database client of a context, as the monitoring dispatcher takes it.
namespace Kingdee.BOS
{
    public interface IDbInfo
    {
    }
}
