using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Validation;
using Newtonsoft.Json.Linq;
using Xunit;

// The validators a form's operations name, run as the operation service runs them (OperationService.Validate): the test bill, copied as
// FLT_Bill with a unique bill number on Save and the pushed-row check on Delete; bill 801 has its entry row 8011 pushed, bill 802 has not.
public class ValidationTests
{
    private readonly Context ctx = Program.Start();

    public ValidationTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(ValidationTests).Assembly.CodeBase).LocalPath);
        string data = Path.Combine(dir, "data", "BOS_TestBill.sql");
        // The test bill's own script, made into FLT_Bill with two more rules.
        string form = File.ReadAllText(File.Exists(data) ? data : Path.Combine(dir, "..", "..", "..", "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", "FLT_Bill")
            .Replace("</Validations></FormOperation>", "<FieldRepeatValidation><Id>NoRepeat</Id><Key>NoRepeat</Key><Express>FBillHead:FBillNo</Express></FieldRepeatValidation></Validations></FormOperation>")
            .Replace("<OperationName>删除</OperationName></FormOperation>", "<OperationName>删除</OperationName><Validations><IsPushValidation><Id>Pushed</Id><Key>Pushed</Key></IsPushValidation></Validations></FormOperation>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'FLT_Bill'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'FLT_Bill';" + form);
        DBUtils.Execute(ctx, ""
            + " DELETE FROM T_TEST_BILL WHERE FID IN (801, 802); DELETE FROM T_TEST_BILLENTRY WHERE FID IN (801, 802);"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO) VALUES (801, 'FLT001'), (802, 'FLT002');"
            + " INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME) VALUES (8011, 801, 1, 'M'), (8021, 802, 1, 'M');"
            + " DELETE FROM T_BF_TABLEDEFINE WHERE FTABLEID = 9; INSERT INTO T_BF_TABLEDEFINE VALUES (9, 'FLT_Bill', 'FEntity', 't_Test_BillEntry', 'T_TEST_BILLENTRY', 5009);"
            + " DELETE FROM T_BF_INSTANCEENTRY WHERE FROUTEID = 'rflt';"
            + " INSERT INTO T_BF_INSTANCEENTRY VALUES ('rflt', 'iflt', 1, 't_Test_BillEntry', 8011, 't_STK_InStockEntry', 31, '0', NOW(), 0)");
        // The table definitions are cached per database; the next read takes the rows above.
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new System.Collections.Generic.List<string> { "TableDefineCollection" });
    }

    [Fact]
    public void DeletingABillWhoseRowsWerePushedIsRefused()
    {
        var result = (IOperationResult)Program.Call("OperationService", "Validate", JArray.Parse("['FLT_Bill',[801,802],'Delete',0,null]"));
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal("801", error.BillPKID);
        Assert.Equal("不允许删除已经下推的数据行", error.Message);
    }

    [Fact]
    public void ABillNumberInUseIsRefusedOnSave()
    {
        var result = (IOperationResult)Program.Call("OperationService", "Validate",
            JArray.Parse("['FLT_Bill',[{'FBillNo':'FLT001','FEntity':[{'FMaterialName':'M1'}]},{'FBillNo':'FLT009','FEntity':[{'FMaterialName':'M1'}]}],'Save',0,null]"));
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(0, error.DataEntityIndex);
        Assert.Contains("[FLT001]在当前系统中已经被使用", error.Message);
    }
}
