// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.DisplayAppMessageSetting: whether a user shows one light-app alert setting.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class DisplayAppMessageSetting
    {
        public int AppSettingId { get; set; }

        public string Title { get; set; }

        public bool IsEnable { get; set; }
    }
}
