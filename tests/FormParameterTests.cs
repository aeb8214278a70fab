using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserParameterService's per-user form layouts (SaveFormParameter, LoadFormParameter) on T_BAS_FORMPARAMETER, as the host resolves and calls them.
public class FormParameterTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AUsersLayoutIsStoredOnceAndReplacedByTheNextSave()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FORMPARAMETER WHERE FPARAOBJID = 'T91_FORM'");
        Assert.Equal("", (string)Program.Call("IUserParameterService", "LoadFormParameter", new JArray("T91_FORM")));
        Program.Call("IUserParameterService", "SaveFormParameter", new JArray("T91_FORM", "[{\"Key\":\"FNumber\",\"Width\":80}]"));
        Program.Call("IUserParameterService", "SaveFormParameter", new JArray("T91_FORM", "[{\"Key\":\"FNumber\",\"Width\":120}]"));
        Assert.Equal("[{\"Key\":\"FNumber\",\"Width\":120}]", (string)Program.Call("IUserParameterService", "LoadFormParameter", new JArray("T91_FORM")));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_FORMPARAMETER WHERE FPARAOBJID = 'T91_FORM'", 0L));
    }
}
