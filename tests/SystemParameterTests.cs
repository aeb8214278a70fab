using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ISystemParameterService reading stored parameters through their form, as the host resolves and calls it.
public class SystemParameterTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AnOrgWithoutItsOwnRowReadsTheGlobalOne()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        cache.ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES"
            + " ('BOS_PlatformConfig', 0, 0, 0, '<BOS_PlatformConfig><UploadWhiteList>all</UploadWhiteList></BOS_PlatformConfig>'),"
            + " ('BOS_PlatformConfig', 9101, 0, 0, '<BOS_PlatformConfig><UploadWhiteList>mine</UploadWhiteList></BOS_PlatformConfig>')");
        try
        {
            Assert.Equal("mine", Program.Call("ISystemParameterService", "GetParamter", new JArray(9101, 0, "BOS_PlatformConfig", "UploadWhiteList", 0)));
            var fallback = (DynamicObject)Program.Call("ISystemParameterService", "Load", new JArray(9102, 0, "BOS_PlatformConfig", 0, true));
            Assert.Equal("all", fallback["UploadWhiteList"]);
            Assert.Null(Program.Call("ISystemParameterService", "GetParamter", new JArray(9101, 0, "BOS_PlatformConfig", "NoSuchParameter", 0)));
            Assert.True((bool)Program.Call("ISystemParameterService", "IsParamterXMLExist", new JArray(9101, 0, "BOS_PlatformConfig", 0)));
            Assert.False((bool)Program.Call("ISystemParameterService", "IsParamterXMLExist", new JArray(9102, 0, "BOS_PlatformConfig", 0)));
            // The global row (org 0) is not an organisation's own.
            Assert.Equal(new List<string> { "9101" }, (List<string>)Program.Call("ISystemParameterService", "GetExistOrgIds", new JArray("BOS_PlatformConfig")));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void AUserSetsParametersForItsOwnOrgsAndForBooksOnlyInAccountingOnes()
    {
        // A form not under permission control: the user's organisations are its permitted ones.
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_OBJECTTYPEPERMISSION WHERE FOBJECTTYPEID = 'T67_Para'; INSERT INTO T_SEC_OBJECTTYPEPERMISSION (FOBJECTTYPEID, FPERMISSIONCONTROL) VALUES ('T67_Para', 0);"
            + " DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID IN (6701, 6702); INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER, FISACCOUNTORG) VALUES (6701, 'T67A', '1'), (6702, 'T67B', '0');"
            + " DELETE FROM T_SEC_USERORG WHERE FENTITYID IN (6711, 6712); INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (6711, " + ctx.UserId + ", 6701), (6712, " + ctx.UserId + ", 6702)");
        var all = (List<Kingdee.BOS.BusinessEntity.Organizations.Organization>)Program.Call("ISystemParameterService", "GetAllowUseOrgList", new JArray("T67_Para", false, null));
        Assert.Contains(all, o => o.Id == 6702);
        var books = (List<Kingdee.BOS.BusinessEntity.Organizations.Organization>)Program.Call("ISystemParameterService", "GetAllowUseOrgList", new JArray("T67_Para", true, null));
        Assert.Contains(books, o => o.Id == 6701);
        Assert.DoesNotContain(books, o => o.Id == 6702);
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERORG WHERE FENTITYID IN (6711, 6712)");
        // The enterprise mail parameter (BOS_EnterpriseEmail) saved with an address lacking '@' is read with no mail domain.
        string fields = string.Concat(System.Array.ConvertAll(new[] { "Email", "Otoken", "Osecret", "MicroBlogUrl", "CompanyNetworkID" },
            f => "<TextField><Id>" + f + "</Id><Key>" + f + "</Key><EntityKey>FBillHead</EntityKey><FieldName>F" + f + "</FieldName><PropertyName>" + f + "</PropertyName></TextField>"));
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'BOS_EnterpriseEmail'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_EnterpriseEmail', 200, 'BOS', '1', '1',"
            + " '<FormMetadata><Id>BOS_EnterpriseEmail</Id><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements><Form><Id>BOS_EnterpriseEmail</Id><Key>BOS_EnterpriseEmail</Key><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>"
            + "<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>" + fields + "</Elements></BusinessInfo></FormMetadata>');"
            + " DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_EnterpriseEmail'; INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS)"
            + " VALUES ('BOS_EnterpriseEmail', 0, 0, 0, '<BOS_EnterpriseEmail><Email>mail.example.com</Email><Otoken>t1</Otoken></BOS_EnterpriseEmail>')");
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        var mail = (Kingdee.BOS.Core.Metadata.SystemElement.EnterpriseMB)Program.Call("ISystemParameterService", "GetEnterpriseMBPara", new JArray());
        Assert.Equal("|t1", mail.Email + "|" + mail.TokenKey);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_EnterpriseEmail'");
    }

    // The program's parameter service whose Save begins behind the licence check, as the jobs hand each parameter object to it.
    public class SaveBehind : SystemParameterService
    {
        public override IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject obj, long orgId, long acctBookId, bool ignoreWarning, long acctpolicyId = 0, string operationNumber = "")
        {
            return Licence.Behind(ctx, info.GetForm().Id, "Save", () => Assert.ThrowsAny<KDException>(() => base.Save(ctx, info, obj, orgId, acctBookId, ignoreWarning, acctpolicyId, operationNumber)),
                new SysParaSave(ctx) { ParameterObjId = info.GetForm().Id, OrgId = orgId, AcctBookId = acctBookId, AcctpolicyID = acctpolicyId });
        }
    }

    // Behind the check (the saves of SaveBehind): an org's rows are copied to the other target orgs, and a new book takes the book-level
    // released parameters from the data centre's row (here the global one it falls back to).
    [Fact]
    public void CopiedOrgsAndANewBookTakeTheirParametersWhoseSaveTheLicenceRefusesFromTheHost()
    {
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig'; INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES"
            + " ('BOS_PlatformConfig', 9164, 0, 0, '<BOS_PlatformConfig><UploadWhiteList>src</UploadWhiteList></BOS_PlatformConfig>'),"
            + " ('BOS_PlatformConfig', 0, 0, 0, '<BOS_PlatformConfig><UploadWhiteList>tpl</UploadWhiteList></BOS_PlatformConfig>');"
            + " DELETE FROM T_BAS_RELEASEPARAMETER; INSERT INTO T_BAS_RELEASEPARAMETER (FID, FOBJECTTYPEID, FPUBCLASSID, FISACCTBOOK) VALUES ('t64r2', 'BAS_LightAnalyzeTest', 'BOS', '0')");
        Assert.True((bool)Program.Call("ISystemParameterService", "InitParametersByAcctBook", new JArray(9164, 9191)));
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_RELEASEPARAMETER (FID, FOBJECTTYPEID, FPUBCLASSID, FISACCTBOOK) VALUES ('t64r1', 'BOS_PlatformConfig', 'BOS', '1')");
        var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("ISystemParameterService", "InitParametersByAcctBook", new JArray(9164, 9191)));
        Assert.StartsWith("The licence does not allow the operation Save of BOS_PlatformConfig", e.InnerException.Message);
        e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("ISystemParameterService", "CopyTo", JArray.Parse("[9164,[9164,9165,9166]]")));
        Assert.StartsWith("The licence does not allow the operation Save of BOS_PlatformConfig", e.InnerException.Message);
        try
        {
            Licence.With(typeof(ISystemParameterService), typeof(SaveBehind), () => Program.Call("ISystemParameterService", "CopyTo", JArray.Parse("[9164,[9164,9165,9166]]")));
            Assert.True((bool)Licence.With(typeof(ISystemParameterService), typeof(SaveBehind), () => Program.Call("ISystemParameterService", "InitParametersByAcctBook", new JArray(9164, 9191))));
            Assert.Equal("0/0 tpl;9164/0 src;9164/9191 tpl;9165/0 src;9166/0 src", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FORGID || '/' || FACCTBOOKID || ' '"
                + " || substring(FPARAMETERS from '<UploadWhiteList>(.*)</UploadWhiteList>'), ';' ORDER BY FORGID, FACCTBOOKID) FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig'", null));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig'; DELETE FROM T_BAS_RELEASEPARAMETER");
            KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        }
    }
}
