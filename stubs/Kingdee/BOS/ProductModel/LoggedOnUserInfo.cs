// Stand-in for the platform's Kingdee.BOS.ProductModel.LoggedOnUserInfo: a user as the licence or the online list knows it.
namespace Kingdee.BOS.ProductModel
{
    public class LoggedOnUserInfo
    {
        public long UserID { get; set; }

        public string UserName { get; set; }

        public string UserAccount { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string KDPassportId { get; set; }

        public string ApplicationGroup { get; set; }

        public string UserToken { get; set; }

        public string DataCenterID { get; set; }

        public int KickoutType { get; set; }

        public bool IsNeedKickOut { get; set; }

        public int ClientType { get; set; }
    }
}
