// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.BaseDataRuleFilterObject: the data rule on the base data a form refers to.
namespace Kingdee.BOS.Core.Permission.Objects
{
    public class BaseDataRuleFilterObject
    {
        public string Filter { get; set; }
    }
}
