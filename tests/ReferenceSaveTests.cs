using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

// A document whose user field holds the referenced user, saved by the save service's own path (keys set, rows written) and read back.
public class ReferenceSaveTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ADocumentWithAReferencedUserIsSavedAndLoadsItsReferenceId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_MOVERPTBOOKPRINT WHERE FTITLEPERSISTENT = 'ref-save'");
        BusinessInfo info = ((FormMetadata)new MetaDataService().Load(ctx, "BOS_MoveRptNoteRecord", true)).BusinessInfo;
        var creator = (CreaterField)info.GetField("FCreatorId");
        var user = new DynamicObject(creator.RefFormDynamicObjectType);
        user[0] = ctx.UserId;
        var doc = new DynamicObject(info.GetDynamicObjectType());
        doc["FTitlePersistent"] = "ref-save";
        creator.DynamicProperty.SetValue(doc, user);
        creator.RefIDDynamicProperty.SetValue(doc, ctx.UserId);
        new SaveService().Save(ctx, new[] { doc }, null);
        DynamicObject loaded = new ViewService().LoadSingle(ctx, doc["Id"], info.GetDynamicObjectType());
        Assert.Equal(ctx.UserId, Convert.ToInt64(loaded["FCreatorId_Id"]));
    }
}
