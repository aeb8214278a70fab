using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Automatic allocation of base data (IOrganizationService, UpdateAllocatedDataService) on departments, as the host calls it.
public class OrganizationAllocationTests
{
    private readonly Context ctx = Program.Start();

    public OrganizationAllocationTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT_L WHERE FDEPTID IN (8701, 8702); DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID IN (8701, 8702, 8703);"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FCREATEORGID, FUSEORGID) VALUES (8701, 'D87', 8701, 1, 1), (8702, 'D87-OLD', 8701, 1, 8790);"
            + " INSERT INTO T_BD_DEPARTMENT_L (FDEPTID, FLOCALEID, FNAME) VALUES (8701, 2052, '研发'), (8702, 2052, '旧名');"
            + " DELETE FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FENTRYID IN ('t87', 't88');"
            + " INSERT INTO T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FTABLENAME, FHEADSOURCEID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID, FALLOCATEID)"
            + " VALUES ('t87', 'BD_Department', 'T_BD_DEPARTMENT', '8701', '8701', '8702', 1, 8790, 'X')");
    }

    [Fact]
    public void ThePlansCycleBecomesItsScheduleAndAPlanWithoutCycleSchedulesNothing()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCATEPLAN WHERE FID IN (8750, 8751); DELETE FROM T_BAS_ALLOCATECPLANCYCLE WHERE FID = 8760; DELETE FROM T_BAS_ALLOCATECPLANCYCLEDAY WHERE FID = 8760;"
            + " DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID LIKE 'ORG_AUTOALLOCATEPLAN_875%';"
            + " INSERT INTO T_ORG_AUTOALLOCATEPLAN (FID, FALLOCATECYCLE, FSTATUS) VALUES (8750, 8760, 'R'), (8751, 0, 'R');"
            + " INSERT INTO T_BAS_ALLOCATECPLANCYCLE (FID, FUNIT, FBEGINTIME, FENDTIME, FEXECUTETIME) VALUES (8760, '1', '2026-01-01', '2099-01-01', '2026-01-01 02:00');"
            + " INSERT INTO T_BAS_ALLOCATECPLANCYCLEDAY (FENTRYID, FID, FDAY) VALUES (87601, 8760, 3)");
        Program.Call("IOrganizationService", "StartAutoAllocatePlan", new JArray(8750));
        Program.Call("IOrganizationService", "StartAutoAllocatePlan", new JArray(8750));
        Program.Call("IOrganizationService", "StartAutoAllocatePlan", new JArray(8751));
        Assert.Equal("3|1", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FEXECUTEINTERVAL || '|' || FEXECUTEINTERVALUNIT, ',') FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID LIKE 'ORG_AUTOALLOCATEPLAN_875%'", null));
        Assert.Equal("Kingdee.BOS.App.Core.OrganizationService,Kingdee.BOS.App.Core",
            DBUtils.ExecuteScalar<string>(ctx, "SELECT FSCHEDULECLASS FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID = 'ORG_AUTOALLOCATEPLAN_8750'", null));
    }

    [Fact]
    public void AStoppedPlanLeavesNoSchedule()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCATEPLAN WHERE FID = 8756; DELETE FROM T_BAS_ALLOCATECPLANCYCLE WHERE FID = 8766; DELETE FROM T_BAS_ALLOCATECPLANCYCLEDAY WHERE FID = 8766;"
            + " INSERT INTO T_ORG_AUTOALLOCATEPLAN (FID, FALLOCATECYCLE, FSTATUS) VALUES (8756, 8766, 'R');"
            + " INSERT INTO T_BAS_ALLOCATECPLANCYCLE (FID, FUNIT, FBEGINTIME, FENDTIME, FEXECUTETIME) VALUES (8766, '1', '2026-01-01', '2099-01-01', '2026-01-01 02:00');"
            + " INSERT INTO T_BAS_ALLOCATECPLANCYCLEDAY (FENTRYID, FID, FDAY) VALUES (87661, 8766, 2)");
        Program.Call("IOrganizationService", "StartAutoAllocatePlan", new JArray(8756));
        Program.Call("IOrganizationService", "StopAutoAllocatePlan", new JArray(8756));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT (SELECT COUNT(*) FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'ORG_AUTOALLOCATEPLAN_8756')"
            + " + (SELECT COUNT(*) FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID = 'ORG_AUTOALLOCATEPLAN_8756')", -1L));
    }

    [Fact]
    public void TheScheduledPlanLoadsItsBaseDataSequenceAndRunsWithoutSchemes()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCATEPLAN WHERE FID = 8752; DELETE FROM T_ORG_AUTOALLOCPLANENTRY WHERE FID = 8752; DELETE FROM T_ORG_AUTOALLOCINFO WHERE FID = 8753;"
            + " DELETE FROM T_BAS_ALLOCATECPLANCYCLE WHERE FID = 8761; DELETE FROM T_BAS_ALLOCATECPLANCYCLEDAY WHERE FID = 8761;"
            + " INSERT INTO T_ORG_AUTOALLOCATEPLAN (FID, FALLOCATECYCLE, FSTATUS) VALUES (8752, 8761, 'R');"
            + " INSERT INTO T_ORG_AUTOALLOCPLANENTRY (FENTRYID, FID, FSEQBASEID, FCHECKBASEINFO) VALUES (87521, 8752, 'BD_Department', '1');"
            + " INSERT INTO T_ORG_AUTOALLOCINFO (FID, FOBJECTTYPEID, FSCHEMESTATUS, FRUNSTATUS, FISINCLUDEPLANE) VALUES (8753, 'BD_Department', '1', 'R', '1');"
            + " INSERT INTO T_BAS_ALLOCATECPLANCYCLE (FID, FUNIT, FBEGINTIME, FENDTIME, FEXECUTETIME) VALUES (8761, '1', '2026-01-01', '2099-01-01', '2026-01-01 02:00');"
            + " INSERT INTO T_BAS_ALLOCATECPLANCYCLEDAY (FENTRYID, FID, FDAY) VALUES (87611, 8761, 1)");
        Program.Call("IOrganizationService", "StartAutoAllocatePlan", new JArray(8752));
        // The scheme is disabled, so the plan's one checked base data finds nothing to allocate.
        Assert.Null(Record.Exception(() => Program.Call("OrganizationService", "Run", new JArray(new JObject { ["ScheduleId"] = "ORG_AUTOALLOCATEPLAN_8752" }))));
    }

    [Fact]
    public void PendingAllocatedCopiesTakeTheSourcesValuesAndAreMarkedDone()
    {
        Assert.True((bool)Program.Call("IOrganizationService", "HasNeedSyncAllocateData", new JArray(new JArray("8701"), "BD_Department", true)));
        Assert.False((bool)Program.Call("IOrganizationService", "HasNeedSyncAllocateData", new JArray(new JArray("8709"), "BD_Department", true)));

        DBUtils.Execute(ctx, "UPDATE T_ORG_BASEDATAALLOCATEENTRY SET FALLOCATEID = ' ' WHERE FALLOCATEID IN ('X', 'Y') AND FENTRYID <> 't87'");
        Program.Call("UpdateAllocatedDataService", "Run", new JArray(new JObject { ["ScheduleId"] = "t87" }));
        Assert.Equal("D87|研发|C", DBUtils.ExecuteScalar<string>(ctx, "SELECT d.FNUMBER || '|' || l.FNAME || '|' || e.FALLOCATEID FROM T_BD_DEPARTMENT d"
            + " JOIN T_BD_DEPARTMENT_L l ON l.FDEPTID = d.FDEPTID JOIN T_ORG_BASEDATAALLOCATEENTRY e ON e.FDESTID = '8702' WHERE d.FDEPTID = 8702", null));
    }

    [Fact]
    public void APendingCopyWhoseSourceIsGoneLeavesTheOthersOfItsBatchToBeDone()
    {
        DBUtils.Execute(ctx, "UPDATE T_ORG_BASEDATAALLOCATEENTRY SET FALLOCATEID = ' ' WHERE FALLOCATEID IN ('X', 'Y') AND FENTRYID <> 't87';"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FCREATEORGID, FUSEORGID) VALUES (8703, 'D87-GONE', 8709, 1, 8790);"
            + " INSERT INTO T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FTABLENAME, FHEADSOURCEID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID, FALLOCATEID)"
            + " VALUES ('t88', 'BD_Department', 'T_BD_DEPARTMENT', '8709', '8709', '8703', 1, 8790, 'X')");
        Program.Call("UpdateAllocatedDataService", "Run", new JArray(new JObject { ["ScheduleId"] = "t87" }));
        Assert.Equal("D87|C", DBUtils.ExecuteScalar<string>(ctx, "SELECT d.FNUMBER || '|' || e.FALLOCATEID FROM T_BD_DEPARTMENT d JOIN T_ORG_BASEDATAALLOCATEENTRY e ON e.FDESTID = '8702' WHERE d.FDEPTID = 8702", null));
    }

    [Fact]
    public void AnUnreadRunIsNoticedOnce()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FALLOCATEID = @U OR FID = 8770;"
            + " INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FRUNSTATUS, FALLOCATEID, FISNOTIFY, FSYNCTIME) VALUES (8770, 'F', @U, '0', now())",
            new List<SqlParam> { new SqlParam("@U", KDDbType.Int64, ctx.UserId) });
        Assert.StartsWith("数据同步出现问题", (string)Program.Call("IOrganizationService", "IsExistUnreadLog", new JArray()));
        Assert.Equal("", (string)Program.Call("IOrganizationService", "IsExistUnreadLog", new JArray()));
    }

    [Fact]
    public void TheCreateOrgsOfADepartmentAreTheOrganisations()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_BDCTRLPOLICY WHERE FBASEDATATYPEID = 'BD_Department'; DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID = 8790; DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 8790;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER, FPARENTID, FFORBIDSTATUS, FDOCUMENTSTATUS) VALUES (8790, 'T87-ORG', 0, 'A', 'C');"
            + " INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (8790, 2052, '分部')");
        var orgs = (DynamicObject[])Program.Call("IOrganizationService", "GetCreateOrg", new JArray("BD_Department", ""));
        Assert.Contains(orgs, o => (string)o["Number"] == "T87-ORG");
    }

    [Fact]
    public void PastedMaterialsAreCheckedForPolicyAndStatusInTheMainOrg()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_MATERIAL WHERE FMATERIALID IN (8801, 8802, 8803);"
            + " INSERT INTO T_BD_MATERIAL (FMATERIALID, FMASTERID, FNUMBER, FDOCUMENTSTATUS, FFORBIDSTATUS, FCREATEORGID, FUSEORGID) VALUES (8801, 8801, 'M87-1', 'C', 'A', 1, 1), (8802, 8802, 'M87-2', 'A', 'A', 1, 1), (8803, 8803, 'M87-3', 'A', 'B', 1, 1)");
        var own = JObject.FromObject(Program.Call("IOrganizationService", "NeedAllocateMaterial", JArray.Parse("[{'a':'M87-1','b':'M87-2'},1]")));
        Assert.Equal(new[] { "b" }, ((JObject)own["dicErrorMessages"]).Properties().Select(p => p.Name).ToArray());
        Assert.Contains("不是【已审核】", (string)own["dicErrorMessages"]["b"]);
        // A material both forbidden and not audited gets one message.
        var both = JObject.FromObject(Program.Call("IOrganizationService", "NeedAllocateMaterial", JArray.Parse("[{'c':'M87-3'},1]")));
        Assert.Contains("禁用", (string)both["dicErrorMessages"]["c"]);
        var other = JObject.FromObject(Program.Call("IOrganizationService", "NeedAllocateMaterial", JArray.Parse("[{'a':'M87-1'},8790]")));
        Assert.Contains("缺少分配到当前组织的基础资料控制策略", (string)other["dicErrorMessages"]["a"]);
    }
}
