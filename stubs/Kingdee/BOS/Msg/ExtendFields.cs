// Stand-in for the platform's Kingdee.BOS.Msg.ExtendFields: extra fields sent as they are with a message to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class ExtendFields
    {
    }
}
