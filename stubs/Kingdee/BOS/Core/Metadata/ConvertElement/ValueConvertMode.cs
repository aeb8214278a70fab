// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ValueConvertMode: how a mapped value is taken or combined from source rows.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum ValueConvertMode
    {
        Default = 0,
        None,
        Formula,
        Custom,
        Customize,
        IndueFormula,
        LinkAndFormula,
        AutoCalculate,
        Sum,
        SumWithNoDuplicate,
        Max,
        Min,
        Average,
        Count,
        DistinctCount,
        Concat,
        ToBaseDataText
    }
}
