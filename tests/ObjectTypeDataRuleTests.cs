using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Object-type lists narrowed by the data rules of the metadata design, print template and report forms (MetaDataService.GetObjectTypeWithDataRule).
public class ObjectTypeDataRuleTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ObjectTypesAreListedThroughTheDataRulesOfTheDesignForms()
    {
        var types = (DynamicObject[])Program.Call("IMetaDataService", "GetObjectTypeWithDataRule", JArray.Parse("[['BOS'],[200],false,['BOS_IDE','BOS_Note','BOS_DevReport']]"));
        // No data rule is stored for the user: every form of the model type stays, the design forms themselves among them.
        Assert.Contains(types, t => (string)t["Id"] == "BOS_IDE");
        Assert.All(types, t => Assert.Equal(200, System.Convert.ToInt32(t["FModelTypeId"])));
        Assert.Empty((DynamicObject[])Program.Call("IMetaDataService", "GetObjectTypeWithDataRule", JArray.Parse("[[],[],false,['BOS_IDE']]")));
    }
}
