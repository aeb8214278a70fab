using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Conversion: pushing the test bill's rows into the test target bill by the stored conversion rule.
public class ConvertPushTests
{
    private readonly Context ctx = Program.Start();

    public ConvertPushTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(ConvertPushTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestPush.sql")));
    }

    [Fact]
    public void PushByRuleKeyMakesAnUnsavedTargetBillLinkedToTheSourceRow()
    {
        var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]}]"));
        DynamicObject target = result.TargetDataEntities.Single().DataEntity;
        Assert.Equal("源单", (string)target["Note"]);
        DynamicObject entry = ((DynamicObjectCollection)target["FEntity"]).Single();
        Assert.Equal("M1", (string)entry["MaterialName"]);
        Assert.Equal(5m, Convert.ToDecimal(entry["Qty"]));
        DynamicObject link = ((DynamicObjectCollection)entry["FEntity_Link"]).Single();
        Assert.Equal(100011L, Convert.ToInt64(link["SId"]));
        Assert.Equal("BOS_TestBill-BOS_TestTgtBill", (string)link["RuleId"]);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_TEST_TGTBILL", 0));
    }

    [Fact]
    public void AFieldTheRuleDoesNotMapTakesItsDefaultValue()
    {
        var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill-One','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'},"
            + "{'PrimaryKeyValue':'100002','EntryPrimaryKeyValue':'100021','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]}]"));
        // Each target's date defaults to GETDATE(), the user's date.
        DateTime today = ((DateTime)Program.Call("ITimeService", "GetUserDateTime", new JArray())).Date;
        Assert.Equal(new object[] { today, today }, result.TargetDataEntities.Select(t => t.DataEntity["Date"]));
    }

    [Fact]
    public void TheRulesFilterPolicyKeepsOutRowsThatFailItsCondition()
    {
        var error = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill-Qty','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]}]")));
        Assert.Contains("不符合下推条件，无法下推！", error.InnerException.Message);
    }

    [Fact]
    public void TheBillTypeMapStopsAPushToATargetTypeNoSourceTypeMayReach()
    {
        string args = "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill-BT','TargetBillTypeId':'{0}','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]}]";
        var error = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(args.Replace("{0}", "TBT_CLOSED"))));
        Assert.Contains("所选目标单据类型，不允许由本源单下推", error.InnerException.Message);
        var open = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(args.Replace("{0}", "TBT_OPEN")));
        Assert.Single(open.TargetDataEntities);
    }

    [Fact]
    public void TheDateServiceSetsTheDueDateWhileTheTaxPriceAttachmentAndTailPoliciesLeaveThisBillAsItIs()
    {
        DBUtils.Execute(ctx, "UPDATE T_TEST_BILL SET FDATE = '2026-01-10' WHERE FID = 100001");
        var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill-Svc','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]}]"));
        DynamicObject entry = ((DynamicObjectCollection)result.TargetDataEntities.Single().DataEntity["FEntity"]).Single();
        // The unit M1 stands for days in the service's custom units, and the row's term is its quantity.
        Assert.Equal(new DateTime(2026, 1, 15), entry["DueDate"]);
        Assert.Equal(5m, Convert.ToDecimal(entry["Qty"]));
    }

    [Fact]
    public void TheQuantityServiceConvertsARowsQuantityIntoItsBaseUnitOnTheRowsMaterialAndLeavesARowWithoutUnitAlone()
    {
        // Material 1700: a box (1711) holds 12 pieces (1712), the base unit; the second source row has no unit.
        DBUtils.Execute(ctx, "DELETE FROM T_BD_MATERIALUNITCONVERT WHERE FUNITCONVERTID = 1701; DELETE FROM T_BD_UNIT WHERE FUNITID IN (1711, 1712);"
            + " INSERT INTO T_BD_UNIT (FUNITID, FNUMBER) VALUES (1711, 'T17BOX'), (1712, 'T17PCS');"
            + " INSERT INTO T_BD_MATERIALUNITCONVERT (FUNITCONVERTID, FMATERIALID, FCURRENTUNITID, FCONVERTNUMERATOR, FCONVERTDENOMINATOR) VALUES (1701, 1700, 1711, 12, 1);"
            + " UPDATE T_TEST_UNITBILLENTRY SET FMATERIALID = 1700, FUNITID = 1711, FBASEUNITID = 1712 WHERE FENTRYID = 100011;"
            + " UPDATE T_TEST_UNITBILLENTRY SET FMATERIALID = 1700, FUNITID = 0, FBASEUNITID = 1712 WHERE FENTRYID = 100021");
        var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestUnitBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestUnitBill-BOS_TestTgtBill-Unit','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestUnitBill'},{'PrimaryKeyValue':'100002','EntryPrimaryKeyValue':'100021','EntryEntityKey':'FEntity','FormID':'BOS_TestUnitBill'}]}]"));
        var rows = ((DynamicObjectCollection)result.TargetDataEntities.Single().DataEntity["FEntity"]).ToDictionary(e => Convert.ToDecimal(e["Qty"]), e => e["BaseQty"]);
        Assert.Equal(60m, Convert.ToDecimal(rows[5m]));
        Assert.Equal(0m, Convert.ToDecimal(rows[3m]));
    }

    [Fact]
    public void TheTailPolicyMakesAMergedRowsAmountTheSourceRowsTotalWhileTheSystemSwitchIsOn()
    {
        // Both rows are of material 1700, merged into one target row: the quantities summed, the amount taken from the first row.
        DBUtils.Execute(ctx, "UPDATE T_TEST_UNITBILL SET FNOTE = '源单' WHERE FID IN (100001, 100002); UPDATE T_TEST_UNITBILLENTRY SET FMATERIALID = 1700, FAMOUNT = 3.33 WHERE FENTRYID = 100011;"
            + " UPDATE T_TEST_UNITBILLENTRY SET FMATERIALID = 1700, FAMOUNT = 2 WHERE FENTRYID = 100021; DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BF_SystemParameter';");
        Kingdee.BOS.Cache.IKCacheManager cache = Kingdee.BOS.Cache.KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        Func<decimal> push = () =>
        {
            cache.ClearRegion();
            var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
                "[{'SourceFormId':'BOS_TestUnitBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestUnitBill-BOS_TestTgtBill-Tail','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestUnitBill'},{'PrimaryKeyValue':'100002','EntryPrimaryKeyValue':'100021','EntryEntityKey':'FEntity','FormID':'BOS_TestUnitBill'}]}]"));
            DynamicObject row = ((DynamicObjectCollection)result.TargetDataEntities.Single().DataEntity["FEntity"]).Single();
            Assert.Equal(8m, Convert.ToDecimal(row["Qty"]));
            return Convert.ToDecimal(row["Amount"]);
        };
        try
        {
            Assert.Equal(3.33m, push());
            DBUtils.Execute(ctx, "INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BF_SystemParameter', 0, 0, 0,"
                + " '<BF_SystemParameter><FEnableTailDiff>true</FEnableTailDiff></BF_SystemParameter>')");
            Assert.Equal(5.33m, push());
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BF_SystemParameter'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void TheTaxServiceFillsEachRowsRateFromTheTaxRuleInForce()
    {
        // Rule 1802 (in force since two days ago, the latest of the rules in force) gives rate 1801 (13%); tax combinations are off.
        DBUtils.Execute(ctx, "DELETE FROM T_BD_TAXRATE WHERE FID = 1801; DELETE FROM T_BD_TAXRULE WHERE FID = 1802; DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'EnalbeTaxMixSystemParameter';"
            + " INSERT INTO T_BD_TAXRATE (FID, FNUMBER, FTAXRATE) VALUES (1801, 'T18VAT', 13); INSERT INTO T_BD_TAXRULE (FID, FDEFAULTTAXMIXID, FDEFAULTISTAXMIX, FSTARTDATE, FENDDATE,"
            + " FUSEORGID, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES (1802, 1801, 'BD_TaxRate', NOW() - INTERVAL '2 days', '2999-12-31', 0, 'C', 'A'); INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID,"
            + " FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('EnalbeTaxMixSystemParameter', -1, -1, 0, '<EnalbeTaxMixSystemParameter><ENABLEDTAXMIX>false</ENABLEDTAXMIX></EnalbeTaxMixSystemParameter>');"
            + " UPDATE T_TEST_UNITBILLENTRY SET FMATERIALID = 1700 WHERE FENTRYID = 100011");
        Kingdee.BOS.Cache.KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        try
        {
            var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
                "[{'SourceFormId':'BOS_TestUnitBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestUnitBill-BOS_TestTgtBill-Tax','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestUnitBill'}]}]"));
            Assert.Equal(13m, Convert.ToDecimal(((DynamicObjectCollection)result.TargetDataEntities.Single().DataEntity["FEntity"]).Single()["TaxRate"]));
        }
        finally
        {
            // The rule would be the latest in force for the tax service's own tests.
            DBUtils.Execute(ctx, "DELETE FROM T_BD_TAXRULE WHERE FID = 1802");
        }
    }

    [Fact]
    public void TheAttachmentPolicyListsTheSourceBillsOwnAttachmentsOnTheBillPushedFromIt()
    {
        // Bill 100001 has an attachment of its own and one on its row.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ATTACHMENT WHERE FID IN (1101, 1102); INSERT INTO T_BAS_ATTACHMENT (FID, FBILLTYPE, FINTERID, FENTRYINTERID, FENTRYKEY)"
            + " VALUES (1101, 'BOS_TestBill', '100001', '-1', ''), (1102, 'BOS_TestBill', '100001', '100011', 'FEntity')");
        var result = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill-Att','SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'},{'PrimaryKeyValue':'100002','EntryPrimaryKeyValue':'100021','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]}]"));
        var taken = result.TargetDataEntities.ToDictionary(t => Convert.ToDecimal(((DynamicObjectCollection)t.DataEntity["FEntity"]).Single()["Qty"]),
            t => (Kingdee.BOS.Core.Metadata.ConvertElement.ConvertTakeDataInfo)t.DataEntity["BOS_ConvertTakeDataInfo"]);
        // Both are listed on the bill pushed from 100001, the row's with the target row's key, each on the bill's head.
        Assert.Equal(new[] { "1101:FBillHead", "1102:FEntity" }, taken[5m].Attchments.Select(a => a.AttachmentId + ":" + a.TargetEntityKey).OrderBy(a => a));
        Assert.Empty(taken[3m].Attchments);
    }

    [Fact]
    public void TheRulesGroupingOrderPlugInAndBusinessServicePoliciesShapeThePushedBills()
    {
        string rows = "'SelectedRows':[{'PrimaryKeyValue':'100001','EntryPrimaryKeyValue':'100011','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'},{'PrimaryKeyValue':'100002','EntryPrimaryKeyValue':'100021','EntryEntityKey':'FEntity','FormID':'BOS_TestBill'}]";
        var merged = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill'," + rows + "}]"));
        Assert.Equal(2, ((DynamicObjectCollection)merged.TargetDataEntities.Single().DataEntity["FEntity"]).Count);
        var apart = (ConvertOperationResult)Program.Call("IConvertService", "PushByRuleKey", JArray.Parse(
            "[{'SourceFormId':'BOS_TestBill','TargetFormId':'BOS_TestTgtBill','RuleKey':'BOS_TestBill-BOS_TestTgtBill-One'," + rows + "}]"));
        Assert.Equal(new[] { "M1", "M2" }, apart.TargetDataEntities.Select(t => (string)((DynamicObjectCollection)t.DataEntity["FEntity"]).Single()["MaterialName"]).OrderBy(m => m));
        // The order policy sorts the source rows by quantity, so the bill from the smaller row comes first.
        Assert.Equal("M2", (string)((DynamicObjectCollection)apart.TargetDataEntities.First().DataEntity["FEntity"]).Single()["MaterialName"]);
        // The rule's Python plug-in, loaded by its plug-in policy, sets each bill's note after the links are made.
        Assert.All(apart.TargetDataEntities, t => Assert.Equal("脚本", (string)t.DataEntity["Note"]));
        // The rule's form business service (a formula) doubles each row's quantity.
        Assert.Equal(6m, Convert.ToDecimal(((DynamicObjectCollection)apart.TargetDataEntities.First().DataEntity["FEntity"]).Single()["Qty"]));
    }

    [Fact]
    public void BeforeDrawAndDrawFillAnOpenTargetBillThatAlreadyHasARowFromTheSelectedSourceRow()
    {
        // The arguments are made by their constructors: the rule by its id, the open bill as a document of the rule's target form.
        var args = JObject.Parse("{ConvertRule:'BOS_TestBill-BOS_TestTgtBill',TargetDataObject:{FEntity:[{MaterialName:'typed'}]}}");
        // Before the draw the target's link rows are read (from its link entity, not its entry) for the filter of the source rows.
        args["ConvertFilter"] = ((Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.ConvertBeforeDrawResult)Program.Call("IConvertService", "BeforeDraw", new JArray(args))).FilterClauseWihtKey;
        args["SelectedRows"] = JArray.Parse("[{PrimaryKeyValue:'100001',EntryPrimaryKeyValue:'100011',EntryEntityKey:'FEntity',FormID:'BOS_TestBill'}]");
        var result = (ConvertOperationResult)Program.Call("IConvertService", "Draw", new JArray(args, null));
        Assert.Contains("M1", ((DynamicObjectCollection)result.TargetDataEntities.Single().DataEntity["FEntity"]).Select(e => (string)e["MaterialName"]));
    }
}
