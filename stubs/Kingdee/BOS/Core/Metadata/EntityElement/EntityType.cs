// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntityType: the kinds of entity (values of Entity.EntityType).
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public static class EntityType
    {
        public const int Main = 0;

        public const int EntityType_Main = 0;

        public const int ENTITYTYPE_MAINENTITY = 0;

        public const int MasterType = 0;

        public const int EntityTypeExtra = 2;

        public const int LinkEntity = 3;

        // The link entity's type too: the draw reads the link rows (their RuleId) of the first entity of this type.
        public const int EntityType_Entry = LinkEntity;

        // An entity that is neither imported nor exported.
        public const int Special = 4;

        // A view of the master data that look-ups read; it holds no rows of its own.
        public const int Master_Lookup_View = 5;
    }
}
