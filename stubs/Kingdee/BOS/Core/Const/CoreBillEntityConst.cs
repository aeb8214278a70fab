// Stand-in for the platform's Kingdee.BOS.Core.Const.CoreBillEntityConst: the ids of the platform's own forms.
namespace Kingdee.BOS.Core.Const
{
    public static class CoreBillEntityConst
    {
        // The form of the object types (T_META_OBJECTTYPE).
        public const string BOS_ObjectType = "BOS_ObjectType";
    }
}
