using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.Core.Warn.LlightApp;
using Newtonsoft.Json.Linq;
using Xunit;

// The light-app alert settings: chart row (IWarnAppSettingDetialService), fields (IWarnAppSettingFieldService) and detail styles (IWarnAppSetDetialStyleService).
public class WarnLightAppTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ChartSettingIsInsertedOnceThenUpdatedInPlace()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTINGDETIAL WHERE FLAPPSETID = 5501");
        var first = new JObject { ["LappsetId"] = 5501, ["GroupField"] = "FDeptId", ["SumFiled"] = "FAmount", ["Color"] = "red", ["CreateTime"] = "2026-01-02T03:04:05" };
        Assert.Equal(1, Program.Call("IWarnAppSettingDetialService", "AddGetWarnAppSettingDetial", new JArray(first)));
        var second = new JObject { ["LappsetId"] = 5501, ["GroupField"] = "FOrgId", ["SumFiled"] = "FQty", ["Color"] = "blue", ["CreateTime"] = "2026-02-02T00:00:00" };
        Assert.Equal(1, Program.Call("IWarnAppSettingDetialService", "AddGetWarnAppSettingDetial", new JArray(second)));

        DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT FDETIALID, FGROUPFIELD, FSUMFIELD, FCOLOR FROM T_BAS_WARNAPPSETTINGDETIAL WHERE FLAPPSETID = 5501").Tables[0];
        DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
        Assert.True(System.Convert.ToInt32(row["FDETIALID"]) > 0);
        Assert.Equal("FOrgId", row["FGROUPFIELD"]);
        Assert.Equal("FQty", row["FSUMFIELD"]);
        Assert.Equal("blue", row["FCOLOR"]);
    }

    [Fact]
    public void StyleListReplacesTheSettingsStylesWhileTheJsonFormAppends()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID IN (5502, 5503)");
        var old = new JArray(new JObject { ["id"] = "FOld", ["index"] = 1, ["fieldtype"] = 0, ["forecolor"] = "#000", ["variabletype"] = "v" });
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(old, 5502));
        var items = new JArray(
            new JObject { ["id"] = "FBillNo", ["index"] = 1, ["fieldtype"] = 2, ["forecolor"] = "#f00", ["variabletype"] = "field" },
            new JObject { ["id"] = "FDate", ["index"] = 2, ["fieldtype"] = 3, ["forecolor"] = "#0f0", ["variabletype"] = "field" });
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(items, 5502));
        Assert.Equal("{FBillNo},{FDate}", Fields(5502));

        string json = new JObject { ["variableitems"] = old }.ToString();
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(json, 5503));
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(json, 5503));
        Assert.Equal("{FOld},{FOld}", Fields(5503));
        Assert.Equal(3, DBUtils.ExecuteScalar<int>(ctx, "SELECT FFIELDTYPE FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID = 5502 AND FFIELD = '{FDate}'", 0));
    }

    [Fact]
    public void FieldListReplacesTheSettingsFieldsAndTheirNames()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTINGFIELD_L WHERE FID IN (SELECT FID FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 5504);"
            + " DELETE FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 5504");
        var service = (WarnAppSettingFieldService)Program.GetService("WarnAppSettingFieldService", ctx);
        int lcid = ctx.UserLocale.LCID;
        service.AddGetWarnAppSettingFiledList(ctx, new List<WarnAppSettingField> { new WarnAppSettingField { LappsetId = 5504, Field = "FOld", Name = new LocaleValue("旧", lcid) } });
        service.AddGetWarnAppSettingFiledList(ctx, new List<WarnAppSettingField> {
            new WarnAppSettingField { LappsetId = 5504, Field = "FBillNo", key = "k1", Butype = 1, Apptype = 2, Name = new LocaleValue("单据编号", lcid) },
            new WarnAppSettingField { LappsetId = 5504, Field = "FDate", key = "k2", Name = new LocaleValue("日期", lcid) } });

        DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT F.FFIELD, L.FNAME, L.FLOCALEID FROM T_BAS_WARNAPPSETTINGFIELD F"
            + " LEFT JOIN T_BAS_WARNAPPSETTINGFIELD_L L ON L.FID = F.FID WHERE F.FLAPPSETID = 5504 ORDER BY F.FFIELD").Tables[0];
        Assert.Equal(new[] { "FBillNo:单据编号", "FDate:日期" }, rows.Rows.Cast<DataRow>().Select(r => r["FFIELD"] + ":" + r["FNAME"]));
        Assert.Equal(lcid, System.Convert.ToInt32(rows.Rows[0]["FLOCALEID"]));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNAPPSETTINGFIELD_L WHERE FNAME = '旧'", -1));
    }

    private string Fields(int lappsetId)
    {
        DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT FFIELD FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID = " + lappsetId + " ORDER BY FNUMBERDISPLAY, FDETIALENTRYID").Tables[0];
        return string.Join(",", rows.Rows.Cast<DataRow>().Select(r => (string)r["FFIELD"]));
    }
}
