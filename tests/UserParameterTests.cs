using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Host;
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
    public void SavingAParameterObjectGoesThroughTheSaveOperationWhichStopsAtTheLicence()
    {
        // The test bill (tests/data/BOS_TestBill.sql) stands as the parameter form; by key the refusal comes back, by id an empty id.
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(UserParameterTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        var refused = Assert.ThrowsAny<System.Exception>(() => Program.Call("IUserParameterService", "Save", Newtonsoft.Json.Linq.JArray.Parse("['BOS_TestBill',{'FNote':'p'},'t63_Param',9406,'k1']")));
        Assert.Contains("operation Save of BOS_TestBill", refused.InnerException.Message);
        Assert.Equal("", Program.Call("IUserParameterService", "Save", Newtonsoft.Json.Linq.JArray.Parse("['BOS_TestBill',{'FNote':'p'},'t63_Param','',9406]")));
    }
}
