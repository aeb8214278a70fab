// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.DataRuleFilterVersion: the form a data-rule filter is given in (SqlRule: SQL with separate parameters).
namespace Kingdee.BOS.Core.Permission.Objects
{
    public enum DataRuleFilterVersion
    {
        DEFAULT,
        V1,
        NewVersion,
        SqlRule
    }
}
