using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.K3BD;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.K3BD.Advertisements;
using Newtonsoft.Json.Linq;
using Kingdee.BOS.VerificationHelper;
using Kingdee.BOS.Util;
using Xunit;

// IAdvertisementService.AcquireAdvertisement, as the host resolves and calls it, with the advertisement site unreachable.
public class AdvertisementTests
{
    private readonly Context ctx = Program.Start();

    private static AdvData Acquire()
    {
        return (AdvData)Program.Call("IAdvertisementService", "AcquireAdvertisement", new JArray());
    }

    [Fact]
    public void UnreachableSiteFallsBackToTheStoredNoticeShownOncePerPassport()
    {
        var product = ProductModelContainerFactory.TryGetCurrent(ctx).KDProduct;
        string oldPassport = ctx.KDPassportId, oldInstance = product.K3CloudProductInstanceID;
        try
        {
            // Without a passport id nothing is pushed.
            ctx.KDPassportId = null;
            Assert.Null(Acquire());

            ctx.KDPassportId = "t8passport";
            product.K3CloudProductInstanceID = "T8INST";
            var parameters = new UserParameterService();
            parameters.Save(ctx, "AdvertisementService", -1,
                "{\"code\":\"T8AD\",\"title\":\"Hello\",\"content\":\"c\",\"type\":65,\"url\":\"u\",\"imageUrl\":\"i\",\"publishTime\":\"2026-01-02T00:00:00\",\"passportIds\":null}",
                "Advertisement", true);
            parameters.Save(ctx, "AdvertisementService", -1, "", "AdvertisementUsers", true);

            AdvData adv = Acquire();
            Assert.Equal("T8AD", adv.Advertisement.Code);
            Assert.Equal('A', adv.Advertisement.Type);
            Assert.Null(adv.PassportIds);
            Assert.Equal("T8AD:t8passport", parameters.Load(ctx, "AdvertisementService", -1, "AdvertisementUsers"));

            // The same passport does not see the notice twice.
            Assert.Null(Acquire());

            // A notice for other passports is not shown, though no user list is stored for it yet.
            CacheUtil.ClearCache(ctx.DBId, typeof(AdvertisementService).FullName, "Advertisement");
            parameters.Save(ctx, "AdvertisementService", -1,
                "{\"code\":\"T23AD\",\"title\":\"Hello\",\"content\":\"c\",\"type\":65,\"url\":\"u\",\"imageUrl\":\"i\",\"publishTime\":\"2026-01-02T00:00:00\",\"passportIds\":[\"other\"]}",
                "Advertisement", true);
            Assert.Null(Acquire());
            Assert.Equal("T8AD:t8passport", parameters.Load(ctx, "AdvertisementService", -1, "AdvertisementUsers"));
        }
        finally
        {
            ctx.KDPassportId = oldPassport;
            product.K3CloudProductInstanceID = oldInstance;
        }
    }
}
