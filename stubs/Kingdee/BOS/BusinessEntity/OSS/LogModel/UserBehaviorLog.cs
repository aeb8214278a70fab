// Stand-in for the platform's Kingdee.BOS.BusinessEntity.OSS.LogModel.UserBehaviorLog: one usage event for the operation statistics service.
namespace Kingdee.BOS.BusinessEntity.OSS.LogModel
{
    public class UserBehaviorLog
    {
        public UserBehaviorLog(int behaviorId, string passportId)
        {
            this.BehaviorId = behaviorId;
            this.PassportId = passportId;
        }

        public int BehaviorId { get; private set; }

        public string PassportId { get; private set; }

        public string ErpUserName { get; set; }

        public string GSessionId { get; set; }

        public string GDCID { get; set; }

        public string DBID { get; set; }

        public string DBName { get; set; }

        public string TimeZone { get; set; }

        public string ProductVersion { get; set; }

        public string OperateType { get; set; }

        public string PrePageId { get; set; }
    }
}
