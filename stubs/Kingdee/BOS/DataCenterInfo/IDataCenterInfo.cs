// Stand-in for the platform's Kingdee.BOS.DataCenterInfo.IDataCenterInfo: the connection facts of a data centre.
namespace Kingdee.BOS.DataCenterInfo
{
    public interface IDataCenterInfo
    {
        DatabaseType DatabaseType { get; }
    }
}
