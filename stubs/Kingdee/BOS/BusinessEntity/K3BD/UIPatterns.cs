// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.UIPatterns: the display mode a client reports; stored as its number.
namespace Kingdee.BOS.BusinessEntity.K3BD
{
    public enum UIPatterns
    {
    }
}
