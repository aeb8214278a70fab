// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserDefaultPic: which default picture users get; stored by name.
namespace Kingdee.BOS.BusinessEntity
{
    public enum UserDefaultPic
    {
        Without
    }
}
