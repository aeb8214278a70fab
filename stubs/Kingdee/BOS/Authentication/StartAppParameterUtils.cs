// Stand-in for the platform's Kingdee.BOS.Authentication.StartAppParameterUtils: the text encoding of start-up arguments.
using System.Text;

namespace Kingdee.BOS.Authentication
{
    public static class StartAppParameterUtils
    {
        public static Encoding GetUDArgsEncode()
        {
            return Encoding.UTF8;
        }
    }
}
