using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.WeiXin;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Objects.WeiXin;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserWeiXinService: WeChat accounts folded from their rows, user bindings read through their form, and menus, which WeChat (unreachable here) answers.
public class WeiXinTests
{
    private readonly Context ctx = Program.Start();

    private void Accounts()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WXOFFICIALCORP WHERE FDETAILID BETWEEN 3801 AND 3809; DELETE FROM T_BAS_WXOFFICIALAGENT WHERE FENTRYID BETWEEN 3801 AND 3809;"
            + " DELETE FROM T_BAS_WXOFFICIALACC WHERE FID BETWEEN 3801 AND 3809;"
            + " INSERT INTO T_BAS_WXOFFICIALACC (FID, FNUMBER, FNAME, FOFFICIALACCTYPE, FACCID, FSECRET, FUSEWEIXINFILE) VALUES"
            + " (3801, 'QY', 'corp', '1', 'T3QY', '', '1'), (3802, 'ST', 'std', '0', 'T3ST', '', '0'), (3803, 'IN', 'ind', 'Independent', 'T3IN', 's3', '0');"
            + " INSERT INTO T_BAS_WXOFFICIALAGENT (FENTRYID, FID, FAGENTNAME, FAGENTID, FAGENTSECRET) VALUES"
            + " (3801, 3801, 'approve', 5, NULL), (3802, 3801, 'no corp', 6, NULL), (3803, 3802, 'std app', 7, 'as7'), (3804, 3802, 'no secret', 8, NULL);"
            + " INSERT INTO T_BAS_WXOFFICIALCORP (FDETAILID, FENTRYID, FCORPNAME, FCORPSECRET) VALUES (3801, 3801, 'g1', 'cs1'), (3802, 3801, 'g2', 'cs2')");
    }

    [Fact]
    public void AccountsAreFoldedWithTheirAgentsAndCorps()
    {
        Accounts();
        var all = ((List<WeiXinOfficialAccount>)Program.Call("IUserWeiXinService", "GetWXOfficialAccounts", new JArray())).Where(a => a.AppId.StartsWith("T3")).ToList();
        Assert.Equal(3, all.Count);
        WeiXinOfficialAccount qy = all.Single(a => a.AppId == "T3QY");
        Assert.True(qy.UseWeiXinFile);
        Assert.Equal(new[] { "cs1", "cs2" }, qy.QyAgents.Select(g => g.Crops.Single().CorpSecret).OrderBy(s => s));
        Assert.Equal(5, qy.QyAgents[0].AgentId);
        Assert.Equal(WeiXinOfficialAccountType.Independent, all.Single(a => a.AppId == "T3IN").OfficialAccType);
        Assert.Equal("s3", all.Single(a => a.AppId == "T3IN").AppSecret);

        var std = (WeiXinQyAgent)Program.Call("IUserWeiXinService", "GetAgentSingle", new JArray("T3ST", 7));
        Assert.Equal("as7", std.AgentSecret);
        Assert.Equal("std app", Assert.Single(((WeiXinOfficialAccount)Program.Call("IUserWeiXinService", "GetWXOfficialAccountSingle", new JArray("T3ST"))).QyAgents).AgentName);
        Assert.Equal("g1", ((List<WeiXinQyCrop>)Program.Call("IUserWeiXinService", "GetCrops", new JArray("T3QY", 5)))[0].CropName);
        Assert.Null(Program.Call("IUserWeiXinService", "GetAgents", new JArray("T3QY", 9)));
    }

    [Fact]
    public void MenusAreRefusedForAMissingAgentAndFailWhileWeChatIsUnreachable()
    {
        Accounts();
        var service = (UserWeiXinService)Program.GetService("IUserWeiXinService", ctx);
        WeiXinOfficialAccount qy = service.GetWXOfficialAccountSingle(ctx, "T3QY");
        KDWeiXinResult missing = service.DeleteAllMenus(ctx, qy, 9);
        Assert.Equal(-1, missing.Resultcode);
        Assert.Contains("不存在ID为【9】的应用", missing.Message);
        KDWeiXinResult unreachable = service.DeleteAllMenus(ctx, qy, 5);
        Assert.Equal(-1, unreachable.Resultcode);
        Assert.Equal(-1, service.DeleteAllMenus(ctx, service.GetWXOfficialAccountSingle(ctx, "T3IN"), 0).Resultcode);
        Assert.Contains("不存在任何应用", service.DeleteAllMenus(ctx, new WeiXinOfficialAccount { Name = "empty", OfficialAccType = WeiXinOfficialAccountType.OA_QyWeiXin }, 5).Message);
    }

    [Fact]
    public void BindingsAreFoundEitherWayAndAreSavedAndDeletedThroughTheirFormBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WXUSERMAP WHERE FID = 4401 OR FACCID = 'T44'; INSERT INTO T_BAS_WXUSERMAP (FID, FACCID, FBUSSID, FOPENID, FUSERID) VALUES (4401, 'T44', '5', 'o44', 44)");
        // Bindings of an enterprise account (type 1), which keep its agent id.
        JArray Binding(string openId, string userId) => new JArray(new JObject { ["AppID"] = "T44", ["OpenID"] = openId, ["UserID"] = userId, ["AgentID"] = "5", ["OfficialAccType"] = 1 });
        Assert.Equal("44", Program.Call("IUserWeiXinService", "GetWXUserMapByOpenId", Binding("o44", null)));
        Assert.Equal("o44", Program.Call("IUserWeiXinService", "GetWXUserMapByUserId", Binding(null, "44")));
        Assert.Equal("", Program.Call("IUserWeiXinService", "GetWXUserMapByOpenId", Binding("", null)));
        System.Action Refused(string method, JArray binding) => () => Assert.Contains("licence", Assert.ThrowsAny<System.Exception>(() => Program.Call("IUserWeiXinService", method, binding)).InnerException.Message);
        // A new open id is bound anew, a bound one is bound to its new user.
        Licence.Behind(ctx, "BOS_WXUser", "Save", Refused("SaveWXUserMapping", Binding("o45", "45")), new Kingdee.BOS.App.Core.Save(ctx));
        Licence.Behind(ctx, "BOS_WXUser", "Save", Refused("SaveWXUserMapping", Binding("o44", "46")), new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("o44 46,o45 45", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FOPENID || ' ' || FUSERID, ',' ORDER BY FOPENID) FROM T_BAS_WXUSERMAP WHERE FACCID = 'T44'", null));
        Licence.Behind(ctx, "BOS_WXUser", "Delete", Refused("DeleteWXUserMapping", Binding("o44", "46")), Licence.Operation(ctx, "Delete"), 4401L);
        Assert.Equal("", Program.Call("IUserWeiXinService", "GetWXUserMapByOpenId", Binding("o44", null)));
        Assert.Equal("45", Program.Call("IUserWeiXinService", "GetWXUserMapByOpenId", Binding("o45", null)));
    }

    // A standard account's binding keeps no agent id: the form's unset text is saved empty, as its column's default.
    [Fact]
    public void AStandardAccountsBindingIsSavedWithoutAnAgentBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WXUSERMAP WHERE FACCID = 'T44S'");
        var binding = new JArray(new JObject { ["AppID"] = "T44S", ["OpenID"] = "o47", ["UserID"] = "47", ["AgentID"] = "5", ["OfficialAccType"] = 0 });
        Licence.Behind(ctx, "BOS_WXUser", "Save", () => Assert.ThrowsAny<System.Exception>(() => Program.Call("IUserWeiXinService", "SaveWXUserMapping", binding)), new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("o47 47 ''", DBUtils.ExecuteScalar<string>(ctx, "SELECT FOPENID || ' ' || FUSERID || ' ''' || FBUSSID || '''' FROM T_BAS_WXUSERMAP WHERE FACCID = 'T44S'", null));
    }
}
