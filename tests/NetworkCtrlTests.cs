using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.NetworkCtrl;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NetworkCtrl;
using Newtonsoft.Json.Linq;
using Xunit;

// INetworkCtrlService (locks on functions and bills shared by users) as the host resolves and calls it, on the network-control tables.
public class NetworkCtrlTests
{
    private readonly Context ctx = Program.Start();

    private NetworkCtrlObject BillLock(string id)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NETWORKCTRLRECORDS WHERE FNETCTRLID = @id; DELETE FROM T_BAS_NETWORKCTRLMUTEX WHERE FNETCTRLID = @id; DELETE FROM T_BAS_NETWORKCTRLOBJECT WHERE FID = @id",
            new SqlParam("@id", KDDbType.String, id));
        var created = (NetworkCtrlObject)Program.Call("INetworkCtrlService", "CreateNetCtrl",
            new JArray(JObject.FromObject(new { Id = id, NetCtrlNumber = id, MetaObjectId = "BD_Material", Type = (int)NetworkCtrlType.BillAndOperation, OperationId = "save" })));
        new NetworkCtrlService().CreateNetCtrlMutex(ctx, new NetworkCtrlMutexObject { NetCtrlId = id, MutexObjId = id });
        return created;
    }

    [Fact]
    public void ABillLockedByAnotherUserConflictsWithHisNameAndIsFreeOnceReleased()
    {
        NetworkCtrlObject obj = BillLock("nc96301");
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 96301; INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (96301, 'other96301');"
            + " INSERT INTO T_BAS_NETWORKCTRLRECORDS (FID, FNETCTRLID, FNETCTRLTYPE, FINTERID, FUSERID, FTIME) VALUES ('r96301', 'nc96301', 6, '1001', 96301, now())");
        var service = new NetworkCtrlService();

        NetworkCtrlResult blocked = service.BeginNetCtrl(ctx, obj, new NetWorkRunTimeParam { InterID = "1001" });
        Assert.False(blocked.StartSuccess);
        Assert.Equal("other96301", blocked.ConflictUserName);
        Assert.True(service.BeginNetCtrl(ctx, obj, new NetWorkRunTimeParam { InterID = "1002" }).StartSuccess);

        service.BatchCommitNetCtrlByFID(ctx, new List<string> { "r96301" });
        NetworkCtrlResult started = service.BeginNetCtrl(ctx, obj, new NetWorkRunTimeParam { InterID = "1001" });
        Assert.True(started.StartSuccess);
        Assert.False(service.BeginNetCtrl(ctx, obj, new NetWorkRunTimeParam { InterID = "1001" }).StartSuccess);
        Assert.True(service.CommitNetCtrl(ctx, started));
        Assert.Equal(0, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_NETWORKCTRLRECORDS WHERE FID = @id", 0, new SqlParam("@id", KDDbType.String, started.TaskID)));
        Assert.Throws<ArgumentNullException>(() => service.BeginNetCtrl(ctx, null, new NetWorkRunTimeParam()));
    }

    [Fact]
    public void DeletingAControlObjectRemovesItsMutualExclusions()
    {
        BillLock("nc96302");
        var service = new NetworkCtrlService();
        Assert.Single(service.GetNetCtrlMutexList(ctx, "FNETCTRLID = 'nc96302'"));
        service.DelNetCtrl(ctx, new List<string> { "nc96302" });
        Assert.Null(service.GetNetCtrl(ctx, "nc96302"));
        Assert.Empty(service.GetNetCtrlMutexList(ctx, "FNETCTRLID = 'nc96302'"));
    }

    [Fact]
    public void ReleasingTheUsersLocksKeepsManuallyHeldOnesAndOtherUsersBillLocks()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NETWORKCTRLRECORDS WHERE FUSERID = " + ctx.UserId + "; DELETE FROM T_BF_NETWORKCTRL WHERE FID LIKE 'bf979%';"
            + " INSERT INTO T_BAS_NETWORKCTRLRECORDS (FID, FNETCTRLID, FNETCTRLTYPE, FUSERID, FMANUALCLEAR) VALUES ('r97901', 'nc', 6, " + ctx.UserId + ", '0'), ('r97902', 'nc', 6, " + ctx.UserId + ", '1');"
            + " INSERT INTO T_BF_NETWORKCTRL (FID, FBILLID, FUSERID) VALUES ('bf97901', '1', " + ctx.UserId + "), ('bf97902', '1', 97901)");
        Program.Call("INetworkCtrlService", "CommitNetCtrByUserID", new JArray());
        Assert.Equal("r97902", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID, ',') FROM T_BAS_NETWORKCTRLRECORDS WHERE FUSERID = " + ctx.UserId, ""));
        Assert.Equal("bf97902", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID, ',') FROM T_BF_NETWORKCTRL WHERE FID LIKE 'bf979%'", ""));
    }

    [Fact]
    public void TheScheduledCleanUpReleasesAStaleLockAndKeepsAFreshOne()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NETWORKCTRLRECORDS WHERE FID IN ('nr38a', 'nr38b');"
            + " INSERT INTO T_BAS_NETWORKCTRLRECORDS (FID, FNETCTRLTYPE, FUSERID, FTIME, FOPERATIONDESC) VALUES"
            + " ('nr38a', 6, 8238, now() - interval '30 hours', 'edit'), ('nr38b', 6, 8238, now(), 'edit')");
        Program.Call("ClearNetworkCtrlShedule", "Run", new JArray(JValue.CreateNull()));
        Assert.Equal("nr38b", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID, ',') FROM T_BAS_NETWORKCTRLRECORDS WHERE FID IN ('nr38a', 'nr38b')", null));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NETWORKCTRLRECORDS WHERE FID = 'nr38b'");
    }
}
