using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IOrganizationService queries on T_ORG_ORGANIZATIONS, as the host resolves and calls them.
public class OrganizationTests
{
    private readonly Context ctx = Program.Start();

    public OrganizationTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID BETWEEN 7100 AND 7199;"
            + " DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID BETWEEN 7100 AND 7199;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER, FPARENTID, FFORBIDSTATUS) VALUES"
            + " (7100, 'T7-ROOT', 0, 'A'), (7101, 'T7-A', 7100, 'A'), (7102, 'T7-B', 7100, 'A'), (7103, 'T7-OFF', 7100, 'B'), (7104, 'T7-LEAF', 7101, 'A');"
            + " INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (7100, 2052, '总部'), (7100, 1033, 'Head office')");
    }

    [Fact]
    public void NumbersIdsAndNamesLookEachOtherUp()
    {
        Assert.Equal(7101L, (long)Program.Call("IOrganizationService", "GetOrgIdByNumber", new JArray("T7-A")));
        Assert.Equal(0L, (long)Program.Call("IOrganizationService", "GetOrgIdByNumber", new JArray("T7-NONE")));
        Assert.Equal("T7-B", (string)Program.Call("IOrganizationService", "GetOrgNumberById", new JArray(7102)));
        var name = (LocaleValue)Program.Call("IOrganizationService", "GetOrgNameById", new JArray(7100));
        Assert.Equal("总部", name[2052]);
        Assert.Equal("Head office", name[1033]);
    }

    [Fact]
    public void SubOrganizationsAreTheEnabledDirectChildren()
    {
        var subs = (List<long>)Program.Call("IOrganizationService", "GetSubOrgIds", new JArray(7100));
        Assert.Equal(new List<long> { 7101, 7102 }, subs);
        Assert.True((bool)Program.Call("IOrganizationService", "HasSubOrg", new JArray(7100)));
        // One enabled child is enough; an organisation with none has no sub-organisation.
        Assert.True((bool)Program.Call("IOrganizationService", "HasSubOrg", new JArray(7101)));
        Assert.False((bool)Program.Call("IOrganizationService", "HasSubOrg", new JArray(7104)));
    }

    [Fact]
    public void ForbiddenOrganizationsAreListed()
    {
        var ids = (List<long>)Program.Call("IOrganizationService", "GetForbidOrgIds", new JArray());
        Assert.Contains(7103L, ids);
        Assert.DoesNotContain(7102L, ids);
    }

    [Fact]
    public void AffiliationsAndOrganisationFunctionsAreReadThroughTheirForms()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AFFILIATION WHERE FAFFILIATIONID = 71; DELETE FROM T_ORG_AFFILIATIONENTRY WHERE FAFFILIATIONID = 71; DELETE FROM T_ORG_ORGFUNC WHERE FID IN (71, 72);"
            + " INSERT INTO T_ORG_AFFILIATION (FAFFILIATIONID) VALUES (71); INSERT INTO T_ORG_AFFILIATIONENTRY (FENTRYID, FAFFILIATIONID, FORGID, FPARENTORGID) VALUES (711, 71, 7101, 7100), (712, 71, 7104, 7101), (713, 71, 7102, 7100);"
            + " INSERT INTO T_ORG_ORGFUNC (FID, FNUMBER, FNAME) VALUES (71, 'T7F1', '销售'), (72, 'T7F2', '采购')");
        // An organisation and all its descendants in the affiliation, read through its referenced organisations.
        Assert.Equal(new long[] { 7100, 7101, 7102, 7104 }, ((List<long>)Program.Call("IOrganizationService", "GetOrgsInAffiliation", new JArray(7100, 71))).OrderBy(id => id));
        Assert.Empty((List<long>)Program.Call("IOrganizationService", "GetOrgsInAffiliation", new JArray(7103, 71)));
        var funcs = (List<Kingdee.BOS.BusinessEntity.Organizations.OrgFuncs>)Program.Call("IOrganizationService", "GetOrgFuncsInfo", new JArray());
        Assert.Contains(funcs, f => f.Number == "T7F2" && f.Name == "采购");
    }
}
