// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.YZJVersion: the edition of the mobile chat platform a team uses.
namespace Kingdee.BOS.Core.YunZhiJia
{
    public enum YZJVersion
    {
        None = 0,
        ent = 1,
        NewYZJVersion = 2
    }
}
