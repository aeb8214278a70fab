// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YZJSystemInfo: the team secrets and the system app secret of a mobile chat platform team.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YZJSystemInfo
    {
        public YZJKeyInfo resGroupSecrets { get; set; }

        public AppSecret sysAppSecret { get; set; }
    }
}
