using System.Collections.Generic;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IFunctionService: the fields a formula refers to, read against the test bill's fields (tests/data/BOS_TestBill.sql).
public class FunctionServiceTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFormulasVariablesAreAddedOnceToTheFieldKeys()
    {
        string dir = Path.GetDirectoryName(new System.Uri(typeof(FunctionServiceTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
        var answer = (Dictionary<string, object>)Program.Call("IFunctionService", "GetReferenceFields", JArray.Parse("['BOS_TestBill','FQty * 2 + FNOTE',['FNote']]"));
        Assert.Equal(new List<string> { "FNote", "FQty" }, answer["fieldKeys"]);
        Assert.Empty((List<string>)((Dictionary<string, object>)Program.Call("IFunctionService", "GetReferenceFields", JArray.Parse("['BOS_TestBill',' ',null]")))["fieldKeys"]);
    }
}
