// Stand-in for the platform's Kingdee.BOS.Core.Msg.BPInterfaceType: which message centre interface a basic platform message goes through.
namespace Kingdee.BOS.Core.Msg
{
    public enum BPInterfaceType
    {
        SimpleMessage = 0,
        ObjectMessage = 1
    }
}
