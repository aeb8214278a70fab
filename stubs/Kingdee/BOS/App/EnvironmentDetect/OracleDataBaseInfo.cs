// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.OracleDataBaseInfo: an Oracle database as the environment checks see it.
namespace Kingdee.BOS.App.EnvironmentDetect
{
    public class OracleDataBaseInfo : DataBaseInfo
    {
    }
}
