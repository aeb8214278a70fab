// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.EnterpriseWeChatConfig: the enterprise WeChat settings stored as JSON in T_MOB_USERCONFIG.
namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class EnterpriseWeChatConfig
    {
    }
}
