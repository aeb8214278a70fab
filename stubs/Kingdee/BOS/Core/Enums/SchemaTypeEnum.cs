// Stand-in for the platform's Kingdee.BOS.Core.Enums.SchemaTypeEnum: named values of an entity's SchemaType (the values of Kingdee.BOS.SchemaType).
namespace Kingdee.BOS.Core.Enums
{
    public static class SchemaTypeEnum
    {
        // The entity keeps its rows in a table of its own.
        public const int EntryTable = SchemaType.Real;
    }
}
