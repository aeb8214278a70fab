using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IOperatorService: operators on the posts that report directly to given posts.
public class OperatorTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void DirectSubOperatorsAreTheAuditedEnabledStaffOfPostsReportingInThatLine()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_STAFF WHERE FSTAFFID BETWEEN 90251 AND 90259; DELETE FROM T_BD_OPERATORENTRY WHERE FSTAFFID BETWEEN 90251 AND 90259;"
            + " DELETE FROM T_ORG_POSTREPORTLINE WHERE FSUPERIORPOST = 9020;"
            + " INSERT INTO T_ORG_POSTREPORTLINE (FPOSTID, FSUPERIORPOST, FREPORTTYPE) VALUES (9021, 9020, 'R1'), (9022, 9020, 'R2');"
            + " INSERT INTO T_BD_STAFF (FSTAFFID, FPOSTID, FEMPINFOID, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES (90251, 9021, 1, 'C', 'A'), (90252, 9021, 2, 'A', 'A'), (90253, 9021, 3, 'C', 'B'), (90254, 9022, 4, 'C', 'A');"
            + " INSERT INTO T_BD_OPERATORENTRY VALUES (90251, 90251), (90252, 90252), (90253, 90253), (90254, 90254)");
        Assert.Equal(new List<long> { 90251 }, Program.Call("IOperatorService", "GetDirectSubOperators", new JArray { "R1", new JArray { 9020 } }));
        Assert.Equal(new List<long> { 90254 }, Program.Call("IOperatorService", "GetDirectSubOperators", new JArray { "R2", new JArray { 9020 } }));
        Assert.Empty((List<long>)Program.Call("IOperatorService", "GetDirectSubOperators", new JArray { "R1", new JArray() }));
    }

    [Fact]
    public void AllSubOperatorsFollowTheReportLineDownEveryLevel()
    {
        // The non-SQL-Server branch's CONNECT BY, as the stand-in translates it; a post of another report type below the line is left out.
        DBUtils.Execute(ctx, "DELETE FROM T_BD_STAFF WHERE FSTAFFID BETWEEN 90261 AND 90269; DELETE FROM T_BD_OPERATORENTRY WHERE FSTAFFID BETWEEN 90261 AND 90269;"
            + " DELETE FROM T_ORG_POSTREPORTLINE WHERE FPOSTID BETWEEN 9061 AND 9069;"
            + " INSERT INTO T_ORG_POSTREPORTLINE (FPOSTID, FSUPERIORPOST, FREPORTTYPE) VALUES (9061, 9060, 'R1'), (9062, 9060, 'R1'), (9063, 9061, 'R1'), (9064, 9061, 'R2');"
            + " INSERT INTO T_BD_STAFF (FSTAFFID, FPOSTID, FEMPINFOID, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES (90261, 9061, 1, 'C', 'A'), (90262, 9062, 2, 'C', 'A'), (90263, 9063, 3, 'C', 'A'), (90264, 9064, 4, 'C', 'A');"
            + " INSERT INTO T_BD_OPERATORENTRY VALUES (90261, 90261), (90262, 90262), (90263, 90263), (90264, 90264)");
        var all = (List<long>)Program.Call("IOperatorService", "GetAllSubOperators", new JArray { "R1", new JArray { 9060 } });
        all.Sort();
        Assert.Equal(new List<long> { 90261, 90262, 90263 }, all);
    }
}
