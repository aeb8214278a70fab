// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.IGroupExtendTitleBuilder: builds the extra header of a light-app message group.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public interface IGroupExtendTitleBuilder
    {
        MessageGroupExtendInfo GetExtendInfo(Context ctx, object groupValue, object[] args);
    }
}
