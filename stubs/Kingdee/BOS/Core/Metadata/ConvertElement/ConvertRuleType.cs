// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertRuleType: how a rule links target to source.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum ConvertRuleType
    {
        Normal = 0,
        OrderPush = 1
    }
}
