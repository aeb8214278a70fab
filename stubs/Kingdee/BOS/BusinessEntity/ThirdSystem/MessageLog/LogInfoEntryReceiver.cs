// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog.LogInfoEntryReceiver: one receiver of a logged send.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog
{
    public class LogInfoEntryReceiver
    {
        public LogInfoEntryReceiver(long entryId, long detailId, long userId, string openId, bool isSuccess)
        {
            this.EntryId = entryId;
            this.DetailId = detailId;
            this.UserId = userId;
            this.OpenId = openId;
            this.IsSuccess = isSuccess;
        }

        public long EntryId { get; set; }

        public long DetailId { get; set; }

        public long UserId { get; set; }

        public string OpenId { get; set; }

        public bool IsSuccess { get; set; }
    }
}
