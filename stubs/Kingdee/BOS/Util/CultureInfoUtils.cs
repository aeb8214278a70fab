// Stand-in for the platform's Kingdee.BOS.Util.CultureInfoUtils: cultures by locale id.
using System.Globalization;
using System.Threading;

namespace Kingdee.BOS.Util
{
    public static class CultureInfoUtils
    {
        public static CultureInfo GetCulture(int lcid)
        {
            try
            {
                return CultureInfo.GetCultureInfo(lcid);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        public static void SetCurrentLanguage(Context ctx)
        {
            if (ctx != null && ctx.UserLocale != null)
            {
                CultureInfo culture = GetCulture(ctx.UserLocale.LCID);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
