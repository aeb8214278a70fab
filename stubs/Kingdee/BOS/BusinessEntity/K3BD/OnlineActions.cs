// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.OnlineActions: an online action a client reports; stored as its number.
namespace Kingdee.BOS.BusinessEntity.K3BD
{
    public enum OnlineActions
    {
    }
}
