// Stand-in for the platform's Kingdee.BOS.SchemaType: the values of an entity's SchemaType (where its rows are kept); 0 is a physical table of its own.
namespace Kingdee.BOS
{
    public static class SchemaType
    {
        public const int Real = 0;

        // A table (or view) of the database, as Real.
        public const int SqlServer = Real;

        // The entity's own table (the form's master data), as Real.
        public const int MASTER = Real;

        public const int Default = Real;

        // An entity keeping earlier versions of the form's rows.
        public const int HistoryEntity = 2;
    }
}
