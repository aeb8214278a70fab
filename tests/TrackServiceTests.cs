using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BillTrack;
using Kingdee.BOS.Core.DynamicForm;
using Newtonsoft.Json.Linq;
using Xunit;

// Tracing bills (root-mz 9) as the host hands the node: a lone node joins a track of its own, which the result carries.
public class TrackServiceTests
{
    private readonly Context ctx = Program.Start();

    public TrackServiceTests()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(TrackServiceTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
    }

    [Fact]
    public void ALoneNodeJoinsANewTrackThatTheResultCarries()
    {
        var result = (IOperationResult)Program.Call("TrackService", "Track", JArray.Parse("[['BillNode',{'FormKey':'BOS_TestBill','Title':'t9','LinkIds':['100001']}],'Track',null,false,true]"));
        Assert.True(result.IsSuccess);
        BillNode node = ((BillTrackData)Assert.Single(((TrackOperationResult)result).DataObject)).Nodes.Single();
        Assert.Equal("BOS_TestBill|100001", node.FormKey + "|" + string.Join(",", node.LinkIds));
    }

    [Fact]
    public void TracingASourceRowByItsLinksFindsTheTargetRowDrawingOnIt()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(TrackServiceTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestPush.sql")));
        var result = (TrackOperationResult)Program.Call("TrackService", "TrackLinkCopy", JArray.Parse("[['BillNode',{'FormKey':'BOS_TestBill','LinkIds':['100011'],'LinkEntry':'FEntity'}],'Track','BOS_TestBill',true]"));
        BillNode target = ((BillTrackData)Assert.Single(result.DataObject)).Nodes.Single(n => n.IsLinkCopy);
        Assert.Equal("BOS_TestTgtBill|93351", target.FormKey + "|" + string.Join(",", target.LinkIds));
        // Traced up with no target form, the target row finds the source row it drew on (the form of its
        // table is whichever test form registered that table first).
        result = (TrackOperationResult)Program.Call("TrackService", "TrackLinkCopy", JArray.Parse("[['BillNode',{'FormKey':'BOS_TestTgtBill','LinkIds':['93351'],'LinkEntry':'FEntity','NodeDirection':1}],'Track','BOS_TestTgtBill',true]"));
        BillNode source = ((BillTrackData)Assert.Single(result.DataObject)).Nodes.Single(n => n.IsLinkCopy);
        Assert.Equal("100011", string.Join(",", source.LinkIds));
    }
}
