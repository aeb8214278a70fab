// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.PermissionItem: a permission item of a permission object, by its id.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class PermissionItem : AbstractPreInsertData
    {
        // An item is written only when it names its id.
        public bool IsCompletedData()
        {
            return !string.IsNullOrWhiteSpace(this.Id);
        }
    }
}
