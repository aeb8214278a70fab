// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YZJKeyInfo: the secrets of the mobile chat platform's team, one a kind.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YZJKeyInfo
    {
        public string TimeHelp { get; set; }

        public string SingIn { get; set; }

        public string Meeting { get; set; }

        public string LinkApp { get; set; }

        public string ReadAndWrite { get; set; }

        public string IMService { get; set; }

        public string FileUpLoad { get; set; }

        public string ReadOnly { get; set; }

        public string Linkspace { get; set; }

        public string SSOInfo { get; set; }
    }
}
