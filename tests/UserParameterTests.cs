using Kingdee.BOS;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserParameterService's plain string path (save, load, load as XML, delete) on the PostgreSQL database of host/App.config.
public class UserParameterTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ASavedParameterIsLoadedWithoutItsRootReplacedOnTheNextSaveAndGoneAfterDelete()
    {
        var service = new UserParameterService();
        service.Delete(ctx, "t4_Param", 9406, "k1");
        service.Delete(ctx, "t4_Param", 9406, "k2");
        Assert.True(service.Save(ctx, "t4_Param", 9406, "<A>1</A>", "k1"));
        Assert.True(service.Save(ctx, "t4_Param", 9406, "<B>2</B>", "k2"));
        Assert.Equal("<A>1</A>", service.Load(ctx, "t4_Param", 9406, "k1"));
        Assert.Equal("<Root><B>2</B></Root>", service.LoadXml(ctx, "t4_Param", 9406, "k2"));

        // A second save replaces the row of its key and the cached value.
        Assert.True(service.Save(ctx, "t4_Param", 9406, "<A>3</A>", "k1"));
        Assert.Equal("<A>3</A>", service.Load(ctx, "t4_Param", 9406, "k1"));
        Assert.Equal("<B>2</B>", service.Load(ctx, "t4_Param", 9406, "k2"));

        service.Delete(ctx, "t4_Param", 9406, "k1");
        Assert.Equal(string.Empty, service.Load(ctx, "t4_Param", 9406, "k1"));
        Assert.Equal("<B>2</B>", service.Load(ctx, "t4_Param", 9406, "k2"));
        service.Delete(ctx, "t4_Param", 9406, "k2");
    }

    [Fact]
    public void AParameterObjectIsStoredByKeyOrAsANewRowByItsSaveOperationBehindTheLicence()
    {
        // The test bill (tests/data/BOS_TestBill.sql) stands as the parameter form; by key the refusal comes back, by id an empty id.
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(UserParameterTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")) + "; DELETE FROM T_BAS_USERPARAMETER WHERE FUSERID = 9406 AND FPARAMETEROBJID LIKE 't63%'");
        Licence.Behind(ctx, "BOS_TestBill", "Save", () => Assert.Contains("operation Save of BOS_TestBill", Assert.ThrowsAny<System.Exception>(() => Program.Call("IUserParameterService", "Save",
            JArray.Parse("['BOS_TestBill',{'FNote':'p1'},'t63_Param',9406,'k1']"))).InnerException.Message), new UserParaByKeySave(ctx) { ParameterObjId = "t63_Param", UserId = 9406, Key = "k1" });
        var byId = Licence.Operation(ctx, "UserParaByIdSave");
        System.Action<string, object> set = (name, value) => byId.GetType().GetProperty(name).SetValue(byId, value);
        set("ParameterObjId", "t63_Id");
        set("UserId", 9406L);
        set("Id", "");
        Licence.Behind(ctx, "BOS_TestBill", "Save", () => Assert.Equal("", Program.Call("IUserParameterService", "Save", JArray.Parse("['BOS_TestBill',{'FNote':'p2'},'t63_Id','',9406]"))), byId);
        Assert.Equal("t63_Id  p2;t63_Param k1 p1", string.Join(";", DBUtils.ExecuteDataSet(ctx, "SELECT FPARAMETEROBJID, FKEY, FPARAMETERS FROM T_BAS_USERPARAMETER WHERE FUSERID = 9406 AND FPARAMETEROBJID LIKE 't63%' ORDER BY 1")
            .Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + System.Xml.Linq.XElement.Parse((string)r[2]).Element("Note")?.Value)));
        Assert.Equal(byId.GetType().GetProperty("ReturnId").GetValue(byId), DBUtils.ExecuteScalar<string>(ctx, "SELECT FID FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 't63_Id'", null));
    }
}
