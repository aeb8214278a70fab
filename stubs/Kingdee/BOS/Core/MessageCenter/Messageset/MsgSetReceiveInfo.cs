// Stand-in for the platform's Kingdee.BOS.Core.MessageCenter.Messageset.MsgSetReceiveInfo: the receivers a message setting resolves to.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.MessageCenter.Messageset
{
    public class MsgSetReceiveInfo
    {
        public List<long> UserIds { get; set; } = new List<long>();

        public List<string> PhoneNums { get; set; } = new List<string>();

        public List<string> EmailAdds { get; set; } = new List<string>();
    }
}
