using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// OrmUtil and UserParameterUtils, the static helpers the host calls by class name.
public class OrmUtilTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void RowsOfAFormAreQueriedByTheirKeysWithTheFieldsAsked()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MDL_FORMBUSINESSTYPE WHERE FID IN (97951, 97952); INSERT INTO T_MDL_FORMBUSINESSTYPE (FID, FCLASSNAME) VALUES (97951, 'C97951'), (97952, 'C97952')");
        var rows = (DynamicObjectCollection)Program.Call("OrmUtil", "GetDynObjs", JArray.Parse("['BOS_FormBusinessServiceType', 'FID', [97951, 1], ['FClassName']]"));
        Assert.Equal("C97951", Assert.Single(rows)["FClassName"]);
        Assert.Equal("UserParameter:UserId:1;ParameterObjId:p;Key:k", Program.Call("UserParameterUtils", "ReturnUserParameterCacheKey", new JArray(1, "p", "k")));
    }
}
