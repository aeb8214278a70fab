// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.PreInsertDataConst: the markers of the pre-insert part of a metadata script.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public static class PreInsertDataConst
    {
        public const string XMLHead_UTF8 = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

        public const string PreInsertData_B = "<PreInsertData>";

        public const string PreInsertData_E = "</PreInsertData>";
    }
}
