// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.Enu_SelectFieldVisble: more bits of a query column's Visible (VisibleFlag).
namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public static class Enu_SelectFieldVisble
    {
        public const int Hide = 0;

        // The column may be filtered on.
        public const int FilterVisible = 2;
    }
}
