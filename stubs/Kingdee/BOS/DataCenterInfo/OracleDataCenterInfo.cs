// Stand-in for the platform's Kingdee.BOS.DataCenterInfo.OracleDataCenterInfo: a data centre on Oracle (or a database reached the same way).
namespace Kingdee.BOS.DataCenterInfo
{
    public class OracleDataCenterInfo : AbstarctDataCenterInfo
    {
    }
}
