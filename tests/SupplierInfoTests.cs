using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Newtonsoft.Json.Linq;
using Xunit;

// ISupplierInfoService.GetAllSupplier as the host resolves and calls it; the YunZhiJia site is unreachable.
public class SupplierInfoTests
{
    private readonly Context ctx = Program.Start();

    private static SupplierResult GetAll(string eid)
    {
        return (SupplierResult)Program.Call("ISupplierInfoService", "GetAllSupplier", new JArray(eid, 0, 0, 1000));
    }

    [Fact]
    public void AGivenTeamNeedsItsKeyFileAndAnEmptyReplyIsAFailure()
    {
        var noKey = GetAll("t8nokey");
        Assert.False(noKey.success);
        Assert.Equal("109", noKey.errorCode);
        Assert.Contains("请上传云之家团队私钥", noKey.error);

        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
        Directory.CreateDirectory(dir);
        string key = Path.Combine(dir, "t8eid.key");
        File.WriteAllText(key, "key");
        try
        {
            var unreachable = GetAll("t8eid");
            Assert.False(unreachable.success);
            Assert.Equal("109", unreachable.errorCode);
            Assert.EndsWith("返回值：", unreachable.error);
        }
        finally
        {
            File.Delete(key);
        }
    }
}
