using System.Collections.Generic;
using System.Threading;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Automatic base-data allocation by a scheme and by a plan (root-mz 34, 36): each run, handed to the background-task service,
// goes through the scheme's rows and leaves its log (ORG_AutoAllocateLogInfo); a row whose filter scheme cannot be read is skipped and named there.
public class AutoAllocateTests
{
    private readonly Context ctx = Program.Start();

    public AutoAllocateTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO_L WHERE FID IN (SELECT FID FROM T_ORG_AUTOALLOCLOGINFO WHERE FSCHEMENUMBER IN ('S34', 'S36'));"
            + " DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FSCHEMENUMBER IN ('S34', 'S36');"
            + " DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID IN (8791, 8792); DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID IN (8791, 8792);"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER, FPARENTID, FFORBIDSTATUS, FDOCUMENTSTATUS) VALUES (8791, 'T34-A', 0, 'A', 'C'), (8792, 'T34-B', 0, 'A', 'C');"
            + " INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (8791, 2052, '甲'), (8792, 2052, '乙')");
    }

    // The run's log of the scheme, once the background task has written it.
    private string Log(string scheme)
    {
        string sql = "SELECT i.FRUNSTATUS || '|' || i.FSCHEMENAME || '|' || COALESCE(i.FPLANNUMBER || '/' || i.FPLANNAME, '-') || '|' || l.FREMARK FROM T_ORG_AUTOALLOCLOGINFO i"
            + " JOIN T_ORG_AUTOALLOCLOGINFO_L l ON l.FID = i.FID WHERE i.FSCHEMENUMBER = '" + scheme + "'";
        string log = null;
        for (int i = 0; i < 100 && (log = DBUtils.ExecuteScalar<string>(ctx, sql, null)) == null; i++)
        {
            Thread.Sleep(100);
        }
        return log;
    }

    [Fact]
    public void ASchemeRunsItsRowsInTheBackgroundAndLogsTheRun()
    {
        Program.Call("IOrganizationService", "ExcuteAutoAllocateSolution", JArray.Parse("[['ORG_AutoAllocInfo',{'FObjectTypeID':'BD_Department','FNumber':'S34','FLName':'方案34',"
            + "'AutoALLOCATINFO':[{'FAutoFilterID':'t34none','FCreateOrgID':8791,'FAllocateOrgID':8792}]}]]"));
        Assert.StartsWith("S|方案34|/|没有可以分配的数据", Log("S34"));
        Assert.Contains("filter id :t34none not exits and allocate name is 乙", Log("S34"));
    }

    [Fact]
    public void AScheduledPlanRunsItsEnabledSchemesUnderItsNumberAndName()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCATEPLAN WHERE FID = 8754; DELETE FROM T_ORG_AUTOALLOCATEPLAN_L WHERE FID = 8754; DELETE FROM T_ORG_AUTOALLOCPLANENTRY WHERE FID = 8754;"
            + " DELETE FROM T_ORG_AUTOALLOCINFO WHERE FID = 8755; DELETE FROM T_ORG_AUTOALLOCINFOENTRY WHERE FID = 8755;"
            + " INSERT INTO T_ORG_AUTOALLOCATEPLAN (FID, FNUMBER, FALLOCATECYCLE, FSTATUS) VALUES (8754, 'P36', 0, 'R'); INSERT INTO T_ORG_AUTOALLOCATEPLAN_L (FPKID, FID, FLOCALEID, FNAME) VALUES (87541, 8754, 2052, '计划36');"
            + " INSERT INTO T_ORG_AUTOALLOCPLANENTRY (FENTRYID, FID, FSEQBASEID, FCHECKBASEINFO) VALUES (87541, 8754, 'BD_Department', '1');"
            + " INSERT INTO T_ORG_AUTOALLOCINFO (FID, FOBJECTTYPEID, FNUMBER, FLNAME, FSCHEMESTATUS, FRUNSTATUS, FISINCLUDEPLANE) VALUES (8755, 'BD_Department', 'S36', '方案36', '0', 'R', '1');"
            + " INSERT INTO T_ORG_AUTOALLOCINFOENTRY (FENTRYID, FID, FAUTOFILTERID, FCREATEORGID, FALLOCATEORGID) VALUES (87551, 8755, 't36none', 8791, 8792)");
        Program.Call("OrganizationService", "Run", new JArray(new JObject { ["ScheduleId"] = "ORG_AUTOALLOCATEPLAN_8754" }));
        Assert.StartsWith("S|方案36|P36/计划36|没有可以分配的数据", Log("S36"));
    }

    // The program's allocate service whose Allocate operation, made as the service makes it, begins behind the licence check for the call the
    // job hands it, and drafts its copies through the draft service that begins behind it too (as in AllocateTests).
    public class AllocateBehind : AllocateService, IAllocateService
    {
        IOperationResult IAllocateService.Allocate(Context ctx, AllocateParameter p)
        {
            Assert.ThrowsAny<KDException>(() => Allocate(ctx, p));
            AbstractOprerationService op = Licence.Operation(ctx, "Allocate", InheritType.OrgType, p);
            op.GetType().GetProperty("AllocateTableName").SetValue(op, "T_ORG_BASEDATAALLOCATEENTRY");
            op.Initialize(p.BusinessInfo, p.OperationNumber);
            var copies = (List<DynamicObject>)op.GetType().GetMethod("GetAllocatedOfbs").Invoke(op, new object[] { new BusinessDataReader(ctx).Load(p.PkId.ToArray(), p.BusinessInfo.GetDynamicObjectType(), true) });
            op.GetType().GetMethod("CreateMasterIdField").Invoke(op, new object[] { p.BusinessInfo, ctx });
            return Licence.With(typeof(IDraftService), typeof(AllocateTests.DraftBehind), () => Licence.Behind(op, copies.ToArray()));
        }
    }

    // A plan's scheme row selects the departments of 8791 that its filter scheme reads; their allocation to 8792 stops at the licence from
    // the host. Behind the check the plan's run allocates its department there and logs it; a solution run after a second department is made
    // allocates only that one.
    [Fact]
    public void AReadableFilterSchemeSelectsTheOrgsRecordsWhichAreAllocatedToTheTargetOrgBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCATEPLAN WHERE FID = 8756; DELETE FROM T_ORG_AUTOALLOCPLANENTRY WHERE FID = 8756;"
            + " DELETE FROM T_ORG_AUTOALLOCINFO WHERE FID = 8757; DELETE FROM T_ORG_AUTOALLOCINFOENTRY WHERE FID = 8757; DELETE FROM T_BAS_FILTERSCHEME WHERE FSCHEMEID = 't36all';"
            + " DELETE FROM T_BD_DEPARTMENT WHERE FCREATEORGID = 8791; DELETE FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FSOURCEORGID = 8791;"
            + " DELETE FROM T_ORG_BDCTRLPOLICY WHERE FPOLICYID = 't36p'; DELETE FROM T_ORG_BDCTRLTORGENTRY WHERE FPOLICYID = 't36p'; DELETE FROM T_ORG_BDCTRLPROPENTRY WHERE FTARGETORGENTRYID = 't36p1';"
            + " DELETE FROM T_ORG_AUTOALLOCLOGINFO_L WHERE FID IN (SELECT FID FROM T_ORG_AUTOALLOCLOGINFO WHERE FSCHEMENUMBER IN ('S36B', 'S34B')); DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FSCHEMENUMBER IN ('S36B', 'S34B');"
            + " INSERT INTO T_ORG_AUTOALLOCATEPLAN (FID, FNUMBER, FALLOCATECYCLE, FSTATUS) VALUES (8756, 'P36B', 0, 'R');"
            + " INSERT INTO T_ORG_AUTOALLOCPLANENTRY (FENTRYID, FID, FSEQBASEID, FCHECKBASEINFO) VALUES (87561, 8756, 'BD_Department', '1');"
            + " INSERT INTO T_ORG_AUTOALLOCINFO (FID, FOBJECTTYPEID, FNUMBER, FLNAME, FSCHEMESTATUS, FRUNSTATUS, FISINCLUDEPLANE) VALUES (8757, 'BD_Department', 'S36B', '方案36B', '0', 'R', '1');"
            + " INSERT INTO T_ORG_AUTOALLOCINFOENTRY (FENTRYID, FID, FAUTOFILTERID, FCREATEORGID, FALLOCATEORGID) VALUES (87571, 8757, 't36all', 8791, 8792);"
            + " INSERT INTO T_BAS_FILTERSCHEME (FSCHEMEID, FFORMID, FSCHEME) VALUES ('t36all', 'BD_Department', '<SchemeEntity><FilterSetting>[]</FilterSetting></SchemeEntity>');"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FCREATEORGID, FUSEORGID, FDOCUMENTSTATUS) VALUES (87911, 'T36D', 87911, 8791, 8791, 'C');"
            + " INSERT INTO T_ORG_BDCTRLPOLICY (FPOLICYID, FBASEDATATYPEID, FCREATEORGID) VALUES ('t36p', 'BD_Department', 8791);"
            + " INSERT INTO T_ORG_BDCTRLTORGENTRY (FTARGETORGENTRYID, FPOLICYID, FTARGETORGID, FISFORBIDDEN) VALUES ('t36p1', 't36p', 8792, '0');"
            + " INSERT INTO T_ORG_BDCTRLPROPENTRY (FPROPENTRYID, FTARGETORGENTRYID, FKEY, FLOCKED) VALUES ('t36e1', 't36p1', 'FName', '0')");
        // The department's policies as the process keeps them (an earlier run may have kept none) are read again.
        Program.Call("OrganizationService", "ClearBDControlPolicyCache", new JArray(8791, "BD_Department"));
        var refused = Assert.ThrowsAny<System.Exception>(() => Program.Call("OrganizationService", "Run", new JArray(new JObject { ["ScheduleId"] = "ORG_AUTOALLOCATEPLAN_8756" })));
        Assert.Contains("licence does not allow the operation Allocate of BD_Department", refused.InnerException.Message);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BD_DEPARTMENT WHERE FUSEORGID = 8792", -1));

        string copies = "SELECT string_agg(e.FSOURCEID || '>' || d.FNUMBER || '@' || d.FUSEORGID, ';' ORDER BY e.FSOURCEID) FROM T_ORG_BASEDATAALLOCATEENTRY e JOIN T_BD_DEPARTMENT d ON d.FDEPTID::text = e.FDESTID"
            + " WHERE e.FFORMID = 'BD_Department' AND e.FSOURCEORGID = 8791 AND e.FDESTORGID = 8792";
        Licence.With(typeof(IAllocateService), typeof(AllocateBehind), () => Program.Call("OrganizationService", "Run", new JArray(new JObject { ["ScheduleId"] = "ORG_AUTOALLOCATEPLAN_8756" })));
        Assert.Equal("87911>T36D@8792", DBUtils.ExecuteScalar<string>(ctx, copies, null));
        Assert.StartsWith("S|方案36B|P36B/|一共分配1条，成功1条，失败0条", Log("S36B"));

        DBUtils.Execute(ctx, "INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FCREATEORGID, FUSEORGID, FDOCUMENTSTATUS) VALUES (87912, 'T34D', 87912, 8791, 8791, 'C')");
        // The solution runs in the background: its service stays the test's until the run has logged.
        Assert.StartsWith("S|方案34B|/|一共分配1条，成功1条，失败0条", Licence.With(typeof(IAllocateService), typeof(AllocateBehind), () =>
        {
            Program.Call("IOrganizationService", "ExcuteAutoAllocateSolution", JArray.Parse("[['ORG_AutoAllocInfo',"
                + "{'FObjectTypeID':'BD_Department','FNumber':'S34B','FLName':'方案34B','AutoALLOCATINFO':[{'FAutoFilterID':'t36all','FCreateOrgID':8791,'FAllocateOrgID':8792}]}]]"));
            return Log("S34B");
        }));
        Assert.Equal("87911>T36D@8792;87912>T34D@8792", DBUtils.ExecuteScalar<string>(ctx, copies, null));
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT WHERE FCREATEORGID = 8791; DELETE FROM T_ORG_BDCTRLPOLICY WHERE FPOLICYID = 't36p'; DELETE FROM T_ORG_BDCTRLTORGENTRY WHERE FPOLICYID = 't36p';"
            + " DELETE FROM T_ORG_BDCTRLPROPENTRY WHERE FTARGETORGENTRYID = 't36p1'");
        Program.Call("OrganizationService", "ClearBDControlPolicyCache", new JArray(8791, "BD_Department"));
    }
}
