using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Msg;
using Newtonsoft.Json.Linq;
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

    [Fact]
    public void EachReceiverGetsItsMessageAndTheOutboxOneCopyOfAllOfThem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_WF_MESSAGESENDRECEIVER WHERE Id IN (SELECT Id FROM T_WF_MESSAGESEND WHERE Title = 'pm66'); DELETE FROM T_WF_MESSAGESEND WHERE Title = 'pm66';"
            + " DELETE FROM T_WF_MESSAGECLOB WHERE FCLOBID IN (SELECT 'T_WF_MESSAGE_' || MessageId FROM T_WF_MESSAGE WHERE Title = 'pm66'); DELETE FROM T_WF_MESSAGE WHERE Title = 'pm66'");
        string content = new string('x', 2100);
        Assert.True((bool)Program.Call("ISMSService", "SendMessage", JArray.Parse("[{'Title':'pm66','Content':'" + content + "','ObjectTypeId':'BOS_TestBill','KeyValue':'7',"
            + "'Receivers':[{'Id':'16394','Name':'a'},{'Id':'100','Name':'b'}]},true]")));
        Assert.Equal("100|a,b|BOS_TestBill|7|2000,16394|a,b|BOS_TestBill|7|2000", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(m.ReceiverId || '|' || m.ReceiversDisp || '|' || m.ObjectTypeId"
            + " || '|' || m.KeyValue || '|' || length(m.Content), ',' ORDER BY m.ReceiverId) FROM T_WF_MESSAGE m JOIN T_WF_MESSAGESEND s ON s.Id = m.SendMsgId WHERE m.Title = 'pm66'", null));
        Assert.Equal("100,16394", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(r.ReceiverId::text, ',' ORDER BY r.ReceiverId) FROM T_WF_MESSAGESENDRECEIVER r JOIN T_WF_MESSAGESEND s ON s.Id = r.Id WHERE s.Title = 'pm66'", null));
        // The content a row cuts short is kept whole in the clob table, for each message and the outbox's.
        Assert.Equal(3L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_WF_MESSAGECLOB WHERE length(FCONTENTCLOB) = 2100 AND (FCLOBID IN (SELECT 'T_WF_MESSAGE_' || MessageId FROM T_WF_MESSAGE WHERE Title = 'pm66')"
            + " OR FCLOBID IN (SELECT 'T_WF_MESSAGESEND_' || Id FROM T_WF_MESSAGESEND WHERE Title = 'pm66'))", 0L));
    }
}
