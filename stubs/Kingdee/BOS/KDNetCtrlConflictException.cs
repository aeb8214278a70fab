// Stand-in for the platform's Kingdee.BOS.KDNetCtrlConflictException: a network-control lock is held by another task.
namespace Kingdee.BOS
{
    public class KDNetCtrlConflictException : KDException
    {
        public KDNetCtrlConflictException(string message)
            : base(string.Empty, message)
        {
        }
    }
}
