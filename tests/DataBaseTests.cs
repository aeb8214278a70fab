using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.DataBase;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IDBEncryptService runs parameterised SQL and batches on the database; ISafeDoService runs only the scripts it holds by id.
public class DataBaseTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void StatementsAndBatchesRunAndAreReadBack()
    {
        var service = (DBEncryptService)Program.GetService("IDBEncryptService", ctx);
        service.Execute(ctx, "DELETE FROM T_SEC_DYNAMICPASSWORD WHERE FID BETWEEN 3701 AND 3709", new List<SqlParam>());
        // The statements and their parameters are made by their constructors from the members given.
        Assert.Equal(2, Program.Call("IDBEncryptService", "ExecuteBatch", JArray.Parse("[[{sql:'INSERT INTO T_SEC_DYNAMICPASSWORD (FID, FSERIALNUMBER) VALUES (@FID, @SN)',param:[{name:'@FID',dbType:'Int32',value:3701},{name:'@SN',dbType:'String',value:'SN-3701'}]},"
            + "{sql:'INSERT INTO T_SEC_DYNAMICPASSWORD (FID, FSERIALNUMBER) VALUES (@FID, @SN)',param:[{name:'@FID',dbType:'Int32',value:3702},{name:'@SN',dbType:'String',value:'SN-3702'}]}]]")));
        Assert.Equal(1, service.Execute(ctx, "UPDATE T_SEC_DYNAMICPASSWORD SET FSECRETKEY = 'k' WHERE FID = @FID", new SqlParam("@FID", KDDbType.Int32, 3702)));
        using (IDataReader reader = service.ExecuteReader(ctx, "SELECT FSERIALNUMBER FROM T_SEC_DYNAMICPASSWORD WHERE FSECRETKEY = @K AND FID BETWEEN 3701 AND 3709",
            new List<SqlParam> { new SqlParam("@K", KDDbType.String, "k") }, null))
        {
            Assert.True(reader.Read());
            Assert.Equal("SN-3702", reader["FSERIALNUMBER"]);
            Assert.False(reader.Read());
        }
    }

    [Fact]
    public void AnUnknownScriptIdIsRefused()
    {
        Assert.StartsWith("SELECT * FROM t_meta_lookupclass", SafeDoService.GetSqlScriptById("F90B32CA-6B6B-48D9-85F0-B7F81A80A290"));
        var unknown = Assert.Throws<KDException>(() => SafeDoService.GetSqlScriptById("not-a-script"));
        Assert.Equal("SQL编码“not-a-script”查无指定SQL脚本，请检查参数传递是否有误。", unknown.Message);
        var dynamic = Assert.Throws<TargetInvocationException>(() => Program.Call("ISafeDoService", "SafeDoDataSetDynamic", new JArray("not-cached")));
        Assert.Equal("SQL编码“not-cached”查无指定SQL脚本，请检查参数传递是否有误。", dynamic.InnerException.Message);
    }

    [Fact]
    public void ContentTheClientEncodedIsRefusedWithThePlatformsEncoding()
    {
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("ISafeDoService", "AddDynamicContent", new JArray("U0VMRUNUIDE=")));
        Assert.Equal("stand-in: EncryptDecryptUtil.Decode", refused.InnerException.Message);
    }

    [Fact]
    public void IndexesAndStatisticsAreLeftAloneOnThisDatabase()
    {
        Assert.Null(Program.Call("IDBService", "Reindex", new JArray { new JArray("T_SEC_DYNAMICPASSWORD") }));
        var scripts = (DbOptimization)Program.Call("IDBService", "GetTableOptimizationSql", new JArray(new JArray("T_SEC_DYNAMICPASSWORD"), true, false, true));
        Assert.Empty(scripts.ReindexSql);
        Assert.Null(scripts.StatisticsSql);
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS T_BAS_TEMPORARYTABLETOP");
        Assert.Equal("", Program.Call("SqlServerTempTblTopSizeProvider", "GetTopSizeRecordTableName", new JArray()));
    }
}
