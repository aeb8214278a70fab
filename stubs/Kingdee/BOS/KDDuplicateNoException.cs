// Stand-in for the platform's Kingdee.BOS.KDDuplicateNoException: a bill number is already taken.
namespace Kingdee.BOS
{
    public class KDDuplicateNoException : KDException
    {
        public KDDuplicateNoException(string code, string message)
            : base(code, message)
        {
        }
    }
}
