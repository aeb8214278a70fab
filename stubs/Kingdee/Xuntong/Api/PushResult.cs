// Stand-in for the platform's Kingdee.Xuntong.Api.PushResult: the mobile chat platform's answer to a push.
namespace Kingdee.Xuntong.Api
{
    public class PushResult
    {
        public bool IsSuccess { get; set; }

        public string ErrorMsg { get; set; }

        public string Data { get; set; }

        public string MsgId { get; set; }

        public string BodyInfo { get; set; }
    }
}
