using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// HashCompareService: each form's table of request hashes for the Web API, made on first use, as the host calls it by class name.
public class HashCompareTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFormGetsOneHashTableWhoseHashesAreUniqueAndABadTableNameIsRefused()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_HASHTABLERELATION WHERE FFORMID = 'F98001'");
        string table = (string)Program.Call("HashCompareService", "GetHashCompareTable", new JArray("F98001"));
        Assert.Equal(table, Program.Call("HashCompareService", "GetHashCompareTable", new JArray("F98001")));
        Program.Call("HashCompareService", "InsertHashTable", new JArray(table, new JArray("h1", "h2")));
        Program.Call("HashCompareService", "InsertHashTable", new JArray(table, new JArray("h3")));
        Assert.Equal(3L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM " + table, 0L));
        Assert.ThrowsAny<System.Exception>(() => Program.Call("HashCompareService", "InsertHashTable", new JArray(table, new JArray("h3"))));
        Assert.ThrowsAny<System.Exception>(() => Program.Call("HashCompareService", "InsertHashTable", new JArray("T_BAD;DROP", new JArray("h4"))));
    }
}
