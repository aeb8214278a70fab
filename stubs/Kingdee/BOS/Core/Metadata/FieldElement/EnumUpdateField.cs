// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.EnumUpdateField: which full-path column of a group table an update rewrites.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public enum EnumUpdateField
    {
        FULLPATHNAME = 0,
        FULLPATHNUMBER = 1
    }
}
