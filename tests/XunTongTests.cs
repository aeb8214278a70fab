using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;

// IXunTongService and IYunZhiJiaAccessService as the host resolves and calls them, on the chat platform's tables.
public class XunTongTests
{
    private readonly Context ctx = Program.Start();

    private static JToken Call(string service, string method, params object[] args)
    {
        return JToken.FromObject(Program.Call(service, method, new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a)))));
    }

    [Fact]
    public void ReceiversAreMappedToTheirOpenIdsAndAPublicAccountWithoutUsersIsRefused()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_XTUSERMAP WHERE FID IN (2401, 2402); INSERT INTO T_SEC_XTUSERMAP (FID, FOPENID, FUSERID) VALUES (2401, 'x24a', 2401), (2402, 'x24b', 2402)");
        Assert.Equal(new[] { "x24a" }, Call("IXunTongService", "GetXTUserFromUsers", (object)new[] { "2401", "2409" }).ToObject<string[]>());

        var refused = Call("IXunTongService", "GetReceiveUsers", new[] { "PUSH_PUB_USERS" }, "XT-0024", false);
        Assert.False((bool)refused["IsSuccess"]);
        Assert.Equal("users is null", (string)refused["Msg"]);
        Assert.True((bool)Call("IXunTongService", "GetReceiveUsers", new[] { "PUSH_ALL_USERS" }, "XT-0024", true)["IsSuccess"]);
    }

    [Fact]
    public void FailedMessagesOfTheLastMonthWithFewerThanThreeRetriesAreListed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_YUNZHIJIAERRORLOGENTITY; DELETE FROM T_BAS_YUNZHIJIAERRORLOG;"
            + " INSERT INTO T_BAS_YUNZHIJIAERRORLOG (FID, FINTERFACETYPE, FDATETIME, FISSUCCESS) VALUES"
            + " (2411, '1', now() - interval '1 day', '0'), (2412, '1', now() - interval '40 day', '0'), (2413, '1', now(), '1'), (2414, '1', now(), '0');"
            + " INSERT INTO T_BAS_YUNZHIJIAERRORLOGENTITY (FENTITYID, FID) VALUES (2411, 2411), (2412, 2411), (2413, 2414), (2414, 2414), (2415, 2414)");
        Assert.Equal(new[] { 2411 }, Call("IXunTongService", "GetErrorLogList").Select(m => (int)m["id"]).ToArray());
    }

    [Fact]
    public void FlowsAreCompletedWithTheLightAppsTokenAndTheFailedCallIsLogged()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_YUNZHIJIAERRORLOG; DELETE FROM T_BAS_YUNZHIJIALOG; DELETE FROM T_BAS_LIGHTAPPS WHERE FAPPID = '10681';"
            + " INSERT INTO T_BAS_LIGHTAPPS (FID, FAPPID, FAPPSECRET) VALUES (2421, '10681', 's24')");
        var result = Call("IXunTongService", "ChangeAssignProcessToCompleted", new[] { "f24" }, "10681");
        Assert.False((bool)result["IsSuccess"]);
        Assert.Equal("acctoken is empty", (string)result["Msg"]);
        Assert.Equal(1L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_YUNZHIJIALOG WHERE FISSUCCESS = 0 AND FERRORINFO LIKE '%acctoken is empty%'"));
        Assert.Equal(1L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_YUNZHIJIAERRORLOG WHERE FISSUCCESS = '0' AND FMSGINFO LIKE '%f24%'"));
    }

    [Fact]
    public void LightAppsAreFoundByTheirNumericId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_LIGHTAPPS WHERE FAPPID IN ('2431', '2432'); INSERT INTO T_BAS_LIGHTAPPS (FID, FAPPID, FAPPSECRET) VALUES (2431, '2431', 's2431')");
        var found = Call("IYunZhiJiaAccessService", "GetLightAppInfo", "2431");
        Assert.True((bool)found["success"]);
        Assert.Equal("s2431", (string)found["data"]["AppSecret"]);
        Assert.Equal("appId:2432 not exist", (string)Call("IYunZhiJiaAccessService", "GetLightAppInfo", "2432")["error"]);
        Assert.Contains("轻应用ID不对", (string)Call("IYunZhiJiaAccessService", "GetLightAppInfo", "abc")["error"]);
    }

    [Fact]
    public void AUsersMapIsReplacedWhenItIsSavedAgainAndFoundByOpenId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_XTUSERMAP WHERE FUSERID = 2341 OR FOPENID LIKE 'o23%'");
        Program.Call("IYunZhiJiaService", "SaveUserMap", new JArray(new JObject { ["UserId"] = 2341, ["OpenId"] = "o23a", ["Phone"] = "13800000023" }));
        Program.Call("IYunZhiJiaService", "SaveUserMap", new JArray(new JObject { ["UserId"] = 2341, ["OpenId"] = "o23b", ["Phone"] = "13800000023" }));
        Assert.Equal(0, (int)Call("IYunZhiJiaService", "GetK3CloudUser", "o23a"));
        Assert.Equal(1L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_SEC_XTUSERMAP WHERE FUSERID = 2341 AND FOPENID = 'o23b' AND FPHONE_SHA <> ''"));
    }

    // The chat platform's parameters as a saved BOS_XunTongConfig row holds them (their save stops at the licence check), or none.
    private void Config(bool enabled)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_XunTongConfig'");
        if (enabled)
        {
            var form = (FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BOS_XunTongConfig", true);
            var config = new DynamicObject(form.BusinessInfo.GetDynamicObjectType());
            config["FEID"] = "e24";
            config["FEnabled"] = true;
            config["FDBID"] = ctx.DBId;
            config["FCloudServiceHost"] = "http://127.0.0.1:9/k3cloud";
            config["FMsgStatusServerUrl"] = "http://127.0.0.1:9/msgstatus";
            config["StartYZJUnifiedProc"] = true;
            string xml = new DcxmlSerializer(new DynamicObjectDcxmlBinder(form.BusinessInfo)) { NeedDBIgnore = false }.SerializeToString(config);
            DBUtils.Execute(ctx, "INSERT INTO T_BAS_SYSPARAMETER (FID, FPARAMETEROBJID, FPARAMETERS) VALUES ('t24', 'BOS_XunTongConfig', @X)",
                new List<SqlParam> { new SqlParam("@X", KDDbType.String, xml) });
        }
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
    }

    [Fact]
    public void ANoticeReachesThePushServerOnlyOnceTheTeamIsConfiguredAndSendingIsOn()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_YUNZHIJIAERRORLOG; DELETE FROM T_BAS_YUNZHIJIAERRLOGREC; DELETE FROM T_BAS_YUNZHIJIALOGRECEIVER WHERE FUSERID = 2441; DELETE FROM T_SEC_XTUSERMAP WHERE FID = 2441; INSERT INTO T_SEC_XTUSERMAP (FID, FOPENID, FUSERID) VALUES (2441, 'x24c', 2441)");
        var message = new JObject { ["Users"] = new JArray("2441"), ["Title"] = "t", ["Text"] = "hello", ["PubAcctCode"] = "XT-24", ["PubAcctKey"] = "k24" };
        try
        {
            Config(false);
            Assert.Contains("未启用云之家发送消息", (string)Call("IXunTongService", "AnsySendMessage", message)["Msg"]);
            var defaults = Call("IThirdPartySystemService", "GetMobileStandardsIntegrationConfig");
            Assert.False((bool)defaults["SendLightAppMsg"]);

            Config(true);
            Assert.Equal("e24", (string)Call("IYunZhiJiaService", "GetYunZhiJiaInfo")["EID"]);
            defaults = Call("IThirdPartySystemService", "GetMobileStandardsIntegrationConfig");
            Assert.True((bool)defaults["SendLightAppMsg"] && (bool)defaults["ResendLightAppMsg"]);
            Assert.Equal(7, (int)defaults["ResendLightAppMsgTimeLimit"]);
            var sent = Call("IXunTongService", "AnsySendMessage", message);
            Assert.False((bool)sent["IsSuccess"]);
            Assert.Contains("unreachable", (string)sent["Msg"]);
            // The failed send's receivers are logged with it.
            Assert.Equal("x24c", DBUtils.ExecuteScalar<string>(ctx, "SELECT r.FOPENID FROM T_BAS_YUNZHIJIAERRLOGREC r JOIN T_BAS_YUNZHIJIAERRORLOG l ON l.FID = r.FID WHERE r.FUSERID = 2441", ""));
            // With IsLogAllXTMessage on (tests/App.config) the send is logged in full with its receivers, though the reply has no body.
            Assert.Equal("x24c", DBUtils.ExecuteScalar<string>(ctx, "SELECT r.FOPENID FROM T_BAS_YUNZHIJIALOGRECEIVER r JOIN T_BAS_YUNZHIJIALOG l ON l.FID = r.FID WHERE r.FUSERID = 2441 AND l.FISSUCCESS = 0", ""));
        }
        finally
        {
            Config(false);
        }
    }

    // Both settings saves of the chat platform store its parameter row through its form, beginning behind the licence check.
    [Fact]
    public void TheTeamsSettingsAndItsLightAppPushAreStoredInThePlatformsParameterRow()
    {
        try
        {
            Config(false);
            Licence.Behind(ctx, "BOS_XunTongConfig", "Save", () => Assert.StartsWith("The licence does not allow the operation Save of BOS_XunTongConfig",
                (string)Call("IYunZhiJiaService", "SaveYZJConfig", new JObject { ["EID"] = "1001", ["IsConfig"] = true, ["IsSendMsg"] = true })["Message"]),
                new Kingdee.BOS.App.Core.SysParaSave(ctx) { ParameterObjId = "BOS_XunTongConfig" });
            JToken team = Call("IYunZhiJiaService", "GetYunZhiJiaInfo");
            Assert.Equal("1001", (string)team["EID"]);
            Assert.True((bool)team["IsSendMsg"]);
            Licence.Behind(ctx, "BOS_XunTongConfig", "Save", () => Assert.StartsWith("The licence does not allow the operation Save of BOS_XunTongConfig",
                (string)Call("IThirdPartySystemService", "SaveMobileStandardsIntegrationConfig", new JObject { ["SendLightAppMsg"] = true, ["ResendLightAppMsg"] = false, ["ResendLightAppMsgTimeLimit"] = 5 })["Message"]),
                new Kingdee.BOS.App.Core.SysParaSave(ctx) { ParameterObjId = "BOS_XunTongConfig" });
            JToken push = Call("IThirdPartySystemService", "GetMobileStandardsIntegrationConfig");
            Assert.Equal("True False 5", push["SendLightAppMsg"] + " " + push["ResendLightAppMsg"] + " " + push["ResendLightAppMsgTimeLimit"]);
            Assert.Equal("1001", (string)Call("IYunZhiJiaService", "GetYunZhiJiaInfo")["EID"]);
            Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_XunTongConfig'", 0));
        }
        finally
        {
            Config(false);
        }
    }

    [Fact]
    public void ABillTypeIsRegisteredWithTheFlowCentreOnlyWithAToken()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_YZJUNITPROFIELDENTRY WHERE FID = 2901; DELETE FROM T_MOB_YZJUNITPROBILLCONFIG_L WHERE FID = 2901; DELETE FROM T_MOB_YZJUNITPROBILLCONFIG WHERE FID = 2901;"
            + " DELETE FROM T_BAS_LIGHTAPPS WHERE FAPPID = '10681'; INSERT INTO T_BAS_LIGHTAPPS (FID, FAPPID, FAPPSECRET) VALUES (2902, '10681', 's29')");
        var bill = new JObject { ["BillFormId"] = "T29_BILL", ["BillName"] = "bill", ["FieldEntityInfos"] = new JArray(new JObject { ["FieldName"] = "amount", ["FieldType"] = "x" }) };
        try
        {
            Config(true);
            Assert.False((bool)Call("IYunZhiJiaService", "InitBillConfigMsg", bill)["Successful"]);
            bill["FieldEntityInfos"][0]["FieldType"] = "1";
            var registered = Call("IYunZhiJiaService", "InitBillConfigMsg", bill);
            Assert.False((bool)registered["Successful"]);
            Assert.Equal("acctoken is empty", (string)registered["Message"]);
        }
        finally
        {
            Config(false);
        }
    }

    [Fact]
    public void AMappedUserHasItsOpenIdByIdAndByPhone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 8251; DELETE FROM T_SEC_XTUSERMAP WHERE FUSERID = 8251;"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (8251, 'x51'); INSERT INTO T_SEC_XTUSERMAP (FID, FUSERID, FOPENID, FPHONE) VALUES (8251, 8251, 'open8251', '13900008251')");
        var maps = Call("IUserXunTongService", "GetUserMapByUserId", new List<long> { 8251, 8252 });
        Assert.Equal("open8251", (string)maps.Single()["OpenId"]);
        Assert.Equal("open8251", (string)Call("IUserXunTongService", "GetOpenId", "13900008251"));
        Assert.Equal(new[] { 8251 }, Call("IUserXunTongService", "GetXunTongUser", new List<string> { "open8251", "open8252" }).ToObject<int[]>());
        Assert.Equal(8251, (int)Call("IUserXunTongService", "GetXunTongUser", "open8251"));
    }

    [Fact]
    public void UsersAreImportedOnlyWithALicenceAndMeetingsGoToTheUnreachableMessageService()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 8253; DELETE FROM T_SEC_XTUSERMAP WHERE FUSERID = 8253;"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (8253, 'x53'); INSERT INTO T_SEC_XTUSERMAP (FID, FUSERID, FOPENID) VALUES (8253, 8253, 'open8253')");
        try
        {
            Config(false);
            Assert.Contains("许可文件", (string)Call("IUserXunTongService", "ImportUsers", new[] { 8253L }, false)["ErrorMsg"]);
            // Without the chat platform's settings there is no host for the meeting's link.
            Assert.False((bool)Call("IUserXunTongService", "SendMeetingToXTUser", "", "8253", "x53", "时间:10:00,地点:room 1,主题:budget,内容:review"));
            Config(true);
            // The message service logs its own failure; the notice counts as handed on.
            Assert.True((bool)Call("IUserXunTongService", "SendMeetingToXTUser", "", "8253", "x53", "时间:10:00,地点:room 1,主题:budget,内容:review"));
        }
        finally
        {
            Config(false);
        }
    }

    [Fact]
    public void TheAdministratorsUserOptionsDecideWhetherUserCountsAreSynced()
    {
        var info = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "Sec_UserOption")).BusinessInfo;
        foreach (bool noSync in new[] { true, false })
        {
            var option = new DynamicObject(info.GetDynamicObjectType());
            option["FNoSyncUserAmount"] = noSync;
            new Kingdee.BOS.App.Core.UserParameterService().Save(ctx, "SEC_User", Kingdee.BOS.Core.FormConst.AdministratorID,
                new DcxmlSerializer(new DynamicObjectDcxmlBinder(info)).SerializeToString(option), "UserParameter", false);
            new Kingdee.BOS.App.Core.UserParameterService().ClearCache(ctx, info, Kingdee.BOS.Core.FormConst.AdministratorID, "SEC_User");
            Assert.Equal(!noSync, (bool)Call("IUserXunTongService", "IsSyncUserAmount"));
        }
    }

    private void Configured(System.Action action)
    {
        try
        {
            Config(true);
            action();
        }
        finally
        {
            Config(false);
        }
    }

    [Fact]
    public void AToDoIsPushedOnlyOnceSendingIsOnAndThenStopsAtThePushServer()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_XTUSERMAP WHERE FID = 2201; INSERT INTO T_SEC_XTUSERMAP (FID, FOPENID, FUSERID) VALUES (2201, 'x22a', 2201)");
        var todo = new JObject { ["Users"] = new JArray("2201"), ["Title"] = "t", ["Text"] = "do it", ["Todo"] = 1, ["PubAcctCode"] = "XT-22", ["PubAcctKey"] = "k22" };
        Assert.Contains("未启用云之家发送消息", (string)Call("IXunTongService", "AnsyPushToDoMessage", todo)["Msg"]);
        Configured(() => Assert.Contains("unreachable", (string)Call("IXunTongService", "AnsyPushToDoMessage", todo)["Msg"]));
    }

    [Fact]
    public void AToDosStatusChangeStopsAtTheStatusServer()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_XTUSERMAP WHERE FID = 2301; INSERT INTO T_SEC_XTUSERMAP (FID, FOPENID, FUSERID) VALUES (2301, 'x23a', 2301);"
            + " DELETE FROM T_BAS_LIGHTAPPS WHERE FAPPID = '2331'; INSERT INTO T_BAS_LIGHTAPPS (FID, FAPPID, FAPPSECRET) VALUES (2331, '2331', 's23')");
        var status = new JObject { ["MsgIds"] = "m1,m2", ["Status"] = "1", ["Users"] = new JArray("2301"), ["AppId"] = "2331", ["PubAcctCode"] = "XT-23", ["PubAcctKey"] = "k23" };
        Configured(() =>
        {
            var changed = Call("IXunTongService", "AnsyChangeMsgStatus", status);
            Assert.False((bool)changed["IsSuccess"]);
            Assert.Contains("unreachable", (string)changed["Msg"]);
        });
    }

    [Fact]
    public void AToDosStateIsAskedOfTheMessageServerOnlyWithAConfig()
    {
        Assert.Equal("移动平台讯通集成参数没有配置", (string)Call("IXunTongService", "CheckMsgStatus", "tok", "1", "item1", "open1")["error"]);
        Configured(() => Assert.Contains("unreachable", (string)Call("IXunTongService", "CheckMsgStatus", "tok", "1", "item1", "open1")["error"]));
    }

    [Fact]
    public void ALoggedMessageIsResentThroughItsTypesPathAndAnUnknownTypeIsRefused()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_XTUSERMAP WHERE FID = 2801; INSERT INTO T_SEC_XTUSERMAP (FID, FOPENID, FUSERID) VALUES (2801, 'x28a', 2801)");
        Assert.Contains("无法序列化此消息体", (string)Call("IXunTongService", "XuntongRepeatSendMessage", new JObject { ["id"] = 2801, ["msgType"] = 99 })["Msg"]);
        var logged = new JObject { ["id"] = 2802, ["msgType"] = "SimpleText", ["msgBody"] = "{\"Users\":[\"2801\"],\"Text\":\"hi\",\"PubAcctCode\":\"XT-28\",\"PubAcctKey\":\"k28\"}" };
        Configured(() => Assert.Contains("unreachable", (string)Call("IXunTongService", "XuntongRepeatSendMessage", logged)["Msg"]));
    }

    [Fact]
    public void TheResendScheduleStopsItselfWhileSendingIsOffAndRunsWhileItIsOn()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '5960ab56a84b83'; INSERT INTO T_BAS_SCHEDULEINFO (FSCHEDULEID, FSTATUS) VALUES ('5960ab56a84b83', '0')");
        Program.Call("XunTongErrorLog", "Run", JArray.Parse("[{Id:'5960ab56a84b83'}]"));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '5960ab56a84b83'", null));
        DBUtils.Execute(ctx, "UPDATE T_BAS_SCHEDULEINFO SET FSTATUS = '0' WHERE FSCHEDULEID = '5960ab56a84b83'");
        Configured(() => Program.Call("XunTongErrorLog", "Run", JArray.Parse("[{Id:'5960ab56a84b83'}]")));
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '5960ab56a84b83'", null));
    }

    [Fact]
    public void AResendOrRecheckThatFindsAnotherRunsFlagOfTodayLeavesItStanding()
    {
        string[] types = { "StaringCheckMSG", "CheckMsgInfo" };
        try
        {
            foreach (string type in types)
            {
                Program.Call("XunTongErrorLog", "SaveConfig", new JArray(type, true));
            }
            Program.Call("XunTongErrorLog", "RepeateXuntongSendMsg", new JArray());
            Program.Call("XunTongErrorLog", "CheckMsgInfo", new JArray());
            foreach (string type in types)
            {
                Assert.Contains("\"isStarting\":true", new Kingdee.BOS.App.Core.UserParameterService().Load(ctx, type, -1, "UserParameter"));
            }
        }
        finally
        {
            foreach (string type in types)
            {
                Program.Call("XunTongErrorLog", "SaveConfig", new JArray(type, false));
            }
        }
    }
}
