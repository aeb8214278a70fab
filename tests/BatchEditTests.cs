using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.BaseData;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BaseData;
using Newtonsoft.Json.Linq;
using Xunit;

// IBatchEditService: the batch-edit log and its unread mark, on the database of host/App.config.
public class BatchEditTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SavedLogIsTheUserUnreadOneUntilMarkedRead()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BatchEdit WHERE FMODIFIERID = 90201");
        var batch = new JObject { ["FormName"] = "物料", ["FormID"] = "BD_MATERIAL", ["FieldName"] = "名称", ["FieldKey"] = "FName",
            ["ModifierID"] = 90201, ["ModifyDate"] = new DateTime(2020, 1, 2) };
        var details = new JArray { new JObject { ["DataNumber"] = "M01", ["DataID"] = 11, ["Result"] = true, ["Message"] = "ok" },
            new JObject { ["DataNumber"] = "M02", ["DataID"] = 12, ["Result"] = false, ["Message"] = "locked" } };
        string older = (string)Program.Call("IBatchEditService", "SaveBatchEditLog", new JArray { batch, details });
        batch["ModifyDate"] = new DateTime(2021, 1, 2);
        string newer = (string)Program.Call("IBatchEditService", "SaveBatchEditLog", new JArray { batch, new JArray() });

        Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_BAS_BatchEditDetail WHERE FBatchID = @id", 0L, new SqlParam("@id", KDDbType.AnsiString, older)));
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FResult FROM T_BAS_BatchEditDetail WHERE FDataNumber = 'M02' AND FBatchID = @id", "", new SqlParam("@id", KDDbType.AnsiString, older)));
        Assert.Equal(older, Program.Call("IBatchEditService", "GetUnreadBactchEditLog", new JArray { 90201 }));
        Assert.True((bool)Program.Call("IBatchEditService", "SetBactchEditLogHasRead", new JArray { older }));
        Assert.Equal(newer, Program.Call("IBatchEditService", "GetUnreadBactchEditLog", new JArray { 90201 }));
        Assert.False((bool)Program.Call("IBatchEditService", "SetBactchEditLogHasRead", new JArray { "no-such-batch" }));
    }

    [Fact]
    public void AFailingDetailRollsTheWholeLogBackAndGivesNull()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BatchEdit WHERE FMODIFIERID = 90202");
        var batch = new BatchEdit { FormName = "客户", FormID = "BD_Customer", FieldName = "名称", FieldKey = "FName", ModifierID = 90202, ModifyDate = DateTime.Now };
        var details = new List<BatchEditDetail> { new BatchEditDetail { DataNumber = "C01", DataID = 1, Result = true }, null };
        Assert.Null(new BatchEditService().SaveBatchEditLog(ctx, batch, details));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_BAS_BatchEdit WHERE FMODIFIERID = 90202"));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_BAS_BatchEditDetail WHERE FDataNumber = 'C01'"));
    }
}
