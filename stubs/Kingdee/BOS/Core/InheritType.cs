// Stand-in for the platform's Kingdee.BOS.Core.InheritType: the base data model a form inherits, by which its allocation constraints are found (the name is the constraint's FBASEDATATYPEID).
namespace Kingdee.BOS.Core
{
    public enum InheritType
    {
        None,
        NoneType,
        OrgType,
        HRType
    }
}
