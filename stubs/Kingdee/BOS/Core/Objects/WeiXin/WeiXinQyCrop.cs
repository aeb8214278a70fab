// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.WeiXinQyCrop: a corporation an enterprise WeChat agent belongs to, with its secret.
namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class WeiXinQyCrop
    {
        public string CropName { get; set; }

        public string CorpSecret { get; set; }
    }
}
