// Stand-in for the platform's Kingdee.BOS.Core.Permission.FieldInv: which field permission is asked (the default: seeing the field).
namespace Kingdee.BOS.Core.Permission
{
    public enum FieldInv
    {
        View = 0
    }
}
