// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.IPreInsertData: a record a form's metadata needs in the platform's tables.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public interface IPreInsertData
    {
        string Id { get; set; }
    }
}
