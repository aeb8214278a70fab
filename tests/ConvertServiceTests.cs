using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IConvertService's bill numbers of linked rows (on the test bill, tests/data/BOS_TestBill.sql) and its quantity conversions, which it hands
// to the ERP's unit conversion service loaded by name.
public class ConvertServiceTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void LinkedEntryRowsGiveTheNumbersOfTheirBills()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(ConvertServiceTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FID IN (3901, 3902); DELETE FROM T_TEST_BILLENTRY WHERE FID IN (3901, 3902);"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO) VALUES (3901, 'T39-1'), (3902, 'T39-2');"
            + " INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ) VALUES (39011, 3901, 1), (39021, 3902, 1);"
            + " DELETE FROM T_BF_TABLEDEFINE WHERE FTABLEID = 39;"
            + " INSERT INTO T_BF_TABLEDEFINE (FTABLEID, FFORMID, FENTITYKEY, FTABLENUMBER, FTABLENAME) VALUES (39, 'BOS_TestBill', 'FEntity', 't_Test_BillEntry39', 'T_TEST_BILLENTRY')");
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new System.Collections.Generic.List<string> { "TableDefineCollection" });
        // Link rows of no form, from the host.
        var nos = (DynamicObject[])Program.Call("IConvertService", "GetBillNos", JArray.Parse("[[{STableName:'t_Test_BillEntry39',SId:'39021'}]]"));
        Assert.Equal("T39-2", Assert.Single(nos)["FBillNo"]);
    }

    [Fact]
    public void QuantitiesGoThroughTheMaterialsBaseUnit()
    {
        // Material 4001: a box holds 12 base units (its own row), a pack 2 (the general row); a box's quantities keep two decimals.
        DBUtils.Execute(ctx, "DELETE FROM T_BD_MATERIALUNITCONVERT WHERE FUNITCONVERTID IN (4021, 4022); DELETE FROM T_BD_UNIT WHERE FUNITID = 4011;"
            + " INSERT INTO T_BD_UNIT (FUNITID, FNUMBER, FPRECISION) VALUES (4011, 'T40BOX', 2);"
            + " INSERT INTO T_BD_MATERIALUNITCONVERT (FUNITCONVERTID, FMATERIALID, FCURRENTUNITID, FCONVERTNUMERATOR, FCONVERTDENOMINATOR) VALUES (4021, 4001, 4011, 12, 1), (4022, 0, 4012, 2, 1)");
        Assert.Equal(6m, Program.Call("IConvertService", "GetUnitTransQty", JArray.Parse("[4001, 4011, 4012, 1]")));
        Assert.Equal(24m, Program.Call("IConvertService", "GetBaseUnitQty", JArray.Parse("[4001, 4011, 2]")));
        Assert.Equal(3m, Program.Call("IConvertService", "GetUnitTransQty", JArray.Parse("[4001, 4012, 6]")));
        Assert.Equal(0.42m, Program.Call("IConvertService", "GetDestUnitQtyByBaseQty", JArray.Parse("[4001, 4011, 5]")));
    }
}
