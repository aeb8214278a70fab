// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.ObjectTypeRefDetail: a form referred to, by a column of a table.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class ObjectTypeRefDetail
    {
        public string RefObjectTypeId { get; set; }

        public string TableName { get; set; }

        public string FieldName { get; set; }
    }
}
