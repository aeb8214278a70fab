// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.DataRuleFilterObject: the data-rule filter a user gets on a form.
namespace Kingdee.BOS.Core.Permission.Objects
{
    public class DataRuleFilterObject
    {
        public string FilterString { get; set; }

        // The rule applies to entry rows of a list, not to whole bills only.
        public bool IsEnabledDetialDRForList { get; set; }

        // The rule on base data the form refers to.
        public BaseDataRuleFilterObject BaseDataRuleFilterObject { get; set; }

        // The part of the rule written as a dynamic expression, joined into the caller's filter.
        public string DynamicFilterExpression { get; set; }

        // The values of the parameters FilterString names (with the SqlRule version).
        public System.Collections.Generic.List<SqlParam> SQLFilterParams { get; set; } = new System.Collections.Generic.List<SqlParam>();
    }
}
