// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.INotDoPreInsertData: marks a pre-insert service that the metadata script export leaves out.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public interface INotDoPreInsertData
    {
    }
}
