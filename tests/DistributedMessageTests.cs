using System;
using System.Collections.Generic;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Kingdee.BOS.App.Core.DistributedMessage;
using Kingdee.BOS.Core.DistributedMessage;
using Newtonsoft.Json.Linq;
using Xunit;

// ICachedDistributedMessageService: messages to the cluster go out through the management centre (unreachable here) and come back as cache updates.
public class DistributedMessageTests
{
    private readonly Context ctx = Program.Start();

    private class Handler : DistributedMessageHandlerProvider, IDistributedMessageHandler
    {
        public static readonly List<DistributedMessageItem> Received = new List<DistributedMessageItem>();

        static Handler()
        {
            Register(typeof(Handler));
        }

        public string Name
        {
            get { return "T3Handler"; }
        }

        public void Execute(DistributedMessageItem item)
        {
            Received.Add(item);
        }
    }

    [Fact]
    public void PublishNeedsANameAndShortParasAndSurvivesAnUnreachableCentre()
    {
        var noName = Assert.Throws<TargetInvocationException>(() => Program.Call("ICachedDistributedMessageService", "PublishHandleMessage", new JArray("", "{}")));
        Assert.IsType<ArgumentException>(noName.InnerException);
        var longParas = Assert.Throws<TargetInvocationException>(() => Program.Call("ICachedDistributedMessageService", "PublishHandleMessage", new JArray("T3Handler", new string('x', 201))));
        Assert.IsType<ArgumentException>(longParas.InnerException);
        Program.Call("ICachedDistributedMessageService", "PublishHandleMessage", new JArray("T3Handler", new string('x', 200)));
    }

    [Fact]
    public void ACacheUpdateReachesTheNamedHandlerOnlyWithAKnownDataCentre()
    {
        new Handler();
        var service = (CachedDistributedMessageService)Program.GetService("CachedDistributedMessageService", ctx);
        service.UpdateCacheObject(new UpdateCacheObject { ActionName = "T3Handler", ActionParas = "empty", Area = "" });
        service.UpdateCacheObject(new UpdateCacheObject { ActionName = "T3Handler", ActionParas = "unknown", Area = "no_such_db" });
        service.UpdateCacheObject(new UpdateCacheObject { ActionName = "T3Other", ActionParas = "nobody", Area = ctx.DBId });
        service.UpdateCacheObject(new UpdateCacheObject { ActionName = "T3Handler", ActionParas = "p=1", Area = ctx.DBId });
        DistributedMessageItem item = Assert.Single(Handler.Received);
        Assert.Equal("p=1", item.Paras);
        Assert.Equal(ctx.DBId, item.Context.DBId);
    }
}
