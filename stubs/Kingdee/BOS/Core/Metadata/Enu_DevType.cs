// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Enu_DevType: how a metadata was developed (2, an extension of a base object, is the value the code's SQL names; the callers use several spellings, aliases of one value each).
namespace Kingdee.BOS.Core.Metadata
{
    public enum Enu_DevType
    {
        Base = 0,
        Custom = 1,
        Extend = 2,
        EXTEND = Extend,
        Design = 3,
        Dev = 4,
        DynCs = 5,
        Form = 6,
        Integrate = 7,
        Krdc = 8,
        SERVICE = 9,
        SYSTEM = 10,
        User = 11,
        VerticalizeISV = 12,
        DEVTYPE_TMPLAYOUTVIEW = 13
    }
}
