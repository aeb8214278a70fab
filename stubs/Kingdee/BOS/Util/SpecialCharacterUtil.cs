// Stand-in for the platform's Kingdee.BOS.Util.SpecialCharacterUtil: escapes the LIKE wildcards a typed keyword holds, so they match themselves.
namespace Kingdee.BOS.Util
{
    public static class SpecialCharacterUtil
    {
        public const char EscapeChar = '\\';

        // Escapes '\', '_' and '[' of the keyword; true when it held any.
        public static bool Escape(Context ctx, ref string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                return false;
            }
            string escaped = keyword.Replace("\\", "\\\\").Replace("_", "\\_").Replace("[", "\\[");
            bool changed = escaped != keyword;
            keyword = escaped;
            return changed;
        }

        // Names the escape character for the LIKE the filter ends with.
        public static string DefineEscapeChar(Context ctx, string filter)
        {
            return filter + " ESCAPE '" + EscapeChar + "'";
        }
    }
}
