// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.SaveUserOption: whom a saved print page setting is for.
namespace Kingdee.BOS.Core.NotePrint
{
    public enum SaveUserOption
    {
        CurUser = 0,
        UserList = 1,
        AllUser = 2
    }
}
