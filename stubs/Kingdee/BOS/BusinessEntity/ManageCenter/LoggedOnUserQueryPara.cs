// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ManageCenter.LoggedOnUserQueryPara: the filter of an online-user query to the management site.
namespace Kingdee.BOS.BusinessEntity.ManageCenter
{
    public class LoggedOnUserQueryPara
    {
        public long UserId { get; set; }

        public string TenantId { get; set; }

        public string DBId { get; set; }
    }
}
