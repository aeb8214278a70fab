// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YZJVersion: the edition of the mobile chat platform a team uses.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public enum YZJVersion
    {
        None = 0,
        ent = 1,
        NewYZJVersion = 2
    }
}
