using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.KDWeibo;
using Kingdee.BOS.App.Host;
using Xunit;

// KDWeiboMenuService against the mobile platform, which answers as unreachable.
public class KDWeiboMenuTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void PublicAccountCallsReportFailureWhenThePlatformIsUnreachable()
    {
        var service = new KDWeiboMenuService();
        var admin = service.SetPubAdmin(ctx, "m", "p", "k", new List<string> { "u1" }, "s");
        Assert.Equal(-1, admin.Resultcode);
        Assert.Contains("设置公共号管理员", admin.Message);
        var exists = service.IsExistPubacc(ctx, "m", "pub");
        Assert.Equal(-1, exists.Resultcode);
        Assert.Contains("判断是否存在公共号", exists.Message);
    }
}
