// Stand-in for the platform's Kingdee.BOS.App.Data.EncryptFieldInfo: names a column whose values the database keeps encrypted.
namespace Kingdee.BOS.App.Data
{
    public class EncryptFieldInfo
    {
        public EncryptFieldInfo(string fieldName)
        {
            this.FieldName = fieldName;
        }

        public string FieldName { get; set; }
    }
}
