using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// IGroupService: the base-data groups a user may see; without a group field (or any permitted group) there are none to read.
public class GroupServiceTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void WithoutAGroupFieldThereAreNoGroups()
    {
        Assert.Null(Program.Call("IGroupService", "GetGroupInfo", JArray.Parse("[null]")));
        var meta = (FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BD_Department", true);
        var query = new Kingdee.BOS.Core.Metadata.QueryGroupParameter { MetaData = meta, StartRow = 1, EndRow = 20, Top = 20 };
        Assert.Null(new Kingdee.BOS.App.Core.GroupService().GetGroupInfo(ctx, query));
    }
}
