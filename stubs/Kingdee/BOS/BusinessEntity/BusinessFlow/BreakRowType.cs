// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BreakRowType: how the links to break are named: by target row, or by source and target rows.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public enum BreakRowType
    {
        ByTId = 0,
        BySIdTId = 1
    }
}
