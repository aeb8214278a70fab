using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Merging split bills back into their originals (root-mz 7) on the split test bill (tests/data/BOS_TestSplitBill.sql): the service adds
// the split rows back, then its merge operation (behind the licence check) saves the originals and deletes the split records.
public class MergeServiceTests
{
    private readonly Context ctx = Program.Start();

    public MergeServiceTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(MergeServiceTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestSplitBill.sql")));
    }

    [Fact]
    public void SplitRowsAddBackToTheirOriginalWhichTheMergeSavesAndTheSplitRecordIsDeleted()
    {
        Exception refused = Assert.ThrowsAny<Exception>(() => Program.Call("MergeService", "Merge",
            JArray.Parse("['BOS_TestSplitBill',[{'Id':8802,'FEntity':[{'Id':88021,'FQty':3,'FCtrlQty':3,'SrcEntityDisa':'8801_88011'}]}],{},'']")));
        Assert.Contains("licence does not allow the operation Merge", (refused.InnerException ?? refused).Message);

        // Behind the check: the split record loaded as the caller hands it, and a record with no split link, which is skipped.
        BusinessInfo info = ((FormMetadata)new MetaDataService().Load(ctx, "BOS_TestSplitBill", true)).BusinessInfo;
        DynamicObject split = new ViewService().LoadSingle(ctx, 8802L, info.GetDynamicObjectType());
        DynamicObject unlinked = (DynamicObject)info.GetDynamicObjectType().CreateInstance();
        OperateOption option = OperateOption.Create();
        Assert.ThrowsAny<Exception>(() => new MergeService().Merge(ctx, info, new List<DynamicObject> { split, unlinked }, option));
        var map = option.GetVariableValue<Dictionary<DynamicObject, List<DynamicObject>>>("SrcNewMap");
        DynamicObject original = Assert.Single(map.Keys);
        Assert.Equal(8801L, Convert.ToInt64(original["Id"]));
        Assert.Same(split, Assert.Single(map[original]));
        // The original row it was split from takes the split row's quantity back (7 + 3); the other row keeps its own.
        Assert.Equal("10,5", string.Join(",", ((DynamicObjectCollection)original["FEntity"]).Select(r => Convert.ToDecimal(r["Qty"]).ToString("0"))));

        // The merge operation, made as the service makes it, begins behind the check on the original: its rows are written with the
        // quantities added back, and the split record it was handed is deleted with its rows.
        var merge = new Merge(ctx);
        merge.Initialize(info, "Merge", option);
        Assert.True(Licence.Behind(merge, new[] { original }).IsSuccess);
        Assert.Equal("8801;88011=10;88012=5", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(r, ';' ORDER BY r) FROM (SELECT FID::text r FROM T_TEST_SPLITBILL WHERE FID IN (8801, 8802)"
            + " UNION ALL SELECT FENTRYID || '=' || FQTY::int FROM T_TEST_SPLITBILLENTRY WHERE FID IN (8801, 8802)) x", null));
    }
}
