// Stand-in for the platform's Kingdee.Xuntong.Api.Request.ChangeTodoMsgStatusMsg: a request changing the state of to-do messages on the mobile chat platform.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class ChangeTodoMsgStatusMsg
    {
        public string appId { get; set; }

        public string appSecret { get; set; }

        public string openId { get; set; }

        public string todoMsgIds { get; set; }

        public string todoStatus { get; set; }

        public bool todoIsRead { get; set; }

        public bool todoIsDelete { get; set; }

        public bool sync { get; set; }

        public string pub { get; set; }

        public string pubkey { get; set; }

        public bool isPrivate { get; set; }

        public int PrivateYunZhiJiaVersion { get; set; }
    }
}
