// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.VisibleFlag: the bits of a query column's Visible.
namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public static class VisibleFlag
    {
        public const int Show = 1;
    }
}
