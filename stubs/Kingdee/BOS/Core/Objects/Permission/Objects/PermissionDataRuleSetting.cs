// Stand-in for the platform's Kingdee.BOS.Core.Objects.Permission.Objects.PermissionDataRuleSetting: which data rules the permission settings turn on.
namespace Kingdee.BOS.Core.Objects.Permission.Objects
{
    public class PermissionDataRuleSetting
    {
        // Data rules apply to the groups (categories) of base data.
        public bool DataBaseGroupDRIsEnabled { get; set; }
    }
}
