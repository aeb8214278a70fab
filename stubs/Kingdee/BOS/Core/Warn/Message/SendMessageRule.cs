// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendMessageRule: limits and merged title of an alert's messages.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendMessageRule
    {
        public string MergeTitleSetting { get; set; }

        public LocaleValue MergeTitleSetting_L { get; set; }

        public int ResultMaxNum { get; set; }

        public int TotalResultMaxNum { get; set; }

        public string OutOffTitleSetting { get; set; }
    }
}
