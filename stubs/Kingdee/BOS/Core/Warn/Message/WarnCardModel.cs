// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardModel: a user's alert card with its title and level.
namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardModel
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public string WarnId { get; set; }

        public bool IsShow { get; set; }

        public string Status { get; set; }

        public string CardTitle { get; set; }

        public string WarnName { get; set; }

        public int Level { get; set; }
    }
}
