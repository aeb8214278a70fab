// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BulkInsertType: the values of a form's IsBulkInsert setting.
namespace Kingdee.BOS.Core.Metadata
{
    public static class BulkInsertType
    {
        public const int No = 0;

        public const int Yes = 1;
    }
}
