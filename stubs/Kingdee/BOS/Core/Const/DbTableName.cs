// Stand-in for the platform's Kingdee.BOS.Core.Const.DbTableName: names of the platform's tables.
namespace Kingdee.BOS.Core.Const
{
    public static class DbTableName
    {
        public const string T_META_OBJECTTYPE = "T_META_OBJECTTYPE";

        public const string T_META_FIELDFUNCTIONCONTROL = "T_META_FIELDFUNCTIONCONTROL";
    }
}
