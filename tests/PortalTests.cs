using System.Net;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.CustPortal;
using Kingdee.BOS.Core.Objects.OnLineView;
using Kingdee.BOS.DataEntity.Entity.Business;
using Newtonsoft.Json.Linq;
using Xunit;

// ICustPortalService, IOnLineViewService and ICRMService as the host resolves and calls them.
public class PortalTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void CustPortalCountsTheBuyerBasketAndFavouriteGoods()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_CP_GOODSBASKET WHERE FBUYERID IN (90211, 90212); DELETE FROM T_CP_FAVORITEGOODS WHERE FBUYERID IN (90211, 90212);"
            + " INSERT INTO T_CP_GOODSBASKET (FBUYERID) VALUES (90211), (90211), (90212); INSERT INTO T_CP_FAVORITEGOODS (FBUYERID) VALUES (90211)");
        var info = (CustPortalInfo)Program.Call("ICustPortalService", "GetPersonalCustPortalInfo", new JArray { 90211 });
        Assert.Equal(2, info.BasketGoodsCount);
        Assert.Equal(1, info.FavoriteGoodsCount);
        var none = (CustPortalInfo)Program.Call("ICustPortalService", "GetPersonalCustPortalInfo", new JArray { 90213 });
        Assert.Equal(0, none.BasketGoodsCount + none.FavoriteGoodsCount);
    }

    [Fact]
    public void OnLineViewReadsTheFilePreviewAndGivesNullForAnUnknownFile()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FileServerFileInfo WHERE FFILEID LIKE 't2-%';"
            + " INSERT INTO T_BAS_FileServerFileInfo VALUES ('t2-a', '/swf/a', '7', '/pdf/a.pdf'), ('t2-b', '/swf/b', 'x', NULL)");
        var view = (OnLineView)Program.Call("IOnLineViewService", "GetSwfInfo", new JArray { "t2-a" });
        Assert.Equal("/swf/a", view.SwfLocationPath);
        Assert.Equal("/pdf/a.pdf", view.PreviewFilePath);
        Assert.Equal(7, view.SwfCount);
        Assert.Equal(0, ((OnLineView)Program.Call("IOnLineViewService", "GetSwfInfo", new JArray { "t2-b" })).SwfCount);
        Assert.Null(Program.Call("IOnLineViewService", "GetSwfInfo", new JArray { "t2-none" }));
    }

    [Fact]
    public void CrmCustomerInfoFailsWhileTheManagementSiteIsUnreachable()
    {
        var read = Assert.Throws<TargetInvocationException>(() => Program.Call("ICRMService", "GetCRMServiceCust", new JArray { "PRD" }));
        Assert.IsType<WebException>(read.InnerException);
        var save = Assert.Throws<TargetInvocationException>(() => Program.Call("ICRMService", "SaveCRMServiceCust", new JArray { JObject.FromObject(new CRMServiceCustInfo()) }));
        Assert.IsType<WebException>(save.InnerException);
    }
}
