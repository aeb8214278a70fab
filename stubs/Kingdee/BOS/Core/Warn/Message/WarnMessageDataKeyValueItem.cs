// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMessageDataKeyValueItem: one key of the data row an alert message came from.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMessageDataKeyValueItem
    {
    }
}
