// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme.FilterSchemePreData: a default filter scheme of a form (BOS_FilterScheme), as read.
namespace Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme
{
    public class FilterSchemePreData : AbstractPreInsertData
    {
    }
}
