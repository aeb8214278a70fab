// Stand-in for the platform's Kingdee.BOS.Util.StartAppParameterUtils: the text encoding of start-up arguments.
using System.Text;

namespace Kingdee.BOS.Util
{
    public static class StartAppParameterUtils
    {
        public static Encoding GetUDArgsEncode()
        {
            return Encoding.UTF8;
        }
    }
}
