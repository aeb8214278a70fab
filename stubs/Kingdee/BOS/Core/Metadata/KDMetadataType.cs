// Stand-in for the platform's Kingdee.BOS.Core.Metadata.KDMetadataType: the kinds of metadata object (T_META_OBJECTTYPE.FDEVTYPE); 2 is an extension.
namespace Kingdee.BOS.Core.Metadata
{
    public enum KDMetadataType
    {
        Normal = 0,
        List = 1,
        Extension = 2
    }
}
