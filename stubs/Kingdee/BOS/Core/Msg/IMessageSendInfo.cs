// Stand-in for the platform's Kingdee.BOS.Core.Msg.IMessageSendInfo: a message to send to users.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Msg
{
    public interface IMessageSendInfo<T> where T : IMsgUser
    {
        IEnumerable<T> Receivers { get; }

        string Title { get; }

        string Content { get; }

        int MsgType { get; }

        long SenderId { get; }

        string FFileUpdate { get; }
    }
}
