// Stand-in for the platform's Kingdee.BOS.Orm.Drivers.IDbDriver: the database the data managers read and write, by its Context.
namespace Kingdee.BOS.Orm.Drivers
{
    public interface IDbDriver
    {
        Context Context { get; }
    }
}
