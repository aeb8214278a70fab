// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.RuleExecuteStatus: the outcome of one real-time alert rule.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public enum RuleExecuteStatus
    {
        Success = 0,
        Fail = 1,
        NOSignRule = 2,
        NotCondition = 3,
        NotEventRule = 4,
        NotSatisfyRule = 5,
        SendMessage = 6,
        SendMessageError = 7
    }
}
