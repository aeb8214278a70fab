using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Messages.XunTong;
using Kingdee.BOS.App.Core.WeiXin;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Objects.WeiXin;
using Newtonsoft.Json.Linq;
using Xunit;

// The message jobs that read the forms db/31_messageforms.sql ships.
public class MessageFormsTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void OnlyAnEnabledMobileConfigOfTheBillTypePushesIt()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_MOBILEFORMCONFIGENTRY WHERE FID IN (93101, 93102); DELETE FROM T_BAS_MOBILEFORMCONFIG WHERE FID IN (93101, 93102);"
            + " INSERT INTO T_BAS_MOBILEFORMCONFIG (FID, FBILLTYPE, FISUSEXUNTONG, FISUSEWEIXIN, FENTRYMARKID, FFORBIDSTATUS) VALUES"
            + " (93101, 'BOS_FilterScheme', true, false, 'FEntity', 'A'), (93102, 'BOS_NetworkCtrlObject', true, true, 'FEntity', 'B');"
            + " INSERT INTO T_BAS_MOBILEFORMCONFIGENTRY (FENTRYID, FID, FSEQ, FFIELDKEY, FISHEADFIELD) VALUES (93101, 93101, 1, 'FSchemeName', true)");
        var builder = new XunTongBillHtmlBuilder { Context = ctx };
        Assert.True(builder.CheckIsUseXunTong("BOS_FilterScheme"));
        Assert.False(builder.CheckIsUseWeiXin("BOS_FilterScheme"));
        // A forbidden config counts as none.
        Assert.False(new XunTongBillHtmlBuilder { Context = ctx }.CheckIsUseWeiXin("BOS_NetworkCtrlObject"));
    }

    [Fact]
    public void PublishedMenusAreTheActiveRowsOfTheAccountAndAgent()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_PUBLISHWXMENUDETAIL WHERE FID BETWEEN 93111 AND 93119;"
            + " INSERT INTO T_MOB_PUBLISHWXMENUDETAIL (FID, FOFFICIALACCOUNT, FAGENTID, FNAME, FURL, FSEQ, FSTATUS, FPARENTMENU) VALUES"
            + " (93111, 't31wx', 5, 'top', 'u1', 1, '1', ''), (93112, 't31wx', 5, 'sub', 'u2', 2, '1', '93111'),"
            + " (93113, 't31wx', 5, 'off', 'u3', 3, '0', ''), (93114, 't31wx', 6, 'other', 'u4', 4, '1', '')");
        var menus = WeiXinUtils.GetMenusFromDB(ctx, new WeiXinOfficialAccount { AppId = "t31wx", OfficialAccType = WeiXinOfficialAccountType.OA_QyWeiXin }, 5);
        WeiXinMenu sub;
        Assert.True(menus.Single(m => "sub".Equals(m["FName"])).TryParse(out sub));
        Assert.Equal(93111L, sub.ParentMenu);
        Assert.Equal(new[] { "sub", "top" }, menus.Select(m => (string)m["FName"]).OrderBy(n => n));
    }

    [Fact]
    public void APublicAccountsMenuIsReadBeforeTheMissingEnterpriseParametersStopIt()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FID = 93121; DELETE FROM T_MOB_PUBLISHKDWEIBOMENUDETAIL WHERE FID = 93121;"
            + " INSERT INTO T_BAS_PUBLICACCOUNT (FID, FACCOUNTID, FACCOUNTKEY, FACCOUNTKEYENCRP) VALUES (93121, 't31-acc', 'k', ' ');"
            + " INSERT INTO T_MOB_PUBLISHKDWEIBOMENUDETAIL (FID, FOFFICIALACCOUNT, FNAME, FURL, FSEQ, FSTATUS, FPARENTMENU, FAPPID) VALUES (93121, '93121', 'top', '%SERVERURL%x', 1, '1', '', 'app')");
        var result = (KDWeiXinResult)Program.Call("IKDWeiboMenuService", "CreateMenu", new JArray(93121, new JObject { ["%SERVERURL%"] = "http://localhost" }));
        Assert.Equal(-1, result.Resultcode);
        Assert.StartsWith("加载企业号参数错误", result.Message);
    }
}
