// Stand-in for the platform's Kingdee.BOS.Core.Objects.Export.ExportRecordParameter: an export job's record (form, counts, message).
namespace Kingdee.BOS.Core.Objects.Export
{
    public class ExportRecordParameter
    {
        public long RecordId { get; set; }

        public string FormId { get; set; }

        public int TotalRows { get; set; }

        public int TotalBills { get; set; }

        public string MessageData { get; set; }
    }
}
