// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.ThirdPartySystemInfo: a third-party system's signed sign-in request.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class ThirdPartySystemInfo
    {
        public string AppId { get; set; }

        public string AcctID { get; set; }

        public string Username { get; set; }

        public long Timestamp { get; set; }

        public string SignedData { get; set; }
    }
}
