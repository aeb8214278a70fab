using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IOrganizationService on the organisation, relation, accounting-system and control-policy tables, as the host resolves and calls it.
public class OrganizationPolicyTests
{
    private readonly Context ctx = Program.Start();

    public OrganizationPolicyTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID BETWEEN 7600 AND 7699;"
            + " DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID BETWEEN 7600 AND 7699;"
            + " DELETE FROM T_SEC_USERORG WHERE FUSERID = 7690;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER, FDOCUMENTSTATUS, FFORBIDSTATUS, FORGFUNCTIONS, FTIMEZONE) VALUES"
            + " (7600, 'T76-A', 'C', 'A', '1,2', 231), (7601, 'T76-B', 'A', 'A', '1', 0), (7602, 'T76-C', 'C', 'B', '1', 0);"
            + " INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (7600, " + ctx.UserLocale.LCID + ", 'A'),"
            + " (7601, " + ctx.UserLocale.LCID + ", 'B'), (7602, " + ctx.UserLocale.LCID + ", 'C');"
            + " INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (76901, 7690, 7600), (76902, 7690, 7601), (76903, 7690, 7602)");
    }

    [Fact]
    public void AUserLogsInToItsAuditedEnabledOrganisationsWithTheirFunctions()
    {
        var orgs = (List<OrganizationInfo>)Program.Call("IOrganizationService", "GetUsedOrganizations", new JArray(7690));
        var org = Assert.Single(orgs);
        Assert.Equal(7600, org.ID);
        Assert.Equal(new List<long> { 1, 2 }, org.FunctionIds);
        // A user with no organisation has no default one.
        Assert.Null(Program.Call("IOrganizationService", "GetDefaultOrganizations", new JArray(7699)));
    }

    [Fact]
    public void AnOrganisationTakesItsOwnTimeZoneOrElseTheSystemOne()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_TIMEZONES WHERE FID = 231; INSERT INTO T_BD_TIMEZONES (FId, FNumber, FTimeOffset) VALUES (231, 'W5', -300)");
        var zone = (KDTimeZone)Program.Call("IOrganizationService", "GetOrgTimeZone", new JArray(7600));
        Assert.Equal(231, zone.Id);
        Assert.Same(ctx.SystemTimeZone, Program.Call("IOrganizationService", "GetOrgTimeZone", new JArray(7601)));
        // The organisation's clock is the database clock moved from the system zone to the organisation's.
        var system = (System.DateTime)Program.Call("ITimeService", "GetSystemDateTime", new JArray());
        var local = (System.DateTime)Program.Call("ITimeService", "GetOrgDateTime", new JArray(7600));
        Assert.InRange((system - ctx.SystemTimeZone.UtcOffset + System.TimeSpan.FromHours(-5) - local).TotalSeconds, -60, 60);
    }

    [Fact]
    public void BusinessRelationsAreReadForwardAndBackwardAndDefaultsAreFound()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_BIZRELATIONENTRY WHERE FBIZRELATIONID IN (7611, 7612); DELETE FROM T_ORG_BIZRELATION WHERE FBIZRELATIONID IN (7611, 7612);"
            + " INSERT INTO T_ORG_BIZRELATION (FBIZRELATIONID, FBRTYPEID, FORGID) VALUES (7611, 76, 7600), (7612, 76, 7601);"
            + " INSERT INTO T_ORG_BIZRELATIONENTRY (FBIZRELATIONID, FORGID, FRELATIONORGID, FISDEFAULT) VALUES (7611, 7600, 7601, '1'), (7612, 7600, 7602, '0')");
        Assert.Equal(new object[] { 7601L, 7602L }, (object[])Program.Call("IOrganizationService", "GetOrgByBizRelationship", new JArray(7600, 76, true, false)));
        Assert.Equal(new object[] { 7600L }, (object[])Program.Call("IOrganizationService", "GetOrgByBizRelationship", new JArray(7602, 76, false, false)));
        Assert.True((bool)Program.Call("IOrganizationService", "IsRepeatDefaultBrType", new JArray(0, 7600, new JArray(76))));
        Assert.False((bool)Program.Call("IOrganizationService", "IsRepeatDefaultBrType", new JArray(7611, 7600, new JArray(76))));
    }

    [Fact]
    public void TheDefaultCurrencyComesFromTheMainOrgsPolicyInTheDefaultAccountingSystem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_ACCOUNTSYSTEM; DELETE FROM T_ORG_ACCTSYSENTRY WHERE FENTRYID = 7621; DELETE FROM T_ORG_ACCTSYSDETAIL WHERE FENTRYID = 7621;"
            + " DELETE FROM T_FA_ACCTPOLICY WHERE FACCTPOLICYID = 7631; DELETE FROM T_FA_CARD WHERE FASSETORGID = 7600;"
            + " INSERT INTO T_ORG_ACCOUNTSYSTEM (FACCTSYSTEMID, FISDEFAULT, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES (7620, '1', 'C', 'A');"
            + " INSERT INTO T_ORG_ACCTSYSENTRY (FENTRYID, FACCTSYSTEMID, FMAINORGID, FACOUNTTYPE, FDEFACCTPOLICY) VALUES (7621, 7620, 7600, '1', 7631);"
            + " INSERT INTO T_ORG_ACCTSYSDETAIL (FENTRYID, FSUBORGID) VALUES (7621, 7601);"
            + " INSERT INTO T_FA_ACCTPOLICY (FACCTPOLICYID, FCURRENCYID, FRATETYPEID) VALUES (7631, 1, 4);"
            + " INSERT INTO T_FA_CARD (FASSETORGID, FASSETCURSTATUS) VALUES (7600, '4')");
        Assert.Equal(1L, (long)Program.Call("IOrganizationService", "GetDefCurrencyIDByBizOrgID", new JArray(7601)));
        Assert.Equal(0L, (long)Program.Call("IOrganizationService", "GetDefCurrencyIDByBizOrgID", new JArray(7602)));
        // A disposed card (status 4) is no asset; any other is.
        Assert.False((bool)Program.Call("IOrganizationService", "IsExistAssets", new JArray(7600)));
        DBUtils.Execute(ctx, "INSERT INTO T_FA_CARD (FASSETORGID, FASSETCURSTATUS) VALUES (7600, '1')");
        Assert.True((bool)Program.Call("IOrganizationService", "IsExistAssets", new JArray(7600)));
    }

    [Fact]
    public void AControlPolicyForbidsATargetOrgAndNamesItsCreateOrgs()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_BDCTRLPOLICY WHERE FPOLICYID = 't76p'; DELETE FROM T_ORG_BDCTRLTORGENTRY WHERE FPOLICYID = 't76p';"
            + " INSERT INTO T_ORG_BDCTRLPOLICY (FPOLICYID, FBASEDATATYPEID, FCREATEORGID) VALUES ('t76p', 'T76_BD', 7600);"
            + " INSERT INTO T_ORG_BDCTRLTORGENTRY (FTARGETORGENTRYID, FPOLICYID, FTARGETORGID, FISFORBIDDEN) VALUES ('t76e1', 't76p', 7601, '1'), ('t76e2', 't76p', 7602, '0')");
        Assert.True((bool)Program.Call("IOrganizationService", "IsBaseDataControlForbidden", new JArray("T76_BD", 7600, 7601)));
        Assert.False((bool)Program.Call("IOrganizationService", "IsBaseDataControlForbidden", new JArray("T76_BD", 7600, 7602)));
        Assert.Equal(new List<long> { 7600 }, (List<long>)Program.Call("IOrganizationService", "GetBDPolicyCreateOrg", new JArray("T76_BD")));
    }

    [Fact]
    public void APolicyLoadedThroughItsFormListsTheLockedAndUnlockedPropertiesOfATargetOrg()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_BDCTRLPOLICY WHERE FPOLICYID = 't76q'; DELETE FROM T_ORG_BDCTRLTORGENTRY WHERE FPOLICYID = 't76q'; DELETE FROM T_ORG_BDCTRLPROPENTRY WHERE FTARGETORGENTRYID = 't76q1';"
            + " INSERT INTO T_ORG_BDCTRLPOLICY (FPOLICYID, FBASEDATATYPEID, FCREATEORGID) VALUES ('t76q', 'BD_Department', 7600);"
            + " INSERT INTO T_ORG_BDCTRLTORGENTRY (FTARGETORGENTRYID, FPOLICYID, FTARGETORGID) VALUES ('t76q1', 't76q', 7601);"
            + " INSERT INTO T_ORG_BDCTRLPROPENTRY (FPROPENTRYID, FTARGETORGENTRYID, FKEY, FLOCKED) VALUES ('t76k1', 't76q1', 'FNumber', '1'), ('t76k2', 't76q1', 'FName', '0'), ('t76k3', 't76q1', 'FLevel', '1')");
        Assert.Equal(new List<string> { "FNumber" }, (List<string>)Program.Call("IOrganizationService", "GetBDCtrlLockFieldList", new JArray("BD_Department", 7600, 7601)));
        Assert.Equal(new HashSet<string> { "FName" }, (HashSet<string>)Program.Call("IOrganizationService", "GetBDCtrlUnLockFieldList", new JArray("BD_Department", 7600, 7601)));
        Assert.Empty((List<string>)Program.Call("IOrganizationService", "GetBDCtrlLockFieldList", new JArray("BD_Department", 7600, 7602)));
        Assert.Null(Program.Call("IOrganizationService", "GetBaseDataControlPolicy", new JArray(7601, "BD_Department")));
    }
}
