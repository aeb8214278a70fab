using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.YunZhiJia;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Core.YunZhiJia;
using Xunit;

// QRCodeService: a code row waits for its ticket, hands it out once, and expired rows are purged.
public class QRCodeTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TicketIsPendingUntilTheCallbackThenHandedOutOnce()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_QRCODE WHERE FTOKEN LIKE 'tt10%';"
            + " INSERT INTO T_BAS_QRCODE (FID, FTOKEN, FEXPIRETIME, FQRCODEURL) VALUES (910101, 'tt10a', now() + interval '1 day', 'u'),"
            + " (910102, 'tt10old', now() - interval '4 day', 'u')");
        var service = new QRCodeService();
        Assert.Equal("89002", service.GetQRCodeTicket(ctx, "tt10a").errorCode);
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_QRCODE WHERE FTOKEN = 'tt10old'", 0L));

        Assert.False(service.QRCodeCallback(ctx, "t", "tt10none"));
        Assert.True(service.QRCodeCallback(ctx, "tk", "tt10a"));
        var got = service.GetQRCodeTicket(ctx, "tt10a");
        Assert.Equal("89000", got.errorCode);
        Assert.Equal("tk", got.data.ticket);
        Assert.Equal("u", got.data.url);
        Assert.Equal("89001", service.GetQRCodeTicket(ctx, "tt10a").errorCode);
    }

    [Fact]
    public void AnUnreachablePlatformStoresNoCode()
    {
        long before = DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_QRCODE", 0L);
        var result = new QRCodeService().GetQRCode(ctx, new QRCodeInfo());
        Assert.False(result.success);
        Assert.True(DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_QRCODE", 0L) <= before);
    }
}
