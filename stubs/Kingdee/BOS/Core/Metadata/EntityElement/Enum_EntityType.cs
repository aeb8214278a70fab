// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.Enum_EntityType: named values of Entity.EntityType (the stand-in's numbering, beside EntityType's).
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public static class Enum_EntityType
    {
        // An entity a metadata marks as a sub-entity of another.
        public const int SubEntity = 4;
    }
}
