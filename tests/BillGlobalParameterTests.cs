using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BillGlobalParam;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ISystemParameterService's bill global parameters, read through the BOS_BillGlobalParameter form and cached per form, as the host resolves and calls it.
public class BillGlobalParameterTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFormsParametersAreReadOnceAndAFormWithoutARowGetsNone()
    {
        KCacheManagerFactory.Instance.GetCacheManager("BOS_BillGlobalParameter", ctx.GetDBCacheKey()).ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLGLOBALPARAMETER WHERE FFORMID LIKE 'T90%'; INSERT INTO T_BAS_BILLGLOBALPARAMETER (FID, FFORMID, FMAXPRINTS) VALUES (9001, 'T90_BILL', 3)");
        var found = (DynamicObject[])Program.Call("ISystemParameterService", "LoadBillGlobalParameterWithCache", new JArray { new JArray("T90_BILL", "T90_NONE") });
        Assert.Equal(3, (int)Assert.Single(found)["MaxPrints"]);
        // The cached copy is served until the cache is cleared.
        DBUtils.Execute(ctx, "UPDATE T_BAS_BILLGLOBALPARAMETER SET FMAXPRINTS = 5 WHERE FID = 9001");
        Assert.Equal(3, ((BillGlobalParameter)Program.Call("ISystemParameterService", "GetBillParameter", new JArray("T90_BILL"))).MaxPrints);
        Program.Call("ISystemParameterService", "ClearCacheOfBillGlobalParameter", new JArray { new JArray("T90_BILL") });
        Assert.Equal(5, ((BillGlobalParameter)Program.Call("ISystemParameterService", "GetBillParameter", new JArray("T90_BILL"))).MaxPrints);
        Assert.Null(Program.Call("ISystemParameterService", "GetBillParameter", new JArray("T90_NONE")));
    }
}
