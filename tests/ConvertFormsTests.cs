using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Newtonsoft.Json.Linq;
using Xunit;

// Expression functions reading the business-flow system parameters (db/31_convertforms.sql) and the floating unit-conversion
// check on the unit forms of db/31_unitforms.sql.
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

    [Fact]
    public void AConversionFloatsByTheUnitsOwnTypeInOneGroupAndByTheMaterialsConversionAcrossGroups()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_UNIT WHERE FUNITID BETWEEN 93140 AND 93149; DELETE FROM T_BD_UNITGROUP WHERE FUNITGROUPID IN (93141, 93142);"
            + " DELETE FROM T_BD_MATERIALUNITCONVERT WHERE FUNITCONVERTID = 93141;"
            + " INSERT INTO T_BD_UNIT VALUES (93140, 't31kg', 93141, '1', '0'), (93141, 't31g', 93141, '0', '1'), (93142, 't31box', 93142, '1', '0'), (93143, 't31pc', 93142, '0', '0');"
            + " INSERT INTO T_BD_UNITGROUP VALUES (93141, 'W', 't31kg'), (93142, 'N', 't31box'); INSERT INTO T_BD_MATERIALUNITCONVERT VALUES (93141, 7, 93140, 93142, '1')");
        System.Func<long, long, long, bool> floats = (material, from, to) => (bool)Program.Call("IFloadUnitConvertService", "IsFloadUnitConvert", new JArray(material, from, to));
        Assert.True(floats(7, 93140, 93141));
        Assert.False(floats(7, 93140, 93140));
        Assert.True(floats(7, 93141, 93143));
        Assert.False(floats(8, 93141, 93143));
        Assert.False(floats(7, 93140, 93149));
    }
}
