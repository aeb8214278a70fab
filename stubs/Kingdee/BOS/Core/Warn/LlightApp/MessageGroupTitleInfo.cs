// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageGroupTitleInfo: the column captions of a light-app group title.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageGroupTitleInfo
    {
        public string FisrtColCaptiaon { get; set; }

        public string SecondColCaptiaon { get; set; }
    }
}
