using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Globalization.Tax;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Globalization.Tax;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ITaxService: a tax rule bill as the view service loads it becomes the TaxRule that GetResult matches.
public class TaxServiceTests
{
    private static DynamicObject Determinant(string numberName, string number)
    {
        var type = new DynamicObjectType("Determinant");
        type.RegisterSimpleProperty(numberName, typeof(string));
        var obj = new DynamicObject(type);
        obj[numberName] = number;
        return obj;
    }

    [Fact]
    public void RuleBillBecomesATaxRuleWithItsGroupsAndConditions()
    {
        var condType = new DynamicObjectType("BD_TAXRULECONDITION");
        foreach (string name in new[] { "Determinants", "DeterminantsName", "Operators", "VALUERANGEKEY" })
        {
            condType.RegisterSimpleProperty(name, typeof(object));
        }
        var mixType = new DynamicObjectType("BD_TAXRULETAXMIX");
        mixType.RegisterSimpleProperty("TaxMixID_Id", typeof(object));
        var ruleType = new DynamicObjectType("BD_TAXRULE");
        foreach (string name in new[] { "Id", "DEFAULTTAXMIXID_Id", "StartDate", "EndDate", "UseOrgId_Id", "DEFAULTISTAXMIX", "RESULTFROMTYPE" })
        {
            ruleType.RegisterSimpleProperty(name, typeof(object));
        }
        ruleType.RegisterCollectionProperty("BD_TAXRULETAXMIX", mixType);
        ruleType.RegisterCollectionProperty("BD_TAXRULECONDITION", condType);

        var bill = new DynamicObject(ruleType);
        bill["Id"] = 330; bill["DEFAULTTAXMIXID_Id"] = 7; bill["StartDate"] = new DateTime(2026, 1, 1); bill["EndDate"] = null;
        bill["UseOrgId_Id"] = 1; bill["DEFAULTISTAXMIX"] = "bd_taxrate"; bill["RESULTFROMTYPE"] = "3";
        var mixes = (DynamicObjectCollection)bill["BD_TAXRULETAXMIX"];
        foreach (int id in new[] { 7, 8 })
        {
            var mix = new DynamicObject(mixType);
            mix["TaxMixID_Id"] = id;
            mixes.Add(mix);
        }
        var conditions = (DynamicObjectCollection)bill["BD_TAXRULECONDITION"];
        foreach (var c in new[] { new { kind = "JDXYSFL01_SYS", value = "JDXYS01_SYS", op = (object)"2" }, new { kind = "JDXYSFL04_SYS", value = "JDXYS06_SYS", op = (object)"x" }, new { kind = "JDXYSFL09_SYS", value = "JDXYS10_SYS", op = (object)"1" } })
        {
            var row = new DynamicObject(condType);
            row["Determinants"] = Determinant("FNumber", c.kind);
            row["DeterminantsName"] = Determinant("Number", c.value);
            row["Operators"] = c.op;
            row["VALUERANGEKEY"] = c.kind + "=" + c.value;
            conditions.Add(row);
        }

        TaxRule rule = new TaxService().ConvertToTaxRule(bill);
        Assert.Equal("330", rule.Id);
        Assert.Equal(DateTime.MaxValue, rule.EndDate);
        Assert.Equal(TaxType.TaxRate, rule.TaxType);
        Assert.Equal(ResultFromType.customer, rule.ResultFromType);
        Assert.Equal(new[] { "7", "8" }, rule.TaxMixIds);
        Assert.Equal(BusinessType.PurchaseBySales, rule.TaxRuleCondition.BusinessType);
        Assert.Equal((Operator)2, rule.TaxRuleCondition.BusinessTypeOperator);
        Assert.Equal(TransactionType.Import, rule.TaxRuleCondition.TransactionType);
        Assert.Equal(Operator.None, rule.TaxRuleCondition.TransactionTypeOperator);
        Assert.Equal("JDXYSFL04_SYS=JDXYS06_SYS", rule.TaxRuleCondition.TransactionTypeTypeValue);
        Assert.Null(rule.TaxRuleCondition.ProductTypeValue);
    }

    [Fact]
    public void TheAuditedRuleStartedLastGivesItsDefaultTaxRateAndNoRuleOfTheTypeFindsNone()
    {
        Context ctx = Program.Start();
        DBUtils.Execute(ctx, "DELETE FROM T_BD_TAXRULE WHERE FID IN (5601, 5602, 5603); DELETE FROM T_BD_TAXRULETAXMIX WHERE FID IN (5601, 5602, 5603); DELETE FROM T_BD_TAXRATE WHERE FID IN (5611, 5612);"
            + " INSERT INTO T_BD_TAXRATE (FID, FNUMBER, FNAME, FTAXRATE) VALUES (5611, 'SL13', '13%', 13), (5612, 'SL9', '9%', 9);"
            + " INSERT INTO T_BD_TAXRULE (FID, FDOCUMENTSTATUS, FFORBIDSTATUS, FUSEORGID, FSTARTDATE, FENDDATE, FDEFAULTISTAXMIX, FDEFAULTTAXMIXID, FRESULTFROMTYPE) VALUES"
            + " (5601, 'C', 'A', 1, '2020-01-01', '2099-12-31', 'BD_TaxRate', 5611, '0'), (5602, 'C', 'A', 1, '2024-01-01', '2099-12-31', 'BD_TaxRate', 5612, '0'),"
            + " (5603, 'A', 'A', 1, '2025-01-01', '2099-12-31', 'BD_TaxRate', 5611, '0');"
            + " INSERT INTO T_BD_TAXRULETAXMIX (FENTRYID, FID, FSEQ, FTAXMIXID) VALUES (56011, 5601, 1, 5611), (56021, 5602, 1, 5612), (56022, 5602, 2, 5611)");
        var found = (TaxRuleResult)Program.Call("ITaxService", "GetResult", JArray.Parse("[{TaxType:1,MainBusinessOrg:1}]"));
        Assert.True(found.IsFind);
        Assert.Equal(new[] { "5612", "5611" }, found.TaxMixIds);
        Assert.Equal(9m, System.Convert.ToDecimal(((DynamicObject)found.DefaultValue)["TaxRate"]));
        Assert.False(((TaxRuleResult)Program.Call("ITaxService", "GetResult", JArray.Parse("[{TaxType:2,MainBusinessOrg:1}]"))).IsFind);
    }
}
