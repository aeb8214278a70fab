using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IConvertService's developer checks against installed packages (IsSameIsv, IsKingdeeIsv), as the host resolves and calls them.
public class ConvertIsvTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void APackageMatchesTheDeveloperThatMadeItOrThePlatformsOwnVendor()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_INSTALLEDPACKAGE WHERE FPKGID IN ('T87_P1', 'T87_P2');"
            + " INSERT INTO T_BOS_INSTALLEDPACKAGE (FPKGID, FISVID, FDEVCODE) VALUES ('T87_P1', 'kingdee', 'KD'), ('T87_P2', 'ACME', 'acme01')");
        var acme = new JObject { ["Id"] = "ACME", ["DevCode"] = "ACME01" };
        var platform = new JObject { ["Id"] = "Kingdee", ["DevCode"] = "x" };
        Assert.True((bool)Program.Call("IConvertService", "IsSameIsv", new JArray(acme, "T87_P2")));
        Assert.False((bool)Program.Call("IConvertService", "IsSameIsv", new JArray(acme, "T87_P1")));
        Assert.True((bool)Program.Call("IConvertService", "IsSameIsv", new JArray(platform, "T87_P1")));
        Assert.False((bool)Program.Call("IConvertService", "IsSameIsv", new JArray(acme, "T87_NONE")));
        Assert.True((bool)Program.Call("IConvertService", "IsKingdeeIsv", new JArray("T87_P1")));
        Assert.False((bool)Program.Call("IConvertService", "IsKingdeeIsv", new JArray("T87_P2")));
    }
}
