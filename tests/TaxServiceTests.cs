using System;
using Kingdee.BOS.App.Core.Globalization.Tax;
using Kingdee.BOS.Core.Globalization.Tax;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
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
        Assert.Equal(DateTime.MinValue, rule.EndDate);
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
}
