// Stand-in for the platform's Kingdee.BOS.Core.Base.Object.ObjectTypeRef: a reference of one form to a base data form, which a reference check may leave out.
namespace Kingdee.BOS.Core.Base.Object
{
    public class ObjectTypeRef
    {
        public string ObjectTypeId { get; set; }

        public string RefObjectTypeId { get; set; }

        public string TableName { get; set; }

        public string FieldName { get; set; }
    }
}
