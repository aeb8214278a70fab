// Stand-in for the platform's Kingdee.BOS.Enums.DevType: how a metadata node was developed (2, an extension, as Core.Metadata.Enu_DevType; Entend is the callers' other spelling of it).
namespace Kingdee.BOS.Enums
{
    public enum DevType
    {
        Base = 0,
        Extend = 2,
        Entend = Extend
    }
}
