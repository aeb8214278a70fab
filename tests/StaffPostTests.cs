using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.StaffPost;
using Newtonsoft.Json.Linq;
using Xunit;

// IStaffPostAboutService: staff, posts, report lines and the users of staff.
public class StaffPostTests
{
    private readonly Context ctx = Program.Start();

    public StaffPostTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_POST WHERE FPOSTID BETWEEN 9030 AND 9039; DELETE FROM T_BD_STAFF WHERE FSTAFFID BETWEEN 90301 AND 90309;"
            + " DELETE FROM T_ORG_POSTREPORTLINE WHERE FPOSTID BETWEEN 9030 AND 9039;"
            + " INSERT INTO T_ORG_POST VALUES (9031, 'P-T2', 1), (9032, 'P-T2', 2), (9033, 'BOSS', 1), (9034, 'OTHER', 2);"
            + " INSERT INTO T_ORG_POSTREPORTLINE (FPOSTID, FSUPERIORPOST, FREPORTTYPE) VALUES (9031, 9033, 'R1'), (9032, 9034, 'R1');"
            + " INSERT INTO T_BD_STAFF (FSTAFFID, FNUMBER, FPOSTID, FPERSONID, FFORBIDSTATUS) VALUES (90301, 'S1', 9033, 701, 'A'), (90302, 'S2', 9033, 702, 'B'),"
            + " (90303, 'S3', 9034, 703, 'A'), (90304, 'S4', 9031, 704, 'A')");
    }

    [Fact]
    public void SuperiorsAreTheEnabledStaffOnTheSuperiorPostsOfThePostInTheUserOrg()
    {
        var superiors = (List<StaffSuperior>)Program.Call("IStaffPostAboutService", "GetStaffSuperior", new JArray { "P-T2", 1 });
        var only = Assert.Single(superiors);
        Assert.Equal("S1", only.FStaffNumber);
        Assert.Equal("BOSS", only.FPostNumber);
    }

    [Fact]
    public void PersonsOfAPostIncludeDisabledStaff()
    {
        var persons = (ResultInfo<List<int>>)Program.Call("IStaffPostAboutService", "GetPersonByPostId", new JArray { 9033 });
        Assert.True(persons.Successful);
        persons.Result.Sort();
        Assert.Equal(new List<int> { 701, 702 }, persons.Result);
    }

    [Fact]
    public void UsersOfPersonsAreEveryUserLinkedToThem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID BETWEEN 90311 AND 90319;"
            + " INSERT INTO T_SEC_USER (FUSERID, FLINKOBJECT) VALUES (90311, 701), (90312, 701), (90313, 703), (90314, 704)");
        var users = (ResultInfo<List<long>>)Program.Call("IStaffPostAboutService", "GetUserIdByPersonId", new JArray { new JArray { 701, 703, 701 } });
        Assert.True(users.Successful, users.Message);
        users.Result.Sort();
        Assert.Equal(new List<long> { 90311, 90312, 90313 }, users.Result);
    }

    [Fact]
    public void UsersOfAPostAskedWithARoleCarryOnlyThatRole()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 90335; DELETE FROM T_SEC_USERORG WHERE FENTITYID = 90335; DELETE FROM T_SEC_USERROLEMAP WHERE FENTRYID IN (90335, 90336);"
            + " INSERT INTO T_BD_STAFF (FSTAFFID, FNUMBER, FPOSTID, FPERSONID, FFORBIDSTATUS, FUSEORGID) VALUES (90305, 'S5', 9035, 705, 'A', 1); INSERT INTO T_SEC_USER (FUSERID, FLINKOBJECT) VALUES (90335, 705);"
            + " INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (90335, 90335, 1); INSERT INTO T_SEC_USERROLEMAP (FENTRYID, FENTITYID, FROLEID) VALUES (90335, 90335, 11), (90336, 90335, 12)");
        var links = (ResultInfo<List<UserRoleLink>>)Program.Call("IStaffPostAboutService", "GetUserRoleByPostId", new JArray { 11, 9035 });
        Assert.Equal(11L, Assert.Single(Assert.Single(links.Result).RoleList).RoleId);
    }

    [Fact]
    public void UsersWithOrgDataFilterAreListed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_USERPERMISSFILTER WHERE FUSERID = 90321; INSERT INTO T_BOS_USERPERMISSFILTER (FUSERID) VALUES (90321)");
        Assert.Contains(90321L, (List<long>)Program.Call("IStaffPostAboutService", "GetExtUesrId", new JArray()));
    }

    [Fact]
    public void AnIntegrationLogRowRecordsTheUserAndTheOperationCutToItsColumns()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_POSTROLEPLOG WHERE FREGUSERNAME = 't90u'");
        Program.Call("IStaffPostAboutService", "SaveUpdateLog", new JArray("同步", "t90u", "ok", new string('x', 1200)));
        var row = DBUtils.ExecuteDynamicObject(ctx, "SELECT FUSERID, FOPERATENAME, FOPERATERESULT, FDESCRIPTION FROM T_BAS_POSTROLEPLOG WHERE FREGUSERNAME = 't90u'")[0];
        Assert.Equal(ctx.UserId, System.Convert.ToInt64(row["FUSERID"]));
        Assert.Equal("同步|ok|1000", row["FOPERATENAME"] + "|" + row["FOPERATERESULT"] + "|" + ((string)row["FDESCRIPTION"]).Length);
    }
}
