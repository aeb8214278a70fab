// Stand-in for the platform's Kingdee.BOS.DataEntity.Entity.Business.CRMServiceCustInfo: the CRM customer record the management centre keeps.
namespace Kingdee.BOS.DataEntity.Entity.Business
{
    public class CRMServiceCustInfo
    {
    }
}
