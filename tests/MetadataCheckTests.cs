using System.Diagnostics;
using System.Threading;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.BosCheck.Dto;
using Newtonsoft.Json.Linq;
using Xunit;

// The metadata check tasks of IMetadataCheckService: two check items (field checks, of type 1, and entity checks, of type 2) run on one form.
public class MetadataCheckTests
{
    private readonly Context ctx = Program.Start();

    public MetadataCheckTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CHECKITEM; DELETE FROM T_BOS_CHECKITEM_L;"
            + " INSERT INTO T_BOS_CHECKITEM (FID, FCHECKDOMAIN, FCHECKTYPE, FPRIORITY, FCLASSNAME) VALUES"
            + " ('MCT1', '1', '1', '1', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FieldBosCheck,Kingdee.BOS.App.Core'),"
            + " ('MCT2', '1', '2', '1', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.EntityBosCheck,Kingdee.BOS.App.Core');"
            + " INSERT INTO T_BOS_CHECKITEM_L (FID, FLOCALEID, FNAME) VALUES ('MCT1', " + ctx.UserLocale.LCID + ", '字段'), ('MCT2', " + ctx.UserLocale.LCID + ", '实体')");
    }

    [Fact]
    public void ACheckTaskIsCreatedForTheMatchingItemsAndRunsToItsEnd()
    {
        var started = (ResponseDto)Program.Call("IMetadataCheckService", "BeginCheck", JArray.Parse("[{CheckTypeList:[1],ObjectList:{'BD_MATERIAL':'物料'}}]"));
        Assert.Equal(0, started.Code);
        string taskId = started.Msg;
        Assert.Equal("MCT1", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FCHECKITEMID, ',') FROM T_BOS_CHECKTASKENTRY WHERE FID = @FID", "", new SqlParam("@FID", KDDbType.String, taskId)));
        // The check runs on a background task; it leaves the waiting and running states when it ends.
        Stopwatch watch = Stopwatch.StartNew();
        string status;
        while ((status = DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BOS_CHECKTASK WHERE FID = @FID", "", new SqlParam("@FID", KDDbType.String, taskId))) != null
            && "012".Contains(status) && watch.ElapsedMilliseconds < 30000)
        {
            Thread.Sleep(200);
        }
        Assert.DoesNotContain(status, "012");
        var progress = (BosCheckResultResponseDto)Program.Call("IMetadataCheckService", "GetTaskProgress", new JArray(taskId, null));
        Assert.Equal(100, progress.Progress);
        Assert.Single(progress.TaskEntrys);
    }

    [Fact]
    public void RequestsWithoutItemsOrTasksAreAnswered()
    {
        var none = (ResponseDto)Program.Call("IMetadataCheckService", "BeginCheck", JArray.Parse("[{CheckTypeList:[3],ObjectList:{'BD_MATERIAL':'物料'}}]"));
        Assert.Equal(1, none.Code);
        Assert.Equal("找不到合适的检测项", none.Msg);
        Assert.Equal(1, ((ResponseDto)Program.Call("IMetadataCheckService", "StopCheck", JArray.Parse("['']"))).Code);
        Assert.Equal(2, ((ResponseDto)Program.Call("IMetadataCheckService", "StopCheck", JArray.Parse("['MCT-none']"))).Code);
        Assert.Equal(1, ((ResponseDto)Program.Call("IMetadataCheckService", "AutoRepair", JArray.Parse("['MCT-none',null]"))).Code);
    }
}
