using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// SystemProfileService: a system profile value by its keys, cached per row, as the host calls it by class name.
public class SystemProfileTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AProfileValueIsReadByAllItsKeysAndAMissingOneIsEmpty()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSTEMPROFILE WHERE FKEY LIKE 'k968%'; INSERT INTO T_BAS_SYSTEMPROFILE (FCATEGORY, FORGID, FACCOUNTBOOKID, FKEY, FVALUE, FACCTPOLICYID, FACCTSYSTEMID) VALUES ('BOS', 1, 0, 'k96801', 'v1', 0, 0), ('BOS', 2, 0, 'k96801', 'v2', 0, 0)");
        CacheUtil.ClearCache(ctx.DBId, "Kingdee.BOS.App.Core.Parameter");
        Assert.Equal("v1", Program.Call("SystemProfileService", "GetProfileValue", new JArray("BOS", 1, 0, "k96801", 0, 0)));
        Assert.Equal("", Program.Call("SystemProfileService", "GetProfileValue", new JArray("BOS", 2, 0, "k96802", 0, 0)));
        // The same key in another organisation is its own row, not the first one's cached value.
        Assert.Equal("v2", Program.Call("SystemProfileService", "GetProfileValue", new JArray("BOS", 2, 0, "k96801", 0, 0)));
    }
}
