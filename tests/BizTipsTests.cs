using System;
using System.Collections.Generic;
using Kingdee.BOS.BizTipsInfo;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IBizTipsInfosService's plain-row jobs as the host resolves and calls them, on T_BOS_BIZTIPS.
public class BizTipsTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void LastDateIsTheNewestModifyDate()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BIZTIPS WHERE FID IN ('t9b1', 't9b2');"
            + " INSERT INTO T_BOS_BIZTIPS (FID, FNUMBER, FMODIFYDATE) VALUES ('t9b1', 'T9B1', '2090-01-02 03:04:05'), ('t9b2', 'T9B2', '2089-01-01')");
        var last = (DateTime)Program.Call("IBizTipsInfosService", "GetBizTipsLastDate", new JArray(""));
        Assert.Equal(new DateTime(2090, 1, 2, 3, 4, 5), last);
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BIZTIPS WHERE FID IN ('t9b1', 't9b2')");
    }

    [Fact]
    public void FieldUpdateWritesBooleansAsFlagsByNumberAndRefusesNonIdentifiers()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BIZTIPS WHERE FID = 't9b3';"
            + " INSERT INTO T_BOS_BIZTIPS (FID, FNUMBER, FISUNHIT) VALUES ('t9b3', 'T9B3', '0')");
        var param = new JObject { ["Keys"] = new JArray("T9B3"), ["PropertyName"] = "FIsUnhit", ["DBType"] = (int)KDDbType.Boolean, ["Value"] = true };
        Assert.True((bool)Program.Call("IBizTipsInfosService", "UpdateBizTipsInfosField", new JArray("", param)));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FISUNHIT FROM T_BOS_BIZTIPS WHERE FID = 't9b3'", null));

        param["PropertyName"] = "FISUNHIT='0' --";
        Assert.False((bool)Program.Call("IBizTipsInfosService", "UpdateBizTipsInfosField", new JArray("", param)));
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BIZTIPS WHERE FID = 't9b3'");
    }

    [Fact]
    public void TipsAreReadWithoutTheUnhitOnesAndSavedThroughTheTipsForm()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BIZTIPS WHERE FID LIKE 't9b%'; DELETE FROM T_BOS_BIZTIPS_L WHERE FID LIKE 't9b%';"
            + " INSERT INTO T_BOS_BIZTIPS (FID, FNUMBER, FISUNHIT, FMODIFYDATE) VALUES ('t9b4', 'T9B4', '0', '2088-01-01'), ('t9b5', 'T9B5', '1', '2088-01-01');"
            + " INSERT INTO T_BOS_BIZTIPS_L (FPKID, FID, FLOCALEID, FDESCRIPTION) VALUES ('t9b4l', 't9b4', 2052, '提示')");
        var tips = (IDictionary<string, IBizTipsInfos>)Program.Call("IBizTipsInfosService", "GetBizTipsInfos", new JArray("", null));
        Assert.Equal("提示", ((KDBizTipsInfos)tips["T9B4"]).Description);
        Assert.False(tips.ContainsKey("T9B5"));

        var saved = (Dictionary<string, bool>)Program.Call("IBizTipsInfosService", "SaveBizTipsInfos", JArray.Parse("['',[{Id:'t9b6',Number:'T9B6',IsUnhit:true}]]"));
        Assert.True(saved["t9b6"]);
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FISUNHIT FROM T_BOS_BIZTIPS WHERE FID = 't9b6'", null));
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BIZTIPS WHERE FID LIKE 't9b%'; DELETE FROM T_BOS_BIZTIPS_L WHERE FID LIKE 't9b%'");
    }
}
