// Stand-in for the platform's Kingdee.BOS.KDUserFriendlyException: an error whose text is shown to the user as is.
namespace Kingdee.BOS
{
    public class KDUserFriendlyException : KDException
    {
        public KDUserFriendlyException(string message)
            : base(string.Empty, message)
        {
        }
    }
}
