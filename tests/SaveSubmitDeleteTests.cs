using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BillTrack;
using Newtonsoft.Json.Linq;
using Xunit;

// The bill operation services (save and audit, submit, status change, delete, tracking) on the test bill, as the host calls them.
public class SaveSubmitDeleteTests
{
    private readonly Context ctx = Program.Start();

    public SaveSubmitDeleteTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(SaveSubmitDeleteTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
    }

    private static string Refusal(string service, string method, string args)
    {
        var refused = Assert.ThrowsAny<Exception>(() => Program.Call(service, method, JArray.Parse(args)));
        return (refused.InnerException ?? refused).Message;
    }

    [Fact]
    public void SavingAndAuditingInOneGoStopsAtTheLicenceCheck()
    {
        Assert.Contains("licence does not allow the operation Save", Refusal("SaveService", "SaveAndAudit", "['BOS_TestBill',[{'FBillNo':'A','FEntity':[{'FMaterialName':'M1','FQty':1}]}],null,'Save']"));
    }

    [Fact]
    public void SubmittingTakesTheOperationsStatusItemAndStopsAtTheLicenceCheck()
    {
        Assert.Contains("licence does not allow the operation Submit", Refusal("SubmitService", "Submit", "['BOS_TestBill',[100001],'Submit',null]"));
        Assert.Contains("未定义状态转换项", Refusal("SubmitService", "Submit", "['BOS_TestBill',[100001],'Save',null]"));
    }

    [Fact]
    public void StoringASystemParameterStopsAtTheLicenceCheck()
    {
        Assert.Contains("licence does not allow the operation Save of BOS_PlatformConfig", Refusal("ISystemParameterService", "Save", "['BOS_PlatformConfig',{},0,0,false]"));
    }

    [Fact]
    public void AuditingABillsStatusStopsAtTheLicenceCheck()
    {
        Assert.Contains("licence does not allow the operation Audit", Refusal("SetStatusService", "SetBillStatus", "['BOS_TestBill',[{'Key':100001,'Value':0}],[],'Audit',null]"));
    }

    [Fact]
    public void DeletingBillsStopsAtTheLicenceCheck()
    {
        Assert.Contains("licence does not allow the operation Delete", Refusal("DeleteService", "Delete", "['BOS_TestBill',[100001],null,'Delete']"));
    }

    [Fact]
    public void TrackingANodeWithoutLinksFindsNoBills()
    {
        Assert.Null(Program.Call("TrackService", "Track", JArray.Parse("[null,'Track',null,false,true]")));
        var track = BillTrackData.Create();
        var node = track.AddNode("BOS_TestBill", "test", new System.Collections.Generic.List<string> { "100001" });
        var result = new TrackService().Track(ctx, node, "Track");
        Assert.True(result.IsSuccess);
        Assert.Single(track.Nodes);
    }
}
