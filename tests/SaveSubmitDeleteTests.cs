using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BillTrack;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// The bill operation services (save and audit, submit, status change, delete, system parameters, tracking) on the test bill, as the host
// calls them: each stops at the licence check, and its operation then begins behind it.
public class SaveSubmitDeleteTests
{
    private readonly Context ctx = Program.Start();

    // Entry rows of no bill (test data seeded under a key another bill had taken) would join the bills saved here under their new keys.
    public SaveSubmitDeleteTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(SaveSubmitDeleteTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")) + "; DELETE FROM T_TEST_BILLENTRY WHERE FID IN (SELECT FID FROM T_TEST_BILL WHERE FBILLNO LIKE 'SSD%') OR FID NOT IN (SELECT FID FROM T_TEST_BILL);"
            + " DELETE FROM T_TEST_BILL WHERE FBILLNO LIKE 'SSD%'");
    }

    private static Action Refused(string service, string method, string args)
    {
        return () =>
        {
            var refused = Assert.ThrowsAny<Exception>(() => Program.Call(service, method, JArray.Parse(args)));
            Assert.Contains("The licence does not allow the operation", (refused.InnerException ?? refused).Message);
        };
    }

    private string Bills()
    {
        return string.Join(";", DBUtils.ExecuteDataSet(ctx, "SELECT b.FBILLNO, b.FDOCUMENTSTATUS, e.FMATERIALNAME, e.FQTY FROM T_TEST_BILL b LEFT JOIN T_TEST_BILLENTRY e ON e.FID = b.FID"
            + " WHERE b.FBILLNO LIKE 'SSD%' ORDER BY 1, 3").Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2] + " " + Convert.ToDecimal(r[3] is DBNull ? 0 : r[3]).ToString("0")));
    }

    [Fact]
    public void SavedBillsAreWrittenWithTheirEntriesUnlessTheFormsRuleRefusesThemAndDeletedBillsGo()
    {
        IOperationResult saved = Licence.Behind(ctx, "BOS_TestBill", "Save", Refused("SaveService", "Save", "['BOS_TestBill',[{'FBillNo':'SSD1','FDocumentStatus':'A','FEntity':[{'FMaterialName':'M1','FQty':1}]},"
            + "{'FBillNo':'SSD2','FDocumentStatus':'A','FEntity':[{'FMaterialName':'M2','FQty':2},{'FMaterialName':'M3','FQty':3}]},{'FBillNo':'SSD3','FDocumentStatus':'A','FEntity':[{'FQty':4}]}],null,'']"), new Save(ctx));
        // The third bill has a row without material: its rule (stated twice, by the operation and by the field) refuses it.
        Assert.All(saved.ValidationErrors, e => Assert.Equal(2, e.DataEntityIndex));
        Assert.Contains("字段“物料名称”是必填项", saved.ValidationErrors.First().Message);
        Assert.Equal("SSD1 A M1 1;SSD2 A M2 2;SSD2 A M3 3", Bills());
        object[] ids = saved.OperateResult.Select(r => r.PKValue).ToArray();
        IOperationResult deleted = Licence.Behind(ctx, "BOS_TestBill", "Delete", Refused("DeleteService", "Delete", "['BOS_TestBill',[" + string.Join(",", ids) + "],null,'Delete']"),
            Licence.Operation(ctx, "Delete"), ids);
        Assert.True(deleted.IsSuccess);
        Assert.Equal("", Bills());
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_TEST_BILLENTRY WHERE FID IN (" + string.Join(",", ids) + ")", -1));
    }

    [Fact]
    public void SubmittedBillsGoToStatusBAnAuditedOneToCAndAClosedRowToB()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FID IN (93601, 93602); INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (93601, 'SSD1', 'A'), (93602, 'SSD2', 'A');"
            + " DELETE FROM T_TEST_BILLENTRY WHERE FENTRYID IN (936011, 936012); INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (936011, 93601, 1, 'M1', 1), (936012, 93601, 2, 'M2', 2)");
        Assert.True(Licence.Behind(ctx, "BOS_TestBill", "Submit", Refused("SubmitService", "Submit", "['BOS_TestBill',[93601,93602],'Submit',null]"), new Submit(ctx), 93601L, 93602L).IsSuccess);
        Assert.Equal("SSD1 B M1 1;SSD1 B M2 2;SSD2 B  0", Bills());
        Assert.True(Licence.Behind(ctx, "BOS_TestBill", "Audit", Refused("SetStatusService", "SetBillStatus", "['BOS_TestBill',[{'Key':93601,'Value':0}],null,'Audit',null]"),
            new SetStatus(ctx), 93601L).IsSuccess);
        Assert.Equal("SSD1 C M1 1;SSD1 C M2 2;SSD2 B  0", Bills());
        // The test bill as SSD_Bill, with an operation closing entry rows: only the row named is closed.
        string dir = Path.GetDirectoryName(new Uri(typeof(SaveSubmitDeleteTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'SSD_Bill'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'SSD_Bill';" + File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql"))
            .Replace("BOS_TestBill", "SSD_Bill").Replace("<FormOperation><Id>Delete</Id>", "<FormOperation><Id>RowClose</Id><Key>RowClose</Key><Operation>RowClose</Operation><OperationId>31</OperationId>"
            + "<OperationName>行关闭</OperationName><Parmeter type=\"StatusConvertItem\"><ConvertStatusKey>FRowClose</ConvertStatusKey><ConvertStatusValue>B</ConvertStatusValue></Parmeter></FormOperation><FormOperation><Id>Delete</Id>"));
        var rows = new List<KeyValuePair<object, object>> { new KeyValuePair<object, object>(93601L, 936011L) };
        Assert.True(Licence.Behind(ctx, "SSD_Bill", "RowClose", Refused("SetStatusService", "SetBillStatus", "['SSD_Bill',[{'Key':93601,'Value':936011}],null,'RowClose',null]"),
            new SetEntryStatus(ctx) { PkEntryIds = rows }, 93601L).IsSuccess);
        Assert.Equal("936011 B,936012 A", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FENTRYID || ' ' || FROWCLOSE, ',' ORDER BY FENTRYID) FROM T_TEST_BILLENTRY WHERE FID = 93601", null));
    }

    // Saving, submitting and auditing share one transaction: the bills saved behind the check are handed to the submit, whose refusal undoes the save.
    public class SaveBehind : SaveService
    {
        public override IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, OperateOption option = null, string operationNumber = "")
        {
            return Licence.Behind(ctx, info.GetForm().Id, "Save", () => Assert.ThrowsAny<KDException>(() => base.Save(ctx, info, dataEntities, option, operationNumber)), new Save(ctx));
        }
    }

    [Fact]
    public void SavingAndAuditingInOneGoHandsTheSavedBillsOnWithinOneTransaction()
    {
        BusinessInfo info = ((FormMetadata)new MetaDataService().Load(ctx, "BOS_TestBill", true)).BusinessInfo;
        var bill = new DynamicObject(info.GetDynamicObjectType());
        bill["BillNo"] = "SSD1";
        bill["DocumentStatus"] = "A";
        var refused = Assert.ThrowsAny<KDException>(() => new SaveBehind().SaveAndAudit(ctx, info, new[] { bill }, null, "Save"));
        Assert.StartsWith("The licence does not allow the operation Submit of BOS_TestBill", refused.Message);
        Assert.Equal("", Bills());
    }

    [Fact]
    public void AStoredSystemParameterIsWrittenAsXmlForItsOrganisationAndBook()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig' AND FACCTBOOKID = 9904");
        Assert.True(Licence.Behind(ctx, "BOS_PlatformConfig", "Save", Refused("ISystemParameterService", "Save", "['BOS_PlatformConfig',{'UploadWhiteList':'txt'},0,9904,false]"),
            new SysParaSave(ctx) { ParameterObjId = "BOS_PlatformConfig", AcctBookId = 9904 }).IsSuccess);
        Assert.Contains("<UploadWhiteList>txt</UploadWhiteList>", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPARAMETERS FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig' AND FORGID = 0 AND FACCTBOOKID = 9904", null));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig' AND FACCTBOOKID = 9904");
    }

    // A tree-model form (T10_Tree): node 93631 spans 1..6 of the tree's relation table with its children 93632 (2..3) and 93633 (4..5).
    [Fact]
    public void DeletingATreeNodeClosesItsGapInTheRelationTableAndANodeWithChildrenIsKept()
    {
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T_TEST_TREE (FID bigint PRIMARY KEY, FNUMBER varchar(80), FPARENTID bigint, FLEVEL int);"
            + " CREATE TABLE IF NOT EXISTS T_TEST_TREE_L (FPKID bigint PRIMARY KEY, FID bigint, FLOCALEID int, FNAME varchar(80)); CREATE TABLE IF NOT EXISTS T_TEST_TREE_TVRELATION (FID bigint, FLEFT int, FRIGHT int);"
            + " DELETE FROM T_TEST_TREE; DELETE FROM T_TEST_TREE_L; DELETE FROM T_TEST_TREE_TVRELATION; INSERT INTO T_TEST_TREE VALUES (93631, 'N1', 0, 1), (93632, 'N2', 93631, 2), (93633, 'N3', 93631, 2);"
            + " INSERT INTO T_TEST_TREE_L VALUES (93631, 93631, 2052, '根'); INSERT INTO T_TEST_TREE_TVRELATION VALUES (93631, 1, 6), (93632, 2, 3), (93633, 4, 5);"
            + " DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T10_Tree'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('T10_Tree', 100, 'BOS', '1', '1', 0,"
            + " '<FormMetadata><Id>T10_Tree</Id><ModelTypeId>100</ModelTypeId><BusinessInfo><Elements><Form><Id>T10_Tree</Id><Key>T10_Tree</Key><ElementType>100</ElementType><PkFieldName>FID</PkFieldName>"
            + "<NumberFieldKey>FNumber</NumberFieldKey><UseTreeModel>true</UseTreeModel><FormOperations><FormOperation><Id>Delete</Id><Key>Delete</Key><Operation>Delete</Operation><OperationId>3</OperationId>"
            + "<OperationName>删除</OperationName></FormOperation></FormOperations></Form><HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_TREE</TableName>"
            + "<EntryPkFieldName>FID</EntryPkFieldName></HeadEntity><BillNoField><Id>FNumber</Id><Key>FNumber</Key><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName>"
            + "<PropertyName>Number</PropertyName></BillNoField><IntegerField><Id>FParentID</Id><Key>FParentID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTID</FieldName>"
            + "<PropertyName>ParentID</PropertyName></IntegerField></Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>T10_Tree</Id>"
            + "<Key>T10_Tree</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')");
        IOperationResult deleted = Licence.Behind(ctx, "T10_Tree", "Delete", Refused("DeleteService", "Delete", "['T10_Tree',[93631,93632],null,'Delete']"), Licence.Operation(ctx, "Delete"), 93631L, 93632L);
        Assert.Contains("具有下级节点, 禁止删除", Assert.Single(deleted.ValidationErrors).Message);
        Assert.Equal("93631 1 4;93633 2 3", string.Join(";", DBUtils.ExecuteDataSet(ctx, "SELECT FID, FLEFT, FRIGHT FROM T_TEST_TREE_TVRELATION ORDER BY FID").Tables[0].Rows.Cast<System.Data.DataRow>()
            .Select(r => string.Join(" ", r.ItemArray))));
        Assert.Equal("93631,93633", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',' ORDER BY FID) FROM T_TEST_TREE", null));
    }

    [Fact]
    public void TrackingANodeWithoutLinksFindsNoBills()
    {
        Assert.Null(Program.Call("TrackService", "Track", JArray.Parse("[null,'Track',null,false,true]")));
        var track = BillTrackData.Create();
        var node = track.AddNode("BOS_TestBill", "test", new System.Collections.Generic.List<string> { "100001" });
        var result = new TrackService().Track(ctx, node, "Track");
        Assert.True(result.IsSuccess);
        Assert.Single(track.Nodes);
    }
}
