using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// Bill numbering as IBusinessDataService.GetListBillNO and the repair-number task run it: the default rule BCT1 ("PO" + 4-digit serial)
// and the specific rule BCT2 ("XX" + 3-digit serial) of the form BCT_Bill.
public class BillCodeRuleTests
{
    private readonly Context ctx = Program.Start();

    public BillCodeRuleTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLCODES WHERE FRULEID LIKE 'BCT%'; DELETE FROM T_BAS_BILLCODERULEENTRY WHERE FRULEID LIKE 'BCT%';"
            + " DELETE FROM T_BAS_BILLCODERULE WHERE FRULEID LIKE 'BCT%';"
            + " INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID, FISDEFAULT, FISAUTOBILLNO, FVERSION) VALUES ('BCT1', 'BCT_Bill', '1', '1', '1'), ('BCT2', 'BCT_Bill', '0', '1', '1');"
            + " INSERT INTO T_BAS_BILLCODERULEENTRY (FENTRYID, FRULEID, FSEQ, FPROJECTTYPE, FLENGTH, FADDCHAR, FADDSTYLE, FCUTSTYLE, FPROJECTVALUE, FSEED, FINCREMENT, FSEPERATOR) VALUES"
            + " ('BCT1A', 'BCT1', 1, '4', 2, '', '0', '1', 'PO', 1, 1, ''), ('BCT1B', 'BCT1', 2, '10', 4, '0', '0', '1', '', 1, 1, ''),"
            + " ('BCT2A', 'BCT2', 1, '4', 2, '', '0', '1', 'XX', 1, 1, ''), ('BCT2B', 'BCT2', 2, '10', 3, '0', '0', '1', '', 1, 1, '')");
    }

    [Fact]
    public void SerialNumbersAreIssuedFromTheDefaultOrTheGivenRuleAndTheCounterMovesOn()
    {
        Assert.Equal(new[] { "PO0001", "PO0002" }, (List<string>)Program.Call("IBusinessDataService", "GetListBillNO", JArray.Parse("['BCT_Bill',2,'',null]")));
        Assert.Equal(new[] { "PO0003" }, (List<string>)Program.Call("IBusinessDataService", "GetListBillNO", JArray.Parse("['BCT_Bill',1,'',null]")));
        Assert.Equal(new[] { "XX001" }, (List<string>)Program.Call("IBusinessDataService", "GetListBillNO", JArray.Parse("['BCT_Bill',1,'BCT2',null]")));
        Assert.Equal(3m, DBUtils.ExecuteScalar<decimal>(ctx, "SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID = 'BCT1'", 0m));
        Assert.Empty((List<string>)Program.Call("IBusinessDataService", "GetListBillNO", JArray.Parse("['BCT_NoRule',1,'',null]")));
    }

    [Fact]
    public void TheRepairTaskDropsUsedAndExpiredPoolRowsOfItsRuleOnly()
    {
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_BILLCODES (FCODEID, FRULEID, FBYVALUE, FNUMMAX) VALUES (-901, 'BCT1', 'x', 5), (-902, 'BCT2', 'x', 5);"
            + " DELETE FROM T_BAS_BILLNOREPAIRSOURCE WHERE FID BETWEEN -904 AND -901;"
            + " INSERT INTO T_BAS_BILLNOREPAIRSOURCE (FID, FCODEID, FFLOWNO, FSTATUS, FGENERATETIME) VALUES"
            + " (-901, -901, 1, '1', NOW()), (-902, -901, 2, '0', NOW() - INTERVAL '5 days'), (-903, -901, 3, '0', NOW()), (-904, -902, 1, '1', NOW())");
        Program.Call("BillNoRepairComputeService", "Run", JArray.Parse("[{Parameters:'BCT1'}]"));
        Assert.Equal("-904,-903", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FID::text, ',' ORDER BY FID) FROM T_BAS_BILLNOREPAIRSOURCE WHERE FID BETWEEN -904 AND -901", ""));
    }
}
