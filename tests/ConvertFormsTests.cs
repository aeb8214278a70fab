using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Newtonsoft.Json.Linq;
using Xunit;

// Expression functions reading the business-flow system parameters through the form db/31_convertforms.sql ships (convert.md 26).
public class ConvertFormsTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void BusinessFlowParametersAreReadTypedAndAnUnstoredOneTakesItsDefault()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        cache.ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BF_SystemParameter';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES"
            + " ('BF_SystemParameter', 0, 0, 0, '<BF_SystemParameter><FHoldDays>30</FHoldDays><FEnableTailDiff>true</FEnableTailDiff></BF_SystemParameter>')");
        try
        {
            Assert.Equal(30, Program.Call("ExprFuncService", "GetParamter", new JArray(0, 0, "BF_SystemParameter", "FHoldDays")));
            Assert.True((bool)Program.Call("ExprFuncService", "GetParamter", new JArray(0, 0, "BF_SystemParameter", "FEnableTailDiff")));
            Assert.Equal(0, Program.Call("ExprFuncService", "GetParamter", new JArray(0, 0, "BF_SystemParameter", "FMonthToBK")));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BF_SystemParameter'");
            cache.ClearRegion();
        }
    }
}
