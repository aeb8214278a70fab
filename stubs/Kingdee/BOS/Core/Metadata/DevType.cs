// Stand-in for the platform's Kingdee.BOS.Core.Metadata.DevType: the development kind stored in FDEVTYPE (2, an extension, as Enu_DevType).
namespace Kingdee.BOS.Core.Metadata
{
    public enum DevType
    {
        DEVTYPE_EXTEND = 2
    }
}
