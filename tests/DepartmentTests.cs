using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IDeptService: the sub-departments of departments, direct or all levels down, read from the department table.
public class DepartmentTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SubDepartmentsAreTheDirectOnesOrTheWholeTreeBelow()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID BETWEEN 4501 AND 4504;"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FPARENTID) VALUES (4501, 'T45A', 0), (4502, 'T45B', 4501), (4503, 'T45C', 4502), (4504, 'T45D', 0)");
        Assert.Equal(new List<long> { 4501, 4502 }, Program.Call("IDeptService", "GetDirectSubDepartments", JArray.Parse("[[4501]]")));
        var all = (List<long>)Program.Call("IDeptService", "GetAllSubDepartments", JArray.Parse("[[4501]]"));
        all.Sort();
        Assert.Equal(new List<long> { 4501, 4502, 4503 }, all);
        Assert.Empty((List<long>)Program.Call("IDeptService", "GetAllSubDepartments", JArray.Parse("[[]]")));
    }
}
