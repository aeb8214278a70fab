// Stand-in for the platform's Kingdee.BOS.Core.Metadata.MetaDataType: the type numbers of metadata elements (an element's ElementType) and of stored models (a metadata's ModelTypeId);
// the head, entry and sub-entry entities and the split-quantity field as the code's own constants and the domain model's element types number them (34, 35, 60502, 41), the rest the stand-in's own numbering.
namespace Kingdee.BOS.Core.Metadata
{
    public static class MetaDataType
    {
        public const int Head = 34;

        public const int EntryEntity = 35;

        public const int SubEntryEntity = 60502;

        public const int TreeEntryEntity = 4;

        public const int HistoryEntity = 5;

        public const int LeaveWordEntity = 6;

        public const int OptionEntryEntity = 7;

        public const int SubReportEntity = 8;

        public const int DisassemblyQtyField = 41;

        public const int BusinessFlow = 770;

        public const int BusinessFlowVersion = 760;
    }
}
