using System;
using System.Collections.Generic;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;
using System.Linq;
using Kingdee.BOS.Core.Metadata.SystemElement;

// IBusinessDataService's jobs on the test bill (tests/data/BOS_TestBill.sql) and its tables, as the host resolves and calls them.
public class BusinessDataServiceTests
{
    private readonly Context ctx = Program.Start();

    public BusinessDataServiceTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(BusinessDataServiceTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
    }

    [Fact]
    public void BillTypeParametersAreSavedAsXmlAndReadBackOrDefaulted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLTYPE WHERE FBILLTYPEID IN ('t21bt', 't21none'); INSERT INTO T_BAS_BILLTYPE (FBILLTYPEID) VALUES ('t21bt')");
        Assert.True((bool)Program.Call("IBusinessDataService", "SaveBillTypePara", JArray.Parse("['BOS_TestBill','t21bt',{'FNote':'t21 note'}]")));
        Assert.Equal("t21 note", ((DynamicObject)Program.Call("IBusinessDataService", "LoadBillTypePara", JArray.Parse("['BOS_TestBill','t21bt',false]")))["Note"]);
        Assert.Equal("", ((DynamicObject)Program.Call("IBusinessDataService", "LoadBillTypePara", JArray.Parse("['BOS_TestBill','t21none',false]")))["Note"]);
        Assert.False((bool)Program.Call("IBusinessDataService", "SaveBillTypePara", JArray.Parse("['BOS_TestBill','t21none',{'FNote':'x'}]")));
    }

    [Fact]
    public void SetStateWritesOneFieldOfTheListedRowsOnly()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FID IN (2221, 2222); INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (2221, 'T22-1', 'A'), (2222, 'T22-2', 'A')");
        Program.Call("IBusinessDataService", "SetState", JArray.Parse("['T_TEST_BILL','FDOCUMENTSTATUS','C','FID',[2221]]"));
        Assert.Equal("C", DBUtils.ExecuteScalar<string>(ctx, "SELECT FDOCUMENTSTATUS FROM T_TEST_BILL WHERE FID = 2221", null));
        Assert.Equal("A", DBUtils.ExecuteScalar<string>(ctx, "SELECT FDOCUMENTSTATUS FROM T_TEST_BILL WHERE FID = 2222", null));
    }

    [Fact]
    public void ClearingSharedCacheRemovesTheKeysHereWithoutAManagementCentre()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("t23region", "t23area");
        cache.Put("k1", "v1");
        cache.Put("k2", "v2");
        Program.Call("IBusinessDataService", "ClearCache", JArray.Parse("['t23region','t23area',['k1']]"));
        Assert.Null(cache.Get("k1"));
        Assert.Equal("v2", cache.Get("k2"));
    }

    [Fact]
    public void WithoutAWebRequestTheFileServerUrlIsEmpty()
    {
        Assert.Equal("", Program.Call("IBusinessDataService", "GetFileServerUrl", new JArray()));
    }

    [Fact]
    public void AttachmentsOfABillAreFilteredByItsTypeAndId()
    {
        Assert.Equal(" FBILLTYPE = 'BOS_TestBill' AND FINTERID = '2281' ",
            Program.Call("IBusinessDataService", "GetAttachmentListFilter", JArray.Parse("[{'BillType':'BOS_TestBill','BillInterID':'2281'},'BOS_TestBill']")));
        Assert.Equal("", Program.Call("IBusinessDataService", "GetAttachmentListFilter", JArray.Parse("[null,'BOS_TestBill']")));
    }

    [Fact]
    public void ABillOpensOnlyWhereItsFormIsNotUnderPermissionControl()
    {
        // The test bill as form T29_Bill, under permission control (which the user's roles don't pass) and then not.
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T29_Bill'; DELETE FROM T_SEC_OBJECTTYPEPERMISSION WHERE FOBJECTTYPEID = 'T29_Bill';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML)"
            + " SELECT 'T29_Bill', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, REPLACE(FKERNELXML, 'BOS_TestBill', 'T29_Bill') FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestBill';"
            + " INSERT INTO T_SEC_OBJECTTYPEPERMISSION (FOBJECTTYPEID, FPERMISSIONCONTROL) VALUES ('T29_Bill', 1)");
        var answer = (Dictionary<string, object>)Program.Call("IBusinessDataService", "TryGetStatusByFuncDataAuth", JArray.Parse("['T29_Bill','','2291',0]"));
        Assert.False((bool)answer["return"]);
        DBUtils.Execute(ctx, "UPDATE T_SEC_OBJECTTYPEPERMISSION SET FPERMISSIONCONTROL = 0 WHERE FOBJECTTYPEID = 'T29_Bill'");
        answer = (Dictionary<string, object>)Program.Call("IBusinessDataService", "TryGetStatusByFuncDataAuth", JArray.Parse("['T29_Bill','','2291',0]"));
        Assert.True((bool)answer["return"]);
        // With no "only the creator modifies" rule the bill opens for editing.
        Assert.Equal(Kingdee.BOS.Core.Metadata.OperationStatus.EDIT, answer["status"]);
    }

    [Fact]
    public void DeletingGroupsOfAFormWithoutThatGroupingFailsForEachNode()
    {
        var results = (Kingdee.BOS.Core.DynamicForm.OperateResultCollection)Program.Call("IDeleteService", "DeleteFormGroup", JArray.Parse("['BOS_TestBill','t26',[1]]"));
        Assert.Equal("分组纬度不存在，无法进行删除操作", Assert.Single(results).Message);
    }

    [Fact]
    public void ASingleTypeSequenceIsNotMadeOnThisDatabase()
    {
        // The code asks the kernel XML in SQL Server's and Oracle's ways only; on other databases the form is not applicable.
        Assert.Equal(0, Program.Call("IBusinessDataService", "ChangeBaseDataSeqType", new JArray("BD_Department")));
    }

    [Fact]
    public void TheConsolesSubSystemsAreThoseOfItsFormsEachWithItsName()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_SUBSYSTEM_L WHERE FID IN ('T24S', 'T24X', 'T24O'); DELETE FROM T_META_SUBSYSTEM WHERE FID IN ('T24S', 'T24X', 'T24O');"
            + " DELETE FROM T_META_CONSOLEDETAIL WHERE FDETAILFUNCID IN ('T24D', 'T24E'); DELETE FROM T_META_OBJECTTYPE WHERE FID IN ('T24_BILL', 'T24_OFF');"
            + " INSERT INTO T_META_SUBSYSTEM (FID) VALUES ('T24S'), ('T24X'), ('T24O'); INSERT INTO T_META_SUBSYSTEM_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('T24S', 'T24S', 2052, '子系统24'), ('T24X', 'T24X', 2052, '无单据'), ('T24O', 'T24O', 2052, '已禁用');"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID) VALUES ('T24_BILL', 100, 'T24S'), ('T24_OFF', 100, 'T24O');"
            + " INSERT INTO T_META_CONSOLEDETAIL (FDETAILFUNCID, FOBJECTID, FSTATUS) VALUES ('T24D', 'T24_BILL', '1'), ('T24E', 'T24_OFF', '0')");
        try
        {
            var subSystems = (List<SubSystem>)Program.Call("IBusinessDataService", "GetConsoleSubSystem", new JArray());
            Assert.Equal("子系统24", subSystems.Single(s => (string)s["Id"] == "T24S").Name[2052]);
            Assert.DoesNotContain(subSystems, s => (string)s["Id"] == "T24X");
            Assert.DoesNotContain(subSystems, s => (string)s["Id"] == "T24O");
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID IN ('T24_BILL', 'T24_OFF')");
        }
    }
}
