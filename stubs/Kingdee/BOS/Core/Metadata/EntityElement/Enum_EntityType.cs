// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.Enum_EntityType: named values of Entity.EntityType (the stand-in's numbering, as EntityType).
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public static class Enum_EntityType
    {
        public const int SubEntity = EntityType.EntityTypeExtra;
    }
}
