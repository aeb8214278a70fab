// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.EnumDisplayNameSpecies: the ways a flex value's display name is made (passed as a number).
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public enum EnumDisplayNameSpecies
    {
        Default = 0
    }
}
