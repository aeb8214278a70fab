using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Cvp;
using Kingdee.BOS.Core.DynamicForm;
using Newtonsoft.Json.Linq;
using Xunit;

// Base services as the host resolves and calls them: the user licence sync,
// phone encryption, field-encryption views and keys, the message queue, the tail-difference service, warm-up, the cloud's industry lists and paths.
public class BaseServicesTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void RegisteredUsersFindNoneInTheUnlicensedProductAndTheLicenceSiteIsUnreachable()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_REGUSERSYNCLOG");
        var synced = JObject.FromObject(Program.Call("UserService", "RegUserSyncByUserIds", JArray.Parse("[[1]]")));
        Assert.Equal(1, (int)synced["ErrorCode"]);
        var log = DBUtils.ExecuteDynamicObject(ctx, "SELECT FDESCRIPTION FROM T_SEC_REGUSERSYNCLOG WHERE FOPERATERESULT = '失败' ORDER BY FID");
        Assert.Equal(2, log.Count);
        Assert.Equal("The licence cloud is not reachable.", (string)log[0]["FDESCRIPTION"]);
        var e = Assert.Throws<TargetInvocationException>(() => Program.Call("UserService", "ResetUserLicInfo", new JArray("pi-13")));
        Assert.IsType<System.Net.WebException>(e.InnerException);
    }

    [Fact]
    public void AllocationSyncLeavesAFormWithoutAnOrganisationStrategyAlone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BD_UNIT'");
        new Kingdee.BOS.App.Core.BaseService.SyncAllocateInfo().UpdateAllocateTable(new object[] { 1L }, "BD_UNIT", ctx, System.DateTime.Now);
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BD_UNIT'", 0L));
    }

    [Fact]
    public void StoredPhonesAreEncryptedAndHashedFromTheirPlainValue()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 1401; INSERT INTO T_SEC_USER (FUSERID, FNAME, FPHONE) VALUES (1401, 'u14', '13900001401')");
        Assert.True((bool)JObject.FromObject(Program.Call("UserService", "SetPhoneEntry", new JArray()))["Successful"]);
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_SEC_USER WHERE FUSERID = 1401 AND FPHONE <> '13900001401'"
            + " AND FPHONE_SHA = encode(sha256('13900001401'::bytea), 'hex')", 0L));
    }

    [Fact]
    public void TheActivationViewListsVisibleKeysAndTheWhitelistedFieldsInUse()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CVPMJKI WHERE FID = 'k20'; DELETE FROM T_BOS_CVPWHITELIST; DELETE FROM T_BOS_CVPMJFORMSET WHERE FID = 'fs20';"
            + " INSERT INTO T_BOS_CVPMJKI (FID, FNAME, FISVISIBLE) VALUES ('k20', 'key 20', 1);"
            + " INSERT INTO T_BOS_CVPWHITELIST (FID, FOBJECTTYPEID, FFIELDKEY, FISENABLE) VALUES ('w20', 'SEC_User', 'FPhone', 1);"
            + " INSERT INTO T_BOS_CVPMJFORMSET (FID, FOBJECTTYPEID, FFIELDKEY, CVPKEYID, FISENABLE) VALUES ('fs20', 'SEC_User', 'FPhone', 'k20', 1)");
        var view = (CvpActivateView)Program.Call("ICvpService", "GetCvpActivateView", JArray.Parse("[{IsShowOnlyUsed:true}]"));
        Assert.Contains(view.CvpInfos, k => k.ID == "k20");
        var item = view.Forms.Single(f => f.FormId == "SEC_User").Items.Single();
        Assert.Equal("T_SEC_USER", item.TableName);
        Assert.True(item.IsActivate);
        // Activating a field builds its shadow table, logs its upgrade and saves its setting; encrypting the rows meets the refused key material.
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 2020; INSERT INTO T_SEC_USER (FUSERID, FNAME, FEMAIL) VALUES (2020, 'u20', 'u20@x.org');"
            + " DELETE FROM T_BOS_CVPUPGRADELOG WHERE FID = 'log20'; DELETE FROM T_BOS_CVPMJFORMSET WHERE FFIELDKEY = 'FEmail'");
        var done = (CvpActivateResult)Program.Call("ICvpService", "ProcessCvpActivate", JArray.Parse("[{IsCurrentFormFinished: true, Limit: 100, ActivateFieldItems: [{FormId: 'SEC_User',"
            + " EntityKey: 'FBillHead', FieldKey: 'FEmail', FieldName: 'FEMAIL', TableName: 'T_SEC_USER', FCvpKeyId: 'k20', IsActivate: true, IsLastBatch: true, IsNewLog: true, LogId: 'log20'}]}]"));
        Assert.True(done.Success);
        Assert.Contains("字段【】升级发生异常", done.Message);
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BOS_CVPPRIVATEFIELDRELATION R JOIN information_schema.columns C"
            + " ON C.table_name = lower(R.FCVPTABLENAME) AND C.column_name = 'femail' WHERE R.FTABLENAME = 'T_SEC_USER'", 0L));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BOS_CVPUPGRADELOG WHERE FID = 'log20' AND FOBJECTTYPEID = 'SEC_User'"
            + " AND FUPGRADESTATUS = 1 AND FFAILEDCOUNT > 0 AND FSUCCESSCOUNT = 0 AND FFINISHTIME IS NOT NULL", 0L));
        Assert.Equal("u20@x.org", DBUtils.ExecuteScalar<string>(ctx, "SELECT FEMAIL FROM T_SEC_USER WHERE FUSERID = 2020", null));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BOS_CVPMJFORMSET WHERE FOBJECTTYPEID = 'SEC_User' AND FFIELDKEY = 'FEmail'"
            + " AND CVPKEYID = 'k20' AND FISENABLE = 1 AND FCREATORID = " + ctx.UserId, 0L));
    }

    [Fact]
    public void AProviderWhoseKeyMaterialIsRefusedIsNotKeptButRefusedAgain()
    {
        var info = new CvpInfo { ID = "k20r" };
        Assert.Throws<System.NotSupportedException>(() => Kingdee.BOS.App.Core.CvpManage.CvpProviderFactory.Instance.CreateProvider(ctx, info));
        Assert.Throws<System.NotSupportedException>(() => Kingdee.BOS.App.Core.CvpManage.CvpProviderFactory.Instance.CreateProvider(ctx, info));
    }

    [Fact]
    public void AFieldsValueIsNotEncryptedWithoutTheDataProtectionProvider()
    {
        var e = Assert.Throws<TargetInvocationException>(() => Program.Call("ICvpService", "EnCvp", new JArray("k21", "hello")));
        Assert.Equal("No data protection provider is registered for this setting.", e.InnerException.Message);
    }

    [Fact]
    public void TailDifferencesAreNotCorrectedUnlessTheParameterSwitchesTheServiceOn()
    {
        var result = (IOperationResult)Program.Call("TailDiffService", "CorrectTailDiff", JArray.Parse("[0,[],'SEC_User']"));
        Assert.False(result.IsSuccess);
        Assert.StartsWith("需要在参数设置中启用尾差服务", result.OperateResult.Single().Message);
    }

    // The warm-up is switched on in the tests' App.config; it runs once a process, its login and report service unreachable.
    [Fact]
    public void WarmUpReadsTheRecentLoginsAndLoadsItsFormsWithoutItsWebSiteOrManagementCentre()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERLOGINSITUATION; INSERT INTO T_SEC_USERLOGINSITUATION (FUSERID, FDATETIME) VALUES (" + ctx.UserId + ", now())");
        string log = System.IO.Path.GetTempFileName();
        Kingdee.BOS.Log.Logger.LogFile = log;
        try
        {
            Program.Call("IApplicationInitializationService", "InitializeHtml5MainConsole", new JArray(ctx.DBId));
            Program.Call("IApplicationInitializationService", "Initialize", new JArray(ctx.DBId, "http://127.0.0.1:9/k3cloud/"));
            // The warm-up runs on a task of its own; the other tests' threads may end meanwhile, so its log is awaited.
            for (int i = 0; i < 600 && !System.IO.File.ReadAllText(log).Contains("Intialize Metadata End"); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }
        finally
        {
            Kingdee.BOS.Log.Logger.LogFile = null;
        }
        string text = System.IO.File.ReadAllText(log);
        Assert.Contains("Initialize Permission End", text);
        Assert.Contains("Intialize Metadata End", text);
        foreach (string form in new[] { "BOS_HtmlConsole", "BOS_HtmlConsoleMain", "BOS_HtmlConsoleMainFooter", "BOS_MainSystemMenuCard", "BOS_INFOFLOWLAYOUTPANEL_CARD",
            "Org_StartMultiOrg", "SEC_KDRoles", "WF_ProcManager", "BOS_BillUserParameter", "BOS_StandardFilter" })
        {
            Assert.DoesNotContain("formId:" + form + ",", text);
        }
    }

    [Fact]
    public void IndustryAndDomainListsAreLeftAsTheyAreWhenTheCloudIsUnreachable()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INDUSTRY WHERE FID = 5701; DELETE FROM T_BAS_DOMAIN WHERE FID = 5702;"
            + " INSERT INTO T_BAS_INDUSTRY (FID, FNUMBER, FSTAMP) VALUES (5701, 'I57', 3); INSERT INTO T_BAS_DOMAIN (FID, FNUMBER, FSTAMP) VALUES (5702, 'D57', 4)");
        Program.Call("IDomainIndustryDateService", "GetIndustryInfo", new JArray());
        Program.Call("IDomainIndustryDateService", "GetDomainInfo", new JArray());
        Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT (SELECT COUNT(*) FROM T_BAS_INDUSTRY WHERE FID = 5701) + (SELECT COUNT(*) FROM T_BAS_DOMAIN WHERE FID = 5702)", 0L));
    }

    [Fact]
    public void TheHostNameIsTheMachinesAndTheBinPathIsUnderTheApplicationsRootWithoutARequest()
    {
        Assert.Equal(System.Environment.MachineName, Program.Call("IPathService", "GetAppServerHostName", new JArray()));
        System.AppDomain.CurrentDomain.SetData(".appPath", "/srv/app/");
        try
        {
            Assert.Equal(System.IO.Path.Combine("/srv/app/", "Bin"), Program.Call("IPathService", "GetAppServerAssemblyPath", new JArray()));
        }
        finally
        {
            System.AppDomain.CurrentDomain.SetData(".appPath", null);
        }
    }

    [Fact]
    public void TheMessageQueueServerIsNotConnectedAndASendFindsItUnreachable()
    {
        Assert.False((bool)Program.Call("MessageQueueAsyncService", "IsConnectedMq", new JArray()));
        var e = Assert.Throws<TargetInvocationException>(() => Program.Call("MessageQueueAsyncService", "Send", JArray.Parse("[{DataInfo:'x',ServiceType:'a'}]")));
        Assert.Equal("The message queue server is not reachable.", e.InnerException.Message);
    }
}
