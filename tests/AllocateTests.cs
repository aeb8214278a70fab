using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Base.Object;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Allocation, issue and references of base data, on the department form (BD_Department): the allocate service and the save and delete
// plug-ins that keep the allocation links, called as the platform calls them inside an operation (behind the licence check).
public class AllocateTests
{
    private readonly Context ctx = Program.Start();
    private readonly BusinessInfo dept;

    public AllocateTests()
    {
        dept = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BD_Department", true)).BusinessInfo;
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID IN (9901, 9902); DELETE FROM T_BD_DEPARTMENT_L WHERE FDEPTID IN (9901, 9902);"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FCREATEORGID, FUSEORGID) VALUES (9901, 'T99D1', 9901, 1, 1), (9902, 'T99D2', 9902, 1, 1);"
            + " INSERT INTO T_BD_DEPARTMENT_L (FDEPTID, FLOCALEID, FNAME) VALUES (9901, 2052, '部门一'), (9902, 2052, '部门二');"
            + " DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 9910; DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID = 9910;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (9910, 'T99O'); INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (9910, 2052, '组织');"
            + " DELETE FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FENTRYID LIKE 't99%'; DELETE FROM T_BD_DEPARTMENT_ISSUE WHERE FDEPTID IN (9901, 9902)");
    }

    [Fact]
    public void AllocationToTheCreatingOrgIsRefusedAndAnyOtherStopsAtTheLicence()
    {
        var same = new AllocateParameter(dept, ",BOS_OrgControlBDModel,", 1, BOSEnums.Enu_AllocateType.Allocate, "Allocate") { DestOrgId = 1, PkId = new List<object> { 9901 } };
        IOperationResult result = new AllocateService().Allocate(ctx, same);
        Assert.False(result.IsSuccess);
        Assert.Equal("分配组织与创建组织相同，不能进行分配！", Assert.Single(result.ValidationErrors).Message);
        var other = new AllocateParameter(dept, ",BOS_OrgControlBDModel,", 1, BOSEnums.Enu_AllocateType.Allocate, "NoSuchOp") { DestOrgId = 9910, PkId = new List<object> { 9901 } };
        Assert.Equal("表单未定义操作中未指定操作代码，不能进行分配。", Assert.Throws<System.ApplicationException>(() => new AllocateService().Allocate(ctx, other)).Message);
        // The department form with its allocation operation, given from the host by its id, stops at the licence.
        var refused = Assert.ThrowsAny<System.Exception>(() => Program.Call("IAllocateService", "Allocate", JArray.Parse(
            "[{'BusinessInfo':'BD_Department','InheritPath':',BOS_OrgControlBDModel,','CreateOrgId':1,'AllocateType':0,'OperationNumber':'Allocate','DestOrgId':9910,'PkId':[9901]}]")));
        Assert.Contains("operation Allocate of BD_Department", refused.InnerException.Message);
    }

    public class DraftBehind : DraftService
    {
        public override IOperationResult Draft(Context ctx, BusinessInfo info, DynamicObject[] dataObject, OperateOption option, string operationNumber = "")
        {
            return Licence.Behind(ctx, info.GetForm().Id, "TempSave", () => Assert.ThrowsAny<KDException>(() => base.Draft(ctx, info, dataObject, option, operationNumber)), new Draft(ctx));
        }
    }

    public class DeleteBehind : DeleteService
    {
        public override IOperationResult Delete(Context ctx, BusinessInfo info, object[] Ids, OperateOption option, string operationNumber = "")
        {
            return Licence.Behind(ctx, info.GetForm().Id, "Delete", () => Assert.ThrowsAny<KDException>(() => base.Delete(ctx, info, Ids, option, operationNumber)), Licence.Operation(ctx, "Delete"), Ids);
        }
    }

    // Behind the licence check, the test base data (tests/data/BOS_TestAllocBase.sql, as T9_AllocBase with its allocation operations) of org 1
    // is allocated to org 9920, as the allocate service prepares it: its copy is drafted there through the draft service (beginning behind the
    // check for this call) and linked to it; cancelling deletes the copy through the delete service.
    [Fact]
    public void AnAllocatedCopyIsDraftedInTheTargetOrgWithItsLinkAndCancellingDeletesIt()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(AllocateTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestAllocBase.sql")).Replace("BOS_TestAllocBase", "T9_AllocBase").Replace("'tab-", "'t9b-")
            .Replace("</FormOperation></FormOperations>", "</FormOperation><FormOperation><Id>Allocate</Id><Key>Allocate</Key><Operation>Allocate</Operation><OperationId>35</OperationId></FormOperation>"
            + "<FormOperation><Id>CancelAllocate</Id><Key>CancelAllocate</Key><Operation>CancelAllocate</Operation><OperationId>36</OperationId></FormOperation></FormOperations>")
            + "; DELETE FROM T_TEST_ALLOCBASE WHERE FID = 2; DELETE FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FFORMID = 'T9_AllocBase'");
        BusinessInfo info = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "T9_AllocBase", true)).BusinessInfo;
        System.Func<string, object[], AbstractOprerationService> operation = (name, args) =>
        {
            AbstractOprerationService op = Licence.Operation(ctx, name, args);
            op.GetType().GetProperty("AllocateTableName").SetValue(op, "T_ORG_BASEDATAALLOCATEENTRY");
            op.Initialize(info, name);
            return op;
        };
        var allocate = new AllocateParameter(info, ",BOS_OrgControlBDModel,", 1, BOSEnums.Enu_AllocateType.Allocate, "Allocate") { DestOrgId = 9920, PkId = new List<object> { 1L } };
        AbstractOprerationService allocation = operation("Allocate", new object[] { InheritType.OrgType, allocate });
        var copies = (List<DynamicObject>)allocation.GetType().GetMethod("GetAllocatedOfbs").Invoke(allocation, new object[] { new BusinessDataReader(ctx).Load(new object[] { 1L }, info.GetDynamicObjectType(), true) });
        allocation.GetType().GetMethod("CreateMasterIdField").Invoke(allocation, new object[] { info, ctx });
        Assert.True(Licence.With(typeof(IDraftService), typeof(DraftBehind), () => Licence.Behind(allocation, copies.ToArray())).IsSuccess);
        DataRow copy = DBUtils.ExecuteDataSet(ctx, "SELECT a.FID, a.FMASTERID, a.FNOTE, e.FSOURCEID, e.FDESTORGID FROM T_TEST_ALLOCBASE a JOIN T_ORG_BASEDATAALLOCATEENTRY e ON e.FDESTID = a.FID::text"
            + " WHERE a.FUSEORGID = 9920 AND e.FFORMID = 'T9_AllocBase'").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal("1 note changed 1 9920", copy[1] + " " + copy[2] + " " + copy[3] + " " + copy[4]);

        var cancel = new AllocateParameter(info, ",BOS_OrgControlBDModel,", 1, BOSEnums.Enu_AllocateType.CancelAllocate, "CancelAllocate") { DestOrgId = 9920, PkId = new List<object> { 1L } };
        AbstractOprerationService cancelling = operation("CancelAllocate", new object[] { cancel });
        var allocated = (DynamicObject[])cancelling.GetType().GetMethod("GetAllocatedOfbs").Invoke(cancelling, new object[] { new BusinessDataReader(ctx).Load(new object[] { 1L }, info.GetDynamicObjectType()) });
        Assert.True(Licence.With(typeof(IDeleteService), typeof(DeleteBehind), () => Licence.Behind(cancelling, allocated)).IsSuccess);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_TEST_ALLOCBASE WHERE FID = " + copy[0], -1));
    }

    [Fact]
    public void ADepartmentABillRefersToIsFoundNotYetAllocatedToTheTargetOrg()
    {
        // The test bill (tests/data/BOS_TestBill.sql) as T10_Bill with a department field; bill 1001 refers to department 9901 of org 1.
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(AllocateTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, "ALTER TABLE T_TEST_BILL ADD COLUMN IF NOT EXISTS FDEPTID bigint NOT NULL DEFAULT 0; DELETE FROM T_TEST_BILL WHERE FID = 1001; INSERT INTO T_TEST_BILL (FID, FBILLNO, FDEPTID) VALUES (1001, 'T10', 9901);"
            + " DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T10_Bill'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML)"
            + " SELECT 'T10_Bill', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, REPLACE(REPLACE(FKERNELXML, 'BOS_TestBill', 'T10_Bill'), '</Elements>', '<BaseDataField><Id>FDeptId</Id><Key>FDeptId</Key>"
            + "<ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEPTID</FieldName><PropertyName>DeptId</PropertyName><LookUpObject><FormId>BD_Department</FormId><TableName>T_BD_DEPARTMENT</TableName>"
            + "<PkFieldName>FDEPTID</PkFieldName><MasterIdFieldName>FMASTERID</MasterIdFieldName><NumberFieldName>FNUMBER</NumberFieldName><OrgFieldName>FUSEORGID</OrgFieldName><StrategyType>Allocate</StrategyType><PkFieldType>Long</PkFieldType></LookUpObject></BaseDataField></Elements>')"
            + " FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestBill'; DROP TABLE IF EXISTS TMP_T10I; DROP TABLE IF EXISTS TMP_T10S");
        BusinessInfo bill = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "T10_Bill", true)).BusinessInfo;
        var para = new AllocateCheckParameter { CurBusinessInfo = bill, CheckFields = "FDeptId", CreateOrgId = 1, DestOrgIds = new List<long> { 9910 }, SourceIds = new List<object> { 1001L }, TempIntTable = "TMP_T10I", TempStrTable = "TMP_T10S" };
        AllocateCheckResult missing = Assert.Single(new AllocateService().CheckDistriBDFields(ctx, para));
        Assert.Equal("BD_Department", missing.FormId);
        Assert.Equal(9910L, missing.FOrgId);
        Assert.Equal(1, missing.FCount);
        para.CheckFields = " ";
        Assert.Empty(new AllocateService().CheckDistriBDFields(ctx, para));
        // For auto-allocation, with two target orgs each missing department 9901, each org gets its own result with the number.
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMP_T10I; DROP TABLE IF EXISTS TMP_T10S");
        para.CheckFields = "FDeptId";
        para.DestOrgIds = new List<long> { 9910, 9911 };
        var auto = new AllocateService().CheckDistriBDFieldsForAutoAllocate(ctx, para);
        Assert.Equal(new[] { "9910 1 T99D1", "9911 1 T99D1" }, auto.Select(r => r.FOrgId + " " + r.FCount + " " + string.Join(",", r.PKIDS)).OrderBy(r => r));
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMP_T10I; DROP TABLE IF EXISTS TMP_T10S");
    }

    [Fact]
    public void IssuingMarksPairsIssuedBeforeAndInsertsTheNewOnes()
    {
        // From the host: the form goes by its id, the orgs and records as arrays.
        JArray Args(string op) => JArray.Parse("[{BUSINESSINFO:'BD_Department',DESTORGIDS:['9910'],PKIDS:[9901]},'" + op + "']");
        DataTable first = (DataTable)Program.Call("IAllocateService", "Issue", Args("Issue"));
        DataRow row = Assert.Single(first.Rows.Cast<DataRow>());
        Assert.Equal("部门一", row["FName"]);
        Assert.Equal("1", row["FStatus"].ToString().Trim());
        Assert.Equal("0", ((DataTable)Program.Call("IAllocateService", "Issue", Args("Issue"))).Rows[0]["FStatus"].ToString().Trim());
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BD_DEPARTMENT_ISSUE WHERE FDEPTID = 9901 AND FISSUEORGID = 9910", 0));
        Program.Call("IAllocateService", "CancelIssue", Args("CancelIssue"));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BD_DEPARTMENT_ISSUE WHERE FDEPTID = 9901", 0));
    }

    [Fact]
    public void IssuingToAnOrgIssuedBeforeAndANewOneMarksOnlyTheOldPair()
    {
        // The marking UPDATE names its session table again in its FROM, as SQL Server's join update does: only the pair issued before is marked.
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 9911; DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID = 9911;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (9911, 'T99P'); INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (9911, 2052, '组织二')");
        new AllocateService().Issue(ctx, new JSONObject { ["BUSINESSINFO"] = dept, ["DESTORGIDS"] = new List<string> { "9910" }, ["PKIDS"] = new object[] { 9901 } }, "Issue");
        DataTable both = new AllocateService().Issue(ctx, new JSONObject { ["BUSINESSINFO"] = dept, ["DESTORGIDS"] = new List<string> { "9910", "9911" }, ["PKIDS"] = new object[] { 9901 } }, "Issue");
        Assert.Equal(new[] { "9910:0", "9911:1" }, both.Rows.Cast<DataRow>().Select(r => r["FOrgID"] + ":" + r["FStatus"].ToString().Trim()).OrderBy(s => s));
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BD_DEPARTMENT_ISSUE WHERE FDEPTID = 9901", 0));
    }

    [Fact]
    public void DeletingBaseDataClearsTheLinksToItsAllocatedCopiesOfThatForm()
    {
        DBUtils.Execute(ctx, "INSERT INTO T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FSOURCEID, FDESTID) VALUES ('t99a', 'BD_Department', '9902', '9901'), ('t99b', 'BD_OTHER', '9902', '9901')");
        var plugIn = new BaseDataDeletePlugIn();
        plugIn.SetContext(ctx, dept, dept.GetForm().GetOperation("Delete"), OperateOption.Create());
        DynamicObject deleted = new DynamicObject(dept.GetDynamicObjectType());
        deleted["Id"] = 9901L;
        plugIn.EndOperationTransaction(new EndOperationTransactionArgs(new[] { deleted }));
        Assert.Equal(new[] { "t99b" }, DBUtils.ExecuteDynamicObject(ctx, "SELECT FENTRYID FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FENTRYID LIKE 't99%'").Select(r => (string)r["FENTRYID"]).ToArray());
    }

    [Fact]
    public void SavingBaseDataOfItsCreatingOrgQueuesItsSyncWhenSyncIsDelayed()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_SYNCALLOCATEDELAY WHERE FFORMID = 'BD_Department' AND FBASEDATAID = '9901'; DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig' AND FORGID = 0;"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BOS_PlatformConfig', 0, 0, 0, '<BOS_PlatformConfig><SyncAllocateDelay>true</SyncAllocateDelay></BOS_PlatformConfig>')");
        cache.ClearRegion();
        try
        {
            var plugIn = new BaseDataSavePlugIn();
            plugIn.SetContext(ctx, dept, dept.GetForm().GetOperation("Save"), OperateOption.Create());
            DynamicObject saved = new DynamicObject(dept.GetDynamicObjectType());
            saved["Id"] = 9901L;
            // Created and used by one organisation (the same org object, as the reference loader hands it to both).
            DynamicObject org = new DynamicObject(((Kingdee.BOS.Orm.Metadata.DataEntity.DynamicComplexProperty)dept.GetDynamicObjectType().Properties["UseOrgId"]).ComplexPropertyType);
            org["Id"] = 1L;
            saved["CreateOrgId"] = org;
            saved["UseOrgId"] = org;
            plugIn.AfterExecuteOperationTransaction(new AfterExecuteOperationTransaction(new[] { new ExtendedDataEntity(saved, 0, 0) }) { DataEntitys = new[] { saved } });
            Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_ORG_SYNCALLOCATEDELAY WHERE FFORMID = 'BD_Department' AND FBASEDATAID = '9901'", 0));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig' AND FORGID = 0; DELETE FROM T_ORG_SYNCALLOCATEDELAY WHERE FFORMID = 'BD_Department'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void BaseDataIsFoundWhereAFormsTableRefersToIt()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPEREF WHERE FOBJECTTYPEID = 'BOS_ObjectType' AND FREFOBJECTTYPEID = 'BD_Department';"
            + " INSERT INTO T_META_OBJECTTYPEREF (FOBJECTTYPEID, FREFOBJECTTYPEID, FTABLENAME, FFIELDNAME) VALUES ('BOS_ObjectType', 'BD_Department', 'T_BD_DEPARTMENT', 'FMASTERID')");
        var refs = (List<BaseDataRefResult>)Program.Call("IBaseDataService", "CheckBaseDataRefInfo", JArray.Parse("['BD_Department',[9902,9999],'System.Int64',null,-1]"));
        Assert.Equal("9902", Assert.Single(refs).Id.ToString());
        Assert.Contains("resultCount=0", Assert.ThrowsAny<System.Exception>(() => Program.Call("IBaseDataService", "CheckBaseDataRefInfo", JArray.Parse("['BD_Department',[9902],'System.Int64',null,0]"))).InnerException.Message);
        // A call that leaves this reference out does not leave it out for the next caller.
        Program.Call("IBaseDataService", "CheckBaseDataRefInfo", JArray.Parse("['BD_Department',[9902],'System.Int64',[{ObjectTypeId:'BOS_ObjectType',RefObjectTypeId:'BD_Department',TableName:'T_BD_DEPARTMENT',FieldName:'FMASTERID'}],-1]"));
        Assert.Equal("9902", Assert.Single((List<BaseDataRefResult>)Program.Call("IBaseDataService", "CheckBaseDataRefInfo", JArray.Parse("['BD_Department',[9902],'System.Int64',null,-1]"))).Id.ToString());
    }
}
