using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Newtonsoft.Json.Linq;
using Xunit;

// The conversion rule catalogue, deleting rules and splitting flows into rule rows, as IConvertService runs them on the stored rules of
// tests/data/BOS_TestPush.sql.
public class ConvertRuleTests
{
    private readonly Context ctx = Program.Start();

    public ConvertRuleTests()
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ConvertRuleTests).Assembly.CodeBase).LocalPath), "data");
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "BOS_TestPush.sql")));
    }

    [Fact]
    public void TheRulesAndTargetFormsOfABillAreFound()
    {
        var targets = (List<ConvertBillElement>)Program.Call("IConvertService", "GetTargetForms", JArray.Parse("['BOS_TestBill',true]"));
        Assert.Equal("BOS_TestTgtBill", Assert.Single(targets).FormID);
        Assert.True((bool)Program.Call("IConvertService", "IsConvertRuleExist", JArray.Parse("['BOS_TestBill-BOS_TestTgtBill-BT']")));
        Assert.False((bool)Program.Call("IConvertService", "IsConvertRuleExist", JArray.Parse("['T88_NONE']")));
        var rule = (ConvertRuleMetaData)Program.Call("IConvertService", "GetConvertRule", JArray.Parse("['BOS_TestBill-BOS_TestTgtBill-BT']"));
        Assert.Equal("TBT_CLOSED", rule.Rule.Policies.OfType<BillTypeMapPolicyElement>().Single().BillTypeMaps.Single().TargetBillTypeId);
    }

    [Fact]
    public void ATargetsMainOrganisationDefaultsToTheMappedOrganisationOfTheSourceRows()
    {
        DBUtils.Execute(ctx, "UPDATE T_TEST_UNITBILL SET FORGID = 1 WHERE FID = 100001; UPDATE T_TEST_UNITBILL SET FORGID = 0 WHERE FID = 100002");
        var service = new Kingdee.BOS.App.Core.ConvertService();
        ConvertRuleElement rule = service.GetConvertRule(ctx, "BOS_TestUnitBill-BOS_TestOrgBill", false).Rule;
        var rows = new Kingdee.BOS.Core.List.ListSelectedRowCollection { new Kingdee.BOS.Core.List.ListSelectedRow("100001", "100011", 0, "BOS_TestUnitBill") { EntryEntityKey = "FEntity" } };
        Assert.Equal(1L, Program.Call("IConvertService", "GetDefaultOrgId", JArray.Parse("['BOS_TestUnitBill-BOS_TestOrgBill',[{primaryKeyValue:'100001',entryPrimaryKeyValue:'100011',rowKey:0,formId:'BOS_TestUnitBill',EntryEntityKey:'FEntity'}]]")));
        Assert.False(service.IsOrgMapValueEmpty(ctx, rule, rows));
        var noOrg = new Kingdee.BOS.Core.List.ListSelectedRowCollection { new Kingdee.BOS.Core.List.ListSelectedRow("100002", "100021", 0, "BOS_TestUnitBill") { EntryEntityKey = "FEntity" } };
        Assert.True(service.IsOrgMapValueEmpty(ctx, rule, noOrg));
    }

    [Fact]
    public void ATargetWithoutAMainOrganisationGetsNone()
    {
        var service = new Kingdee.BOS.App.Core.ConvertService();
        ConvertRuleElement rule = service.GetConvertRule(ctx, "BOS_TestBill-BOS_TestTgtBill", false).Rule;
        var rows = new Kingdee.BOS.Core.List.ListSelectedRowCollection { new Kingdee.BOS.Core.List.ListSelectedRow("100001", "100011", 0, "BOS_TestBill") { EntryEntityKey = "FEntity" } };
        Assert.Equal(0L, service.GetDefaultOrgId(ctx, rule, rows));
        Assert.False(service.IsOrgMapValueEmpty(ctx, rule, rows));
    }

    [Fact]
    public void APairWithAPresetRuleKeepsAllItsRulesAndOtherwiseLosesThem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_CONVERTRULE WHERE FID LIKE 'T88_R%'; DELETE FROM T_BOS_INSTALLEDPACKAGE WHERE FPKGID IN ('T88_KD', 'T88_ACME');"
            + " INSERT INTO T_BOS_INSTALLEDPACKAGE (FPKGID, FISVID, FDEVCODE) VALUES ('T88_KD', 'kingdee', 'KD'), ('T88_ACME', 'ACME', 'acme01');"
            + " INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSOURCEFORMID, FTARGETFORMID, FPACKAGEID) VALUES ('T88_R1', 790, 'BOS_TestTgtBill', 'BOS_TestBill', 'T88_ACME'), ('T88_R2', 790, 'BOS_TestTgtBill', 'BOS_TestBill', 'T88_KD')");
        try
        {
            var error = Assert.ThrowsAny<Exception>(() => Program.Call("IConvertService", "DeleteRules", JArray.Parse("['BOS_TestTgtBill','BOS_TestBill']")));
            Assert.Contains("存在预置的转换规则，不允许删除", (error.InnerException ?? error).Message);
            Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_META_CONVERTRULE WHERE FID LIKE 'T88_R%'", -1));
            DBUtils.Execute(ctx, "DELETE FROM T_META_CONVERTRULE WHERE FID = 'T88_R2'");
            Program.Call("IConvertService", "DeleteRules", JArray.Parse("['BOS_TestTgtBill','BOS_TestBill']"));
            Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_META_CONVERTRULE WHERE FID LIKE 'T88_R%'", -1));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_CONVERTRULE WHERE FID LIKE 'T88_R%'; DELETE FROM T_BOS_INSTALLEDPACKAGE WHERE FPKGID IN ('T88_KD', 'T88_ACME')");
        }
    }

    [Fact]
    public void AFlowsRulesAreSplitIntoRuleRowsOfTheirPathsForms()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T88_FLOW2'; DELETE FROM T_META_CONVERTRULE WHERE FID = 'T88_FLOWRULE'; DELETE FROM T_META_CONVERTRULE_L WHERE FID = 'T88_FLOWRULE';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('T88_FLOW2', 700, 'BOS', '7', '1', 0, '<ConvertMetaData><Id>T88_FLOW2</Id>"
            + "<ModelTypeId>700</ModelTypeId><Flow><Id>T88_FLOW2</Id><Paths><ConvertPathElement><Id>P1</Id><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Rules><ConvertRuleElement>"
            + "<Id>T88_FLOWRULE</Id><Key>T88_FLOWRULE</Key><Name>流程规则</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status>"
            + "<Path><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId></Path>"
            + "<Policies><DefaultConvertPolicyElement><Id>D</Id><Key>D</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>G</Id><Key>G</Key><GroupByMode>OneToOne</GroupByMode></ConvertGroupByPolicyElement></Policies></ConvertRuleElement></Rules></ConvertPathElement></Paths></Flow></ConvertMetaData>')");
        try
        {
            Program.Call("IConvertService", "SplitConvertRule", JArray.Parse("['T88_FLOW2']"));
            var row = DBUtils.ExecuteDynamicObject(ctx, "SELECT R.FSOURCEFORMID, R.FTARGETFORMID, R.FVERSION, L.FNAME FROM T_META_CONVERTRULE R JOIN T_META_CONVERTRULE_L L ON L.FID = R.FID WHERE R.FID = 'T88_FLOWRULE'").Single();
            Assert.Equal("BOS_TestBill|BOS_TestTgtBill|7|流程规则", string.Join("|", row["FSOURCEFORMID"], row["FTARGETFORMID"], row["FVERSION"], row["FNAME"]));
            var rule = (ConvertRuleMetaData)Program.Call("IConvertService", "GetConvertRule", JArray.Parse("['T88_FLOWRULE']"));
            Assert.Equal(GroupByMode.OneToOne, rule.Rule.Policies.OfType<ConvertGroupByPolicyElement>().Single().GroupByMode);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T88_FLOW2'; DELETE FROM T_META_CONVERTRULE WHERE FID = 'T88_FLOWRULE'; DELETE FROM T_META_CONVERTRULE_L WHERE FID = 'T88_FLOWRULE'");
        }
    }

    [Fact]
    public void AFlowThatCannotBeReadIsReportedAfterTheOthersAreSplit()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T88_FLOW'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FKERNELXML) VALUES ('T88_FLOW', 700, '<broken')");
        try
        {
            var error = Assert.ThrowsAny<Exception>(() => Program.Call("IConvertService", "SplitConvertRule", JArray.Parse("[null]")));
            Assert.Contains("流程（T88_FLOW）为转换成功", (error.InnerException ?? error).Message);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T88_FLOW'");
        }
    }
}
