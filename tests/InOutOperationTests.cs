using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// InOutDataService's jobs on the test bill (tests/data/BOS_TestBill.sql): bills imported, or staged and read back, and saved behind the licence check,
// data-migration tables cleared, custom upgrade plug-ins run by type name, and the tree numbering plug-in that save and import register.
public class InOutOperationTests
{
    private readonly Context ctx = Program.Start();
    private readonly BusinessInfo bill;

    public InOutOperationTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(InOutOperationTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
        bill = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BOS_TestBill", true)).BusinessInfo;
    }

    private string Bills(string like)
    {
        return DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(b.FBILLNO || ' ' || b.FDOCUMENTSTATUS || ' ' || COALESCE(e.FMATERIALNAME, ''), ',' ORDER BY b.FBILLNO, e.FSEQ)"
            + " FROM T_TEST_BILL b LEFT JOIN T_TEST_BILLENTRY e ON e.FID = b.FID WHERE b.FBILLNO LIKE @L", null, new SqlParam("@L", KDDbType.String, like));
    }

    [Fact]
    public void ImportedBillsAndStagedOnesAreSavedWithTheirEntriesBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILLENTRY WHERE FID IN (SELECT FID FROM T_TEST_BILL WHERE FBILLNO LIKE 'T55-%'); DELETE FROM T_TEST_BILL WHERE FBILLNO LIKE 'T55-%'");
        Action import = () => Assert.Contains("operation Save of BOS_TestBill", Assert.ThrowsAny<Exception>(() => Program.Call("IInOutDataService", "ImportData",
            JArray.Parse("[[{FBillNo:'T55-1',FDocumentStatus:'A',FEntity:[{FMaterialName:'m1',FQty:1},{FMaterialName:'m2',FQty:2}]},{FBillNo:'T55-2',FDocumentStatus:'A'}],'BOS_TestBill',null,'',null]"))).GetBaseException().Message);
        Assert.True(Licence.Behind(ctx, "BOS_TestBill", "Save", import, new Save(ctx)).IsSuccess);
        Assert.Equal("T55-1 A m1,T55-1 A m2,T55-2 A ", Bills("T55-%"));
        Assert.Equal("业务对象元数据不能为空！", Assert.ThrowsAny<Exception>(() => new InOutDataService().ImportData(new ExtendedDataEntitySet(), null, ctx, "Save", null)).Message);

        // Staged in the temp tables of a copy of the form, then read from them into new bills of the form, saved in one batch; an audited bill is saved as a draft first.
        var io = (Kingdee.BOS.App.Core.InputOutput.InputOutputLib)ServiceFactory.GetService<IInOutDataService>(ctx);
        FormMetadata temp = (FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BOS_TestBill", false);
        DynamicObject staged = new DynamicObject(temp.BusinessInfo.GetDynamicObjectType());
        staged["BillNo"] = "T55-S";
        staged["DocumentStatus"] = "C";
        var row = new DynamicObject(temp.BusinessInfo.GetEntity("FEntity").DynamicObjectType);
        row["MaterialName"] = "ms";
        ((DynamicObjectCollection)staged["FEntity"]).Add(row);
        temp = io.BuildTempTable(ctx, new[] { staged }, temp);
        var page = new ImportDataFromTempTableEventArg { Meta = bill, TempMeta = temp.BusinessInfo, PageIndex = 0, PageSize = 10, IsBatch = true };
        Assert.True(Licence.Behind(ctx, "BOS_TestBill", "Save", () => Assert.Contains("operation Save", ((DataMigrationOperationResult)io.ImportDataFromTempTable(ctx, page)).Description),
            new Save(ctx)).IsSuccess);
        Assert.Equal("T55-S A ms", Bills("T55-S"));
    }

    [Fact]
    public void MigrationTablesAreDroppedAndUnregistered()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS D_T56_BILL; CREATE TABLE D_T56_BILL (FID int);"
            + " DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME IN ('D_T56_BILL', 'Z_D_T56_GONE');"
            + " INSERT INTO T_BAS_TEMPORARYTABLENAME (FTABLENAME) VALUES ('D_T56_BILL'), ('Z_D_T56_GONE')");
        Program.Call("InOutDataService", "ClearDataMigrationTempTable", new JArray());
        Assert.False((bool)Program.Call("IDBService", "IsExistTable", new JArray("D_T56_BILL")));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME IN ('D_T56_BILL', 'Z_D_T56_GONE')", -1));
    }

    public class UpgradePlugIn : ICustomUpgradeServicePlugIn
    {
        public void Upgrade(Context ctx, Context source, Dictionary<string, object> globalVariable, ref IOperationResult result)
        {
            result.OperateResult.Add(new OperateResult { Name = "t57", Message = "upgraded " + source.DBId });
        }
    }

    [Fact]
    public void UpgradePlugInsAreFoundByTypeNameAndShareOneResult()
    {
        var shared = new Dictionary<string, object>();
        IOperationResult result = new InOutDataService().CustomUpgradeData(ctx, ctx, typeof(UpgradePlugIn).AssemblyQualifiedName, shared);
        Assert.Equal("upgraded " + ctx.DBId, Assert.Single(result.OperateResult).Message);
        shared["OperationResult"] = result;
        Assert.Same(result, new InOutDataService().CustomUpgradeData(ctx, ctx, "Acme.NoSuchPlugIn, Acme", shared));
        Assert.False(result.IsSuccess);
        Assert.Equal("无效插件自定义数据升级插件:Acme.NoSuchPlugIn, Acme", result.OperateResult.Last().Message);
    }

    [Fact]
    public void NewNodesOfATreeFormAreNumberedAfterTheLastRoot()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T62_Tree';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) SELECT 'T62_Tree', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE,"
            + " REPLACE(REPLACE(REPLACE(FKERNELXML, 'BOS_TestBill', 'T62_Tree'), '<PkFieldName>', '<UseTreeModel>true</UseTreeModel><PkFieldName>'), '</Elements>',"
            + " '<BaseDataField><Id>FParentID</Id><Key>FParentID</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTID</FieldName><PropertyName>ParentId</PropertyName></BaseDataField></Elements>')"
            + " FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestBill';"
            + " DROP TABLE IF EXISTS T_TEST_BILL_TVRelation; CREATE TABLE T_TEST_BILL_TVRelation (FID varchar(36), FLEFT int, FRIGHT int); INSERT INTO T_TEST_BILL_TVRelation VALUES ('1', 1, 2)");
        BusinessInfo tree = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "T62_Tree", true)).BusinessInfo;
        var plugIn = (AbstractOperationServicePlugIn)Activator.CreateInstance(typeof(InOutDataService).Assembly.GetType("Kingdee.BOS.App.Core.TreeModelSavePlugIn"), true);
        plugIn.SetContext(ctx, tree, tree.GetForm().GetOperation("Save"), OperateOption.Create());
        DynamicObject node = new DynamicObject(tree.GetDynamicObjectType());
        node["Id"] = 6201L;
        DynamicObject node2 = new DynamicObject(tree.GetDynamicObjectType());
        node2["Id"] = 6202L;
        plugIn.EndOperationTransaction(new EndOperationTransactionArgs(new[] { node, node2 }));
        Assert.Equal(3, DBUtils.ExecuteScalar<int>(ctx, "SELECT FLEFT FROM T_TEST_BILL_TVRelation WHERE FID = '6201'", 0));
        Assert.Equal(4, DBUtils.ExecuteScalar<int>(ctx, "SELECT FRIGHT FROM T_TEST_BILL_TVRelation WHERE FID = '6201'", 0));
        // The second new node of the same save is numbered too.
        Assert.Equal(5, DBUtils.ExecuteScalar<int>(ctx, "SELECT FLEFT FROM T_TEST_BILL_TVRelation WHERE FID = '6202'", 0));

        // A stored node moved under its later sibling ends inside it, the numbering kept whole.
        DBUtils.Execute(ctx, "ALTER TABLE T_TEST_BILL ADD COLUMN IF NOT EXISTS FPARENTID bigint; DELETE FROM T_TEST_BILL WHERE FID = 6211; INSERT INTO T_TEST_BILL (FID, FPARENTID) VALUES (6211, 1);"
            + " DELETE FROM T_TEST_BILL_TVRelation; INSERT INTO T_TEST_BILL_TVRelation VALUES ('1', 1, 8), ('6211', 2, 3), ('6212', 4, 5), ('6213', 6, 7)");
        DynamicObject moved = new DynamicObject(tree.GetDynamicObjectType());
        moved["Id"] = 6211L;
        moved["ParentId"] = node2;
        node2["Id"] = 6212L;
        moved.DataEntityState.FromDatabase = true;
        plugIn.EndOperationTransaction(new EndOperationTransactionArgs(new[] { moved }));
        Assert.Equal("1:1-8 6211:3-4 6212:2-5 6213:6-7", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID || ':' || FLEFT || '-' || FRIGHT, ' ' ORDER BY FID) FROM T_TEST_BILL_TVRelation", null));
        DBUtils.Execute(ctx, "DROP TABLE T_TEST_BILL_TVRelation; DELETE FROM T_TEST_BILL WHERE FID = 6211");
    }
}
