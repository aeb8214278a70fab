// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.CharacterType: the kinds of characters a password policy asks for.
namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public enum CharacterType
    {
        Numbers = 1,
        Chars = 2,
        Specials = 3
    }
}
