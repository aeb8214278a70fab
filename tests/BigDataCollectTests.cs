using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.K3BD;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// BigDataCollectService on the rows of db/30_bigdatacollect.sql.
public class BigDataCollectTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void FinanceUsersAreRecordedOnceListedWhenTheyExistAndClearedAlone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERROLERECORD WHERE FUSERID IN (910001, 910002); DELETE FROM T_SEC_USER WHERE FUSERID = 910001;"
            + " INSERT INTO T_SEC_USER (FUSERID, FKDPASSPORTID, FNAME) VALUES (910001, 'p910001', 'fin');"
            + " INSERT INTO T_BAS_USERROLERECORD (FID, FUSERID, FROLETYPE) VALUES (910009, 910002, '2')");
        var service = new BigDataCollectService();
        service.RecordFinUserByLongId(ctx, 910001);
        service.RecordFinUserByLongId(ctx, 910001);
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_USERROLERECORD WHERE FUSERID = 910001 AND FROLETYPE = '1'", 0L));

        var listed = service.QueryFinUserList(ctx);
        Assert.Contains(listed, r => Convert.ToInt64(r["FUSERID"]) == 910001 && (string)r["FUserName"] == "fin");

        service.DeleteFinUserList(ctx);
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_USERROLERECORD WHERE FROLETYPE = '1'", 0L));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_USERROLERECORD WHERE FUSERID = 910002", 0L));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERROLERECORD WHERE FUSERID = 910002; DELETE FROM T_SEC_USER WHERE FUSERID = 910001");
    }

    [Fact]
    public void ClientTypeIsAppendedForTheContextUserWithTodaysDate()
    {
        var service = new BigDataCollectService();
        long before = DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_CLIENTTYPESTATISTIC WHERE FAUTHENTICATIONTYPE = 917", 0L);
        service.RecordClientType(ctx, 917);
        Assert.Equal(before + 1, DBUtils.ExecuteScalar<long>(ctx,
            "SELECT COUNT(1) FROM T_BAS_CLIENTTYPESTATISTIC WHERE FAUTHENTICATIONTYPE = 917 AND FSTCDATE = '" + DateTime.Now.ToString("yyyyMMdd") + "'", 0L));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_CLIENTTYPESTATISTIC WHERE FAUTHENTICATIONTYPE = 917");
    }

    [Fact]
    public void UIModeAndOnlineActionsAreAppendedWithTodaysDate()
    {
        var service = new BigDataCollectService();
        string today = DateTime.Now.ToString("yyyyMMdd");
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_UIPATTERNSTATISTIC WHERE FSTCDATE = '" + today + "'; DELETE FROM T_BAS_ONLINEACTIONSTATISTIC WHERE FSTCDATE = '" + today + "'");
        Program.Call("IBigDataCollectService", "RecordUIPatterns", new JArray(1));
        service.RecordOnlineActions(ctx, (Kingdee.BOS.BusinessEntity.K3BD.OnlineActions)2);
        Assert.Equal(ctx.UserId, DBUtils.ExecuteScalar<long>(ctx, "SELECT FUSERID FROM T_BAS_UIPATTERNSTATISTIC WHERE FUIPATTERN = 1 AND FSTCDATE = '" + today + "'", 0L));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_ONLINEACTIONSTATISTIC WHERE FACTIONTYPE = 2 AND FSTCDATE = '" + today + "'", 0L));
    }

    [Fact]
    public void FinanceRolesAreThoseGrantedTheQueryGroupOfTheGeneralLedger()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SYSPERMISSIONINFOENTRY WHERE FID LIKE 'sp975%'; DELETE FROM T_SEC_SYSPERMISSIONINFO WHERE FID LIKE 'sp975%'; DELETE FROM T_SEC_ROLE WHERE FROLEID IN (97501, 97502);"
            + " INSERT INTO T_SEC_ROLE (FROLEID) VALUES (97501), (97502); INSERT INTO T_META_SUBSYSTEM (FID) VALUES ('GL') ON CONFLICT DO NOTHING;"
            + " INSERT INTO T_META_FORMENUMITEM (FENUMID, FID, FVALUE, FSEQ) VALUES ('e97501', 'af6f30ae-8ad4-45d5-9fa9-6da06a690e2c', 'q', 1), ('e97502', 'a1d6b10c-87d4-4fb0-97f8-3fa983f50c44', 'y', 0) ON CONFLICT DO NOTHING;"
            + " INSERT INTO T_SEC_SYSPERMISSIONINFO (FID, FROLEID, FSUBSYSTEMID) VALUES ('sp97501', 97501, 'GL'), ('sp97502', 97502, 'GL');"
            + " INSERT INTO T_SEC_SYSPERMISSIONINFOENTRY (FID, FGROUP, FPERMISSIONSTATUS) VALUES ('sp97501', 'q', 'y'), ('sp97502', 'q', 'n')");
        var roles = (System.Collections.Generic.List<int>)Program.Call("IBigDataCollectService", "QueryFinRoleList", new JArray());
        Assert.Contains(97501, roles);
        Assert.DoesNotContain(97502, roles);
    }
}
