// Stand-in for the platform's Kingdee.BOS.RuntimeConst: run-time constants (the locale ids the platform falls back to).
namespace Kingdee.BOS
{
    public static class RuntimeConst
    {
        // Simplified Chinese.
        public const int LCID_CHS = 2052;
    }
}
