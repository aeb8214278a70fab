using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// IAcronymService as the host resolves and calls it.
public class AcronymTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void UncommonCharactersAreReadFromTheAcronymTable()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ACRONYM; INSERT INTO T_BAS_ACRONYM (FCHINESE, FACRONYM) VALUES ('喆', 'Z'), ('犇', 'B')");
        // The table is cached per database; start from an empty cache so the rows above are read.
        CacheUtil.ClearCache(ctx.DBId, "Kingdee.BOS.App.Core.Acronym", "BOS_UNCOMMONCHARACTER");
        var col = (DynamicObjectCollection)Program.Call("IAcronymService", "GetUncommonCharacter", new JArray());
        Assert.Equal(2, col.Count);
        Assert.Contains(col, r => (string)r["FCHINESE"] == "喆" && (string)r["FACRONYM"] == "Z");
    }
}
