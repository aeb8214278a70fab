using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme;
using Kingdee.BOS.Core.Metadata.PreInsertData.NetWorkCtrl;
using Xunit;

// The pre-insert data that an import re-saves through the forms db/31_inoutforms.sql ships.
public class InOutFormsTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void DefaultFilterSchemesAreGeneratedAndResavedThroughTheirForm()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FILTERSCHEME WHERE FFORMID LIKE 'T31%';"
            + " INSERT INTO T_BAS_FILTERSCHEME (FSCHEMEID, FFORMID, FSCHEMENAME, FUSERID, FISDEFAULT) VALUES"
            + " ('t31a', 'T31_BILL', 'A', -1, '1'), ('t31b', 'T31_BILL', 'B', 5, '1'), ('t31c', 'T31_BILL', 'C', -1, '0')");
        var service = new FilterSchemePIDService();
        var schemes = (FilterSchemePreDatas)Assert.Single(service.Generate(ctx, new FormMetadata { Id = "T31_BILL" }, 0));
        Assert.Equal("t31a", Assert.Single(schemes.items).Id);
        Assert.Null(service.Generate(ctx, new FormMetadata { Id = "T31_NONE" }, 0));

        DBUtils.Execute(ctx, "UPDATE T_BAS_FILTERSCHEME SET FSCHEMENAME = 'changed' WHERE FSCHEMEID = 't31a'");
        service.ExecuteUpdate(ctx, schemes, true);
        Assert.Equal("A", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSCHEMENAME FROM T_BAS_FILTERSCHEME WHERE FSCHEMEID = 't31a'"));
    }

    [Fact]
    public void NetworkControlDefinitionsAreGeneratedAndReplacedThroughTheirForms()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NETWORKCTRLMUTEX WHERE FID LIKE 't31%'; DELETE FROM T_BAS_NETWORKCTRLOBJECT WHERE FMETAOBJECTID = 'BOS_NetworkCtrlMutex';"
            + " INSERT INTO T_BAS_NETWORKCTRLOBJECT (FID, FNUMBER, FMETAOBJECTID, FTYPE, FOPERATIONID) VALUES"
            + " ('t31n1', 'N1', 'BOS_NetworkCtrlMutex', 8, 'Save'), ('t31n2', 'N2', 'BOS_NetworkCtrlMutex', 8, 'Audit'), ('t31n3', 'N3', 'BOS_NetworkCtrlMutex', 1, 'Save');"
            + " INSERT INTO T_BAS_NETWORKCTRLMUTEX VALUES ('t31m', 't31n1', 't31n2')");
        var service = new NetworkCtrlPIDService();
        var form = (FormMetadata)new MetaDataService().Load(ctx, "BOS_NetworkCtrlMutex", true);
        var info = (NetWorkCtrlInfo)Assert.Single(service.Generate(ctx, form, 0));
        Assert.Equal(new[] { "t31n1", "t31n2" }, info.NetworkCtrlObjs.Select(o => o.Id).OrderBy(s => s));
        Assert.Equal("t31n2", Assert.Single(info.NetworkCtrlMutexObjs).MutexObjId);
        Assert.Null(service.Generate(ctx, (FormMetadata)new MetaDataService().Load(ctx, "BOS_FilterScheme", true), 0));

        // A stored mutual exclusion that the preset no longer has (t31s) goes with the import.
        DBUtils.Execute(ctx, "UPDATE T_BAS_NETWORKCTRLOBJECT SET FNUMBER = 'X' WHERE FID = 't31n1'; DELETE FROM T_BAS_NETWORKCTRLMUTEX WHERE FID = 't31m';"
            + " INSERT INTO T_BAS_NETWORKCTRLMUTEX VALUES ('t31s', 't31n2', 't31n1')");
        service.ExecuteUpdate(ctx, info, true);
        Assert.Equal("N1,N2", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FNUMBER, ',' ORDER BY FNUMBER) FROM T_BAS_NETWORKCTRLOBJECT WHERE FMETAOBJECTID = 'BOS_NetworkCtrlMutex' AND FTYPE = 8"));
        Assert.Equal("t31n1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNETCTRLID FROM T_BAS_NETWORKCTRLMUTEX WHERE FID = 't31m'"));
        Assert.Equal("t31m", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID, ',') FROM T_BAS_NETWORKCTRLMUTEX WHERE FID LIKE 't31%'"));

        // Named only in 2052: a pass of 1033 gives both definitions without a row id, and the import writes them no 1033 row.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NETWORKCTRLOBJECT_L WHERE FID LIKE 't31%'; INSERT INTO T_BAS_NETWORKCTRLOBJECT_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('t31l', 't31n1', 2052, '保存锁')");
        var names = (NetWorkCtrlInfo_L)Assert.Single(service.Generate(ctx, form, 1033));
        Assert.Equal(new[] { "t31n1", "t31n2" }, names.Items.Where(n => n.PkId == null && n.NetCtrlName == null).Select(n => n.Id).OrderBy(s => s));
        service.ExecuteUpdate(ctx, names, true);
        Assert.Equal(0L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_NETWORKCTRLOBJECT_L WHERE FID LIKE 't31%' AND FLOCALEID = 1033"));
    }
}
