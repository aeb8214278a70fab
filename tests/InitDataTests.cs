using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IInitDataService: the field mapping for importing initial data, kept as a user parameter, and the template fields already mapped.
public class InitDataTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AMappingIsSavedAndLoadedWhateverTheCaseOfItsFormAndABlankFormHasNone()
    {
        Assert.True((bool)Program.Call("IInitDataService", "SaveInitDataFieldMapConfig", new JArray("F97601", ctx.UserId, "{\"FNumber\":\"A\"}")));
        Assert.Equal("{\"FNumber\":\"A\"}", Program.Call("IInitDataService", "LoadInitDataFieldMapConfig", new JArray("f97601")));
        Assert.Null(Program.Call("IInitDataService", "LoadInitDataFieldMapConfig", new JArray(" ")));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INITIMPORTOBJECT WHERE FOBJECTID = 'F97601'; INSERT INTO T_BAS_INITIMPORTOBJECT (FOBJECTID, FTEMPLATEFIELD) VALUES ('F97601', 'FNumber')");
        var keys = (DynamicObjectCollection)Program.Call("IInitDataService", "GetInitDataTemplateKeys", new JArray("F97601"));
        Assert.Equal("FNumber", keys[0]["FTEMPLATEFIELD"]);
    }
}
