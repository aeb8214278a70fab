// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendLightAppMessage: the light-app summary sent to one user.
using System.Data;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendLightAppMessage
    {
        public string Id { get; set; }

        public long UserId { get; set; }

        public string UserSummaryId { get; set; }

        public DataRow SummaryMessage { get; set; }
    }
}
