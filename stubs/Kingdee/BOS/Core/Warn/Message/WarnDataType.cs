// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDataType: where an alert row comes from.
namespace Kingdee.BOS.Core.Warn.Message
{
    public enum WarnDataType
    {
        Dynamic = 0,
        DataTable = 1,
        PublicData = 2
    }
}
