using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

// IGroupService: the base-data groups a user may see; without a group field (or any permitted group) there are none to read. IDeleteService deletes a group.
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

    [Fact]
    public void TheGroupsOfTheFieldAreReadWithTheirNames()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(GroupServiceTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestGroupBase.sql")));
        // The group field is named by its key in the form the parameter names.
        var rows = (DynamicObjectCollection)Program.Call("IGroupService", "GetGroupInfo", JArray.Parse("[{MetaData:'BOS_TestGroupBase',GroupField:'FGroup',StartRow:1,EndRow:20,Top:20}]"));
        Assert.Equal(new[] { "G1", "G2" }, rows.Select(r => (string)r["FNUMBER"]));
        Assert.Equal("二组", rows[1]["FNAME"]);
        Assert.Equal(1L, System.Convert.ToInt64(rows[1]["FPARENTID"]));
    }

    [Fact]
    public void AGroupIsDeletedThroughTheGroupFormBehindTheLicence()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(GroupServiceTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestGroupBase.sql")));
        System.Action job = () => Assert.Contains("The licence does not allow the operation Delete of BOS_FORMGROUP",
            Assert.ThrowsAny<System.Exception>(() => Program.Call("IDeleteService", "DeleteFormGroup", JArray.Parse("['BOS_TestGroupBase','FGroup',[2]]"))).GetBaseException().Message);
        Assert.True(Licence.Behind(ctx, "BOS_FORMGROUP", "Delete", job, Licence.Operation(ctx, "Delete"), 2L).IsSuccess);
        Assert.Equal("1,3|1,3", Kingdee.BOS.App.Data.DBUtils.ExecuteScalar<string>(ctx, "SELECT (SELECT string_agg(FID::text, ',' ORDER BY FID) FROM T_BOS_TESTGROUP) || '|'"
            + " || (SELECT string_agg(FID::text, ',' ORDER BY FID) FROM T_BOS_TESTGROUP_L)", null));
    }
}
