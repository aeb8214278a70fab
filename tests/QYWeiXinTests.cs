using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.WeiXin;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IQYWeiXinService: ERP users mapped to WeChat Work users of an account and its agents, and sends that WeChat Work (unreachable here) answers;
// EnterpriseWeChatService: the company-wide setting.
public class QYWeiXinTests
{
    private readonly Context ctx = Program.Start();

    private void Accounts()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WXOFFICIALCORP WHERE FDETAILID = 1201; DELETE FROM T_BAS_WXOFFICIALAGENT WHERE FENTRYID = 1201; DELETE FROM T_BAS_WXOFFICIALACC WHERE FID = 1201;"
            + " DELETE FROM T_BAS_WXUSERMAP WHERE FID BETWEEN 1201 AND 1209;"
            + " INSERT INTO T_BAS_WXOFFICIALACC (FID, FNUMBER, FNAME, FOFFICIALACCTYPE, FACCID, FSECRET) VALUES (1201, 'Q12', 'corp', '1', 'T12QY', 's');"
            + " INSERT INTO T_BAS_WXOFFICIALAGENT (FENTRYID, FID, FAGENTNAME, FAGENTID, FAGENTSECRET) VALUES (1201, 1201, 'approve', 5, 'as5');"
            + " INSERT INTO T_BAS_WXOFFICIALCORP (FDETAILID, FENTRYID, FCORPNAME, FCORPSECRET) VALUES (1201, 1201, 'g1', 'cs1');"
            + " INSERT INTO T_BAS_WXUSERMAP (FID, FACCID, FBUSSID, FOPENID, FUSERID) VALUES (1201, 'T12QY', '5', 'w1', 1201), (1202, 'T12QY', '6', 'w2', 1202), (1203, 'OTHER', '5', 'w3', 1201)");
    }

    private static JArray Args(params object[] args)
    {
        return new JArray(args.Select(a => JToken.FromObject(a)));
    }

    [Fact]
    public void UsersMapPerAgentOrPerAccountAndAllIsPassedThrough()
    {
        Accounts();
        Assert.Equal(new[] { "w1" }, (Program.Call("IQYWeiXinService", "GetQYWxUserFromUsers", Args(new[] { "1201", "1202" }, "T12QY", 5)) as System.Collections.Generic.List<string>).ToArray());
        Assert.Equal(new[] { "w1", "w2" }, (Program.Call("IQYWeiXinService", "GetQYWxUserFromUsers", Args(new[] { "1201", "1202" }, "T12QY")) as System.Collections.Generic.List<string>).OrderBy(s => s).ToArray());
        Assert.Equal(new[] { "@all" }, (Program.Call("IQYWeiXinService", "GetQYWxUserFromUsers", Args(new[] { "@all" }, "T12QY", 5)) as System.Collections.Generic.List<string>).ToArray());
    }

    [Fact]
    public void NewsToMappedUsersReachesWeChatWorkWhichIsUnreachable()
    {
        Accounts();
        var sent = JToken.FromObject(Program.Call("IQYWeiXinService", "SendNews", Args("pk12", "title", "text", "http://127.0.0.1/u", "", new[] { "1201" }, "T12QY", 5)));
        Assert.Equal(-1, (int)sent["Errcode"]);
        Assert.Contains("unreachable", (string)sent["Errmsg"]);

        var unmapped = JToken.FromObject(Program.Call("IQYWeiXinService", "SendNews", Args("pk12", "title", "text", "http://127.0.0.1/u", "", new[] { "1209" }, "T12QY", 5)));
        Assert.Equal("没有找到相关的接收人。", (string)unmapped["Errmsg"]);
    }

    [Fact]
    public void ANewsMessageIsLoggedWithWeChatWorksAnswer()
    {
        Accounts();
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_WXMESSAGELOGS WHERE FSOURCEID = 'src12'");
        var sent = JToken.FromObject(Program.Call("IQYWeiXinService", "SendNews",
            JArray.Parse("[{Title:'t12',Text:'c',MessageUrl:'http://127.0.0.1/u',Users:['1201'],AppId:'T12QY',AgentId:5,SourceType:'wx',SourceId:'src12'}]")));
        Assert.Equal(-1, (int)sent["Errcode"]);
        Assert.Equal("t12|5|-1|" + (string)sent["Errmsg"], DBUtils.ExecuteScalar<string>(ctx,
            "SELECT FTITLE || '|' || FAGENTID || '|' || FERRCODE || '|' || FERRMSG FROM T_MOB_WXMESSAGELOGS WHERE FSOURCEID = 'src12'", ""));
    }

    [Fact]
    public void CompanySettingIsReadFromItsJsonAndUnreadableJsonGivesNone()
    {
        var service = new EnterpriseWeChatService();
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_USERCONFIG WHERE FID = 4601");
        Assert.Null(service.GetWeChatConfig(ctx));
        DBUtils.Execute(ctx, "INSERT INTO T_MOB_USERCONFIG (FID, FUSERID, FKEY, FVALUE) VALUES (4601, -1, '3998387c-fa31-456a-bb9a-187e39d0b2e7', '{}')");
        Assert.NotNull(service.GetWeChatConfig(ctx));
        DBUtils.Execute(ctx, "UPDATE T_MOB_USERCONFIG SET FVALUE = 'not json' WHERE FID = 4601");
        Assert.Null(service.GetWeChatConfig(ctx));
    }
}
