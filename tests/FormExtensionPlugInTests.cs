using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// A form's extension plug-ins (T_META_FORMMETASERVICEPLUGIN) as the metadata load runs them through its plug-in proxy (SamplePlugIn).
public class FormExtensionPlugInTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheSamplePlugInMarksItsFieldEncryptedWhenTheFormIsLoadedToRun()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_FORMMETASERVICEPLUGIN WHERE FOBJECTID = 'T42_Form'; DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T42_Form';"
            + " INSERT INTO T_META_FORMMETASERVICEPLUGIN (FOBJECTID, FCLASSNAME, FSEQ) VALUES ('T42_Form', 'Kingdee.BOS.App.Core.Utils.SamplePlugIn,Kingdee.BOS.App.Core', 1);"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('T42_Form', 400, 'BOS', '1', '1', @X)",
            new List<SqlParam> { new SqlParam("@X", KDDbType.String, "<FormMetadata><Id>T42_Form</Id><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>"
                + "<Form><Id>T42_Form</Id><Key>T42_Form</Key><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>"
                + "<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_T42</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>"
                + "<TextField><Id>F_MOB_Text</Id><Key>F_MOB_Text</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>F_MOB_TEXT</FieldName><PropertyName>F_MOB_Text</PropertyName></TextField>"
                + "<TextField><Id>FNote</Id><Key>FNote</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTE</FieldName><PropertyName>FNote</PropertyName></TextField>"
                + "</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>T42_Form</Id><Key>T42_Form</Key>"
                + "<ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>") });
        // The proxy reads the registered plug-ins once per database and process: this test's row is read afresh.
        typeof(Kingdee.BOS.App.Core.MetaDataService).Assembly.GetType("Kingdee.BOS.App.Core.PlugInProxy.MetadtaServicePlugInProxy").GetField("dicAllMetaPlugin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);

        try
        {
            var info = ((FormMetadata)Program.Call("IMetaDataService", "Load", new JArray("T42_Form", true))).BusinessInfo;
            Assert.True(info.GetField("F_MOB_Text").FieldEncrty);
            Assert.True(info.GetField("F_MOB_Text").EnableSha);
            Assert.False(info.GetField("FNote").FieldEncrty);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_FORMMETASERVICEPLUGIN WHERE FOBJECTID = 'T42_Form'; DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T42_Form'");
        }
    }
}
