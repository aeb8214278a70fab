// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MsgPortUrl: the message portal address of one platform.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class MsgPortUrl
    {
        public string PlatformType { get; set; }

        public string PlatMsgPortUrl { get; set; }
    }
}
