// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.GroupByMode: how source rows are merged into target bills.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum GroupByMode
    {
        AlwaysMerge = 0,
        OneToOne = 1,
        SpecificFieldsRepeat = 2,
        ByFormula = 3
    }
}
