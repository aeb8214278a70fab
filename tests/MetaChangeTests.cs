using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Objects.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// Extensions of a form compared with their base (IMetaDataService.GetMetaChangeList): the test bill as T22_Base with two extensions
// and a form derived from it.
public class MetaChangeTests
{
    private readonly Context ctx = Program.Start();

    public MetaChangeTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(MetaChangeTests).Assembly.CodeBase).LocalPath);
        string form = File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", "T22_Base")
            .Replace("</FormOperations></Form>", "</FormOperations><FormPlugins><PlugIn><Id>P1</Id><ClassName>T22.PlugIn,T22</ClassName></PlugIn></FormPlugins></Form>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID IN ('T22_Base', 'T22_E1', 'T22_E2', 'T22_D'); DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'T22_Base';" + form
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FBASEOBJECTID, FKERNELXML) VALUES"
            + " ('T22_E1', 100, 'BOS', '1', '1', 2, 'T22_Base', '<FormMetadata><Id>T22_E1</Id><BusinessInfo><Elements><Form><Id>T22_Base</Id><FormPlugins><PlugIn><Id>P1</Id><IsEnabled>false</IsEnabled></PlugIn></FormPlugins></Form><TextField><Id>FNote</Id><Name>说明</Name></TextField></Elements></BusinessInfo></FormMetadata>'),"
            + " ('T22_E2', 100, 'BOS', '1', '1', 2, 'T22_Base', '<FormMetadata><Id>T22_E2</Id><BusinessInfo><Elements><Form><Id>T22_Base</Id><FormPlugins><PlugIn><Id>P1</Id><IsEnabled>false</IsEnabled></PlugIn></FormPlugins></Form><TextField><Id>FNote</Id><Name>注释</Name></TextField></Elements></BusinessInfo></FormMetadata>'),"
            + " ('T22_D', 100, 'BOS', '1', '1', 1, 'T22_Base', '<FormMetadata><Id>T22_D</Id></FormMetadata>')");
    }

    [Fact]
    public void EachExtensionIsComparedWithTheBaseOnceThereAreTwo()
    {
        var models = (List<MetaChangeModel>)Program.Call("IMetaDataService", "GetMetaChangeList", JArray.Parse("['T22_Base',{IsBaseObjectModel:false}]"));
        // The first extension read is the reference; the other lists what both changed.
        var conflicts = Assert.Single(models);
        // Both renamed the note, listed against the base's name.
        Assert.Equal("备注", conflicts.ChangeList.Single(c => c.Key == "FNote" && c.Property == "Name").BaseValue);
        // Both switched off the base's form plug-in.
        var disabled = conflicts.ChangeList.Single(c => c.Id == "P1" && c.Property == "IsEnabled");
        Assert.Equal(new[] { "False", "True" }, new[] { disabled.Value, disabled.BaseValue });
        var own = (List<MetaChangeModel>)Program.Call("IMetaDataService", "GetMetaChangeList", JArray.Parse("['T22_D',{IsBaseObjectModel:true}]"));
        Assert.Equal("T22_D", own.Single().UniqueKey);

        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_E2'");
        Assert.Null(Program.Call("IMetaDataService", "GetMetaChangeList", JArray.Parse("['T22_Base',{IsBaseObjectModel:false}]")));
    }
}
