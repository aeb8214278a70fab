using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.BosCheck.Dto;
using Newtonsoft.Json.Linq;
using Xunit;

// The metadata check tasks of IMetadataCheckService with the check items db/ ships, run on the test bill.
public class MetadataCheckTests
{
    private readonly Context ctx = Program.Start();

    public MetadataCheckTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(MetadataCheckTests).Assembly.CodeBase).LocalPath);
        string data = Path.Combine(dir, "data", "BOS_TestBill.sql");
        DBUtils.Execute(ctx, File.ReadAllText(File.Exists(data) ? data : Path.Combine(dir, "..", "..", "..", "data", "BOS_TestBill.sql")));
    }

    [Fact]
    public void ACheckTaskIsCreatedForTheMatchingItemsAndRunsToItsEnd()
    {
        var started = (ResponseDto)Program.Call("IMetadataCheckService", "BeginCheck", JArray.Parse("[{CheckTypeList:[1],PriorityList:[3],ObjectList:{'BOS_TestBill':'测试单据'}}]"));
        Assert.Equal(0, started.Code);
        string taskId = started.Msg;
        Assert.Equal("BOS_EntityBosCheck", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FCHECKITEMID, ',') FROM T_BOS_CHECKTASKENTRY WHERE FID = @FID", "", new SqlParam("@FID", KDDbType.String, taskId)));
        // The check runs on a background task; it leaves the waiting and running states when it ends.
        Stopwatch watch = Stopwatch.StartNew();
        string status;
        while ((status = DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BOS_CHECKTASK WHERE FID = @FID", "", new SqlParam("@FID", KDDbType.String, taskId))) != null
            && "012".Contains(status) && watch.ElapsedMilliseconds < 30000)
        {
            Thread.Sleep(200);
        }
        Assert.Equal("3", status);
        Assert.True(DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BOS_CHECKTASKDETAIL d JOIN T_BOS_CHECKTASKENTRY e ON d.FENTRYID = e.FENTRYID WHERE e.FID = @FID AND d.FCHECKOBJECT = 'BOS_TestBill'", 0,
            new SqlParam("@FID", KDDbType.String, taskId)) > 0);
        var progress = (BosCheckResultResponseDto)Program.Call("IMetadataCheckService", "GetTaskProgress", new JArray(taskId, null));
        Assert.Equal(100, progress.Progress);
        Assert.Single(progress.TaskEntrys);
    }

    [Fact]
    public void RequestsWithoutItemsOrTasksAreAnswered()
    {
        var none = (ResponseDto)Program.Call("IMetadataCheckService", "BeginCheck", JArray.Parse("[{CheckTypeList:[1],PriorityList:[1],ObjectList:{'BOS_TestBill':'测试单据'}}]"));
        Assert.Equal(1, none.Code);
        Assert.Equal("找不到合适的检测项", none.Msg);
        Assert.Equal(1, ((ResponseDto)Program.Call("IMetadataCheckService", "StopCheck", JArray.Parse("['']"))).Code);
        Assert.Equal(2, ((ResponseDto)Program.Call("IMetadataCheckService", "StopCheck", JArray.Parse("['MCT-none']"))).Code);
        Assert.Equal(1, ((ResponseDto)Program.Call("IMetadataCheckService", "AutoRepair", JArray.Parse("['MCT-none',null]"))).Code);
    }
}
