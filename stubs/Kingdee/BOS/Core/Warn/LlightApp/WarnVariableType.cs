// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnVariableType: where an alert variable comes from and how it shows.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public enum WarnVariableType
    {
        Database = 0,
        Formula = 1,
        BelongToWarnDataSource = 2,
        BelongToWarnSolutionEntities = 3,
        Warn = 4,
        WarnSolution = 5,
        JsonField = 6,
        WarnNameBaseDataName = 7,
        WarnNameBaseDataNumber = 8,
        DateTime = 9,
        LongDateTime = 10,
        Amount = 11,
        Count = 12,
        Float = 13
    }
}
