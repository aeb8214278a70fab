// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserSearchInfo: a function a user searched for and opened.
namespace Kingdee.BOS.BusinessEntity
{
    public class UserSearchInfo
    {
        public long UserId { get; set; }

        public int SourceType { get; set; }

        public string ConsoleDetailId { get; set; }

        public string FormId { get; set; }

        public string SubSysId { get; set; }

        public string TopClassId { get; set; }
    }
}
