// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CustPortal.CustPortalInfo: a portal user's basket and favourite counts.
namespace Kingdee.BOS.BusinessEntity.CustPortal
{
    public class CustPortalInfo
    {
        public int BasketGoodsCount { get; set; }

        public int FavoriteGoodsCount { get; set; }
    }
}
