// Stand-in for the platform's Kingdee.BOS.LocaleIds: the locale ids (LCID) the platform's texts come in.
namespace Kingdee.BOS
{
    public static class LocaleIds
    {
        // Simplified Chinese.
        public const int CHS = 2052;
    }
}
