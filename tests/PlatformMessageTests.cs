using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Msg;
using Xunit;

// ISMSService.SendMessage: a platform message for its receivers; the caller hands in its own message object.
public class PlatformMessageTests
{
    private readonly Context ctx = Program.Start();

    private class Outgoing : IMessageSendInfo<IMsgUser>
    {
        public IEnumerable<IMsgUser> Receivers { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public int MsgType { get; set; }

        public long SenderId { get; set; }

        public string FFileUpdate { get; set; }
    }

    [Fact]
    public void AMessageWithoutReceiversIsNotSent()
    {
        Assert.False(new SMSService().SendMessage(ctx, new Outgoing { Title = "t", Content = "c", Receivers = new IMsgUser[0] }));
        Assert.False(new SMSService().SendMessage(ctx, (IMessageSendInfo<IMsgUser>)null, true));
    }
}
