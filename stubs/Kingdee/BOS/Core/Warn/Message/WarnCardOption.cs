// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardOption: a user's alert card and whether it shows.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardOption
    {
        public long UserId { get; set; }

        public string WarnId { get; set; }

        public bool IsSelected { get; set; }

        public string Status { get; set; }
    }
}
