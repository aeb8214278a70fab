// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo: the settings of the link to the mobile chat platform (BOS_XunTongConfig).
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YunZhiJiaInfo
    {
        public string EID { get; set; }

        public bool IsConfig
        {
            get { return !string.IsNullOrEmpty(this.EID); }
        }

        public string Name { get; set; }

        public string KeyFilePath { get; set; }

        public bool IsPrivate { get; set; }

        public YZJKeyInfo KeyInfo { get; set; }

        public string CloudServiceHost { get; set; }

        public string Contact { get; set; }

        public bool IsDefalutTeam { get; set; }

        public string DBID { get; set; }

        public bool IsSendMsg { get; set; }

        public string Mail { get; set; }

        public string Phone { get; set; }

        public string MsgStatusServerUrl { get; set; }

        public string ConnectServerURL { get; set; }

        public bool ScopeConflictIntersect { get; set; }

        public bool PushAllUser { get; set; }

        public bool PushNotification { get; set; }

        public string PushUrl { get; set; }

        public string ConnectContentType { get; set; }

        public YunZhiJiaTeamInfo teamInfo { get; set; }

        public Kingdee.BOS.Core.YunZhiJia.YZJVersion YZJVersion { get; set; }

        public bool StartUnifiedProcessFlg { get; set; }

        public bool AgreetUnifiedProcessFlg { get; set; }

        public bool SendMsgToNotifyCenter { get; set; }
    }
}
