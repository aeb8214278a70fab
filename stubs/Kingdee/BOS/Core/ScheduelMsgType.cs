// Stand-in for the platform's Kingdee.BOS.Core.ScheduelMsgType: the kind of a job message; configs list the numbers they want.
namespace Kingdee.BOS.Core
{
    public enum ScheduelMsgType
    {
        Info = 1,
        Error = 2,
        IgnorException = 3
    }
}
