// Stand-in for the platform's Kingdee.BOS.Core.Permission.DataRule: a stored data rule (filter condition) of a form.
namespace Kingdee.BOS.Core.Permission
{
    public class DataRule
    {
        public string Id { get; set; }

        public string DataRuleFormId { get; set; }

        public string DataRuleTable { get; set; }

        public string PrimaryKey { get; set; }

        public string FilterString { get; set; }

        public string FilterSetting { get; set; }
    }
}
