using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData.Visible;
using Newtonsoft.Json.Linq;
using Xunit;

// The pre-insert data services (AbstractInsertDataService) as the platform's pre-insert tool calls them: Generate for a
// form and locale, Clear at the end.
public class PreInsertDataTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SingleOrgVisibilityIsGeneratedFromTheFormsRowsAndNotForOtherLocales()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_SINGLEORGVISIBLE WHERE FFORMID LIKE 'T23%';"
            + " INSERT INTO T_META_SINGLEORGVISIBLE VALUES ('T23_BILL', 'FA', 1), ('T23_BILL', 'FB', 0), ('T23_OTHER', 'FC', 1)");
        var service = new SingleOrgVisiblePIDService();
        var visible = (SingleOrgVisibles)Assert.Single(service.Generate(ctx, new FormMetadata { Id = "T23_BILL" }, 0));
        Assert.Equal(new[] { "FA:1", "FB:0" }, visible.items.Select(i => i.FieldKey + ":" + i.NotVisible).OrderBy(s => s));
        Assert.Null(service.Generate(ctx, new FormMetadata { Id = "T23_BILL" }, 2052));
        Assert.Null(service.Generate(ctx, new FormMetadata { Id = "T23_NONE" }, 0));

        visible.items.ForEach(i => i.NotVisible = 1 - i.NotVisible);
        visible.items.Add(new SingleOrgVisible { FieldKey = "FD", NotVisible = 1 });
        service.ExecuteUpdate(ctx, visible, true);
        Assert.Equal("FA:1,FB:0,FD:1", DBUtils.ExecuteScalar<string>(ctx,
            "SELECT string_agg(FFIELDKEY || ':' || FNOTVISIBLE, ',' ORDER BY FFIELDKEY) FROM T_META_SINGLEORGVISIBLE WHERE FFORMID = 'T23_BILL'"));
    }

    [Fact]
    public void ClearingDropsGrantedFunctionPermissionsAndResetsTheFixedPermissionItem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_FUNCPERMISSIONENTRY WHERE FENTRYID BETWEEN 2371 AND 2379;"
            + " INSERT INTO T_SEC_FUNCPERMISSIONENTRY VALUES (2371, '1'), (2372, '0')");
        Program.Call("SyncPermissionItemService", "Clear", new JArray());
        Assert.Equal("2372", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FENTRYID::text, ',') FROM T_SEC_FUNCPERMISSIONENTRY WHERE FENTRYID BETWEEN 2371 AND 2379"));
        Program.Call("PermissionObjectPIDService", "Clear", new JArray());
        Program.Call("PermissionObjectPIDService", "Clear", new JArray());
        Assert.Equal("6e44119a58cb4a8e86f6c385e14a17ad", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FPREPERITEMID, ',') FROM T_SEC_PERMISSIONITEMENTRY WHERE FITEMID = '4ce350fdd203407cab4939d50f0022cc'"));
    }

    [Fact]
    public void ClearingRepairsBaseDataTypesCreatorDateAndSubsystem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_BASEDATATYPE WHERE FBASEDATATYPEID IN ('BOS_ExportRecord', 'T23_NOFORM');"
            + " INSERT INTO T_META_BASEDATATYPE (FBASEDATATYPEID, FCREATORID) VALUES ('BOS_ExportRecord', 0), ('T23_NOFORM', 7)");
        Program.Call("BaseDataTypePIDService", "Clear", new JArray());
        Assert.Equal("16394/BOS,7/", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FCREATORID || '/' || COALESCE(FSUBSYSTEMID, ''), ',' ORDER BY FBASEDATATYPEID)"
            + " FROM T_META_BASEDATATYPE WHERE FBASEDATATYPEID IN ('BOS_ExportRecord', 'T23_NOFORM') AND FCREATEDATE IS NOT NULL"));
    }

    [Fact]
    public void ALookupClassIsGeneratedForBaseDataOnly()
    {
        var lookup = Assert.Single((System.Collections.IEnumerable)Program.Call("LookUpObjectPIDService", "Generate", new JArray("SEC_User", 0)));
        Assert.Equal("T_SEC_USER/FUSERID", Newtonsoft.Json.Linq.JObject.FromObject(lookup)["TableName"] + "/" + Newtonsoft.Json.Linq.JObject.FromObject(lookup)["PkFieldName"]);
        Assert.Null(Program.Call("LookUpObjectPIDService", "Generate", new JArray("BOS_ExportRecord", 0)));
        Assert.Null(Program.Call("LookUpObjectPIDService", "Generate", new JArray("SEC_User", 2052)));
    }

    [Fact]
    public void AReportFormsDefinitionIsGeneratedAndWrittenBackOverWhatIsStored()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_DEVREPORT WHERE FREPORTID = 'BOS_ExportRecord'; DELETE FROM T_BOS_DEVREPORT_L WHERE FREPORTID = 'BOS_ExportRecord';"
            + " INSERT INTO T_BOS_DEVREPORT (FREPORTID, FBILLFORMID, FSUBSYSTEMID, FREPORTTYPE) VALUES ('BOS_ExportRecord', 'T23_BILL', 'BOS', 2)");
        var form = (FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BOS_ExportRecord", true);
        var service = new ReportPIDService();
        var report = (Kingdee.BOS.Core.Metadata.PreInsertData.ReportData)Assert.Single(service.Generate(ctx, form, 0));
        Assert.Equal("T23_BILL", report.BillFormId);

        DBUtils.Execute(ctx, "UPDATE T_BOS_DEVREPORT SET FBILLFORMID = 'changed' WHERE FREPORTID = 'BOS_ExportRecord'");
        service.ExecuteUpdate(ctx, report, true);
        Assert.Equal("T23_BILL", DBUtils.ExecuteScalar<string>(ctx, "SELECT FBILLFORMID FROM T_BOS_DEVREPORT WHERE FREPORTID = 'BOS_ExportRecord'"));
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_DEVREPORT WHERE FREPORTID = 'BOS_ExportRecord'");
        service.ExecuteUpdate(ctx, report, true);
        Assert.Equal("T23_BILL/2", DBUtils.ExecuteScalar<string>(ctx, "SELECT FBILLFORMID || '/' || FREPORTTYPE FROM T_BOS_DEVREPORT WHERE FREPORTID = 'BOS_ExportRecord'"));
    }

    [Fact]
    public void PermissionItemsOfDerivedFormsAreSynchronisedOnce()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_PERMISSIONITEMSYN WHERE FBASEOBJECTTYPEID = 'T23_BASE'");
        var sync = new Kingdee.BOS.Core.Metadata.PreInsertData.Permission.PermissionItemSync { BaseObjectTypeId = "T23_BASE" };
        Kingdee.BOS.Core.Metadata.PreInsertData.PermissionObject permissionObject = null;
        sync.TryGetPermissionObject("T23_PO", ref permissionObject);
        permissionObject.items.Add(new Kingdee.BOS.Core.Metadata.PreInsertData.PermissionItem { Id = "p1" });
        var service = new SyncPermissionItemService();
        service.ExecuteUpdate(ctx, sync, true);
        permissionObject.items.Add(new Kingdee.BOS.Core.Metadata.PreInsertData.PermissionItem { Id = "p2" });
        service.ExecuteUpdate(ctx, sync, true);
        Assert.Equal("T23_PO/p1,T23_PO/p2", DBUtils.ExecuteScalar<string>(ctx,
            "SELECT string_agg(FPERMISSIONOBJECTID || '/' || FPERMISSIONITEMID, ',' ORDER BY FPERMISSIONITEMID) FROM T_SEC_PERMISSIONITEMSYN WHERE FBASEOBJECTTYPEID = 'T23_BASE'"));
    }

    // A derived form stores what it changes over its base's elements (its form element keeps the base's id).
    [Fact]
    public void TheUnconfiguredPermissionItemOfADerivedFormsOperationIsGenerated()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(PreInsertDataTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql"))
            + "; DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T23_DERIVED'; DELETE FROM T_SEC_OBJECTTYPEPERMISSION WHERE FOBJECTTYPEID = 'T23_DERIVED'; DELETE FROM T_SEC_PERMISSIONOBJECTENTRY WHERE FITEMID = 'T23_PO2';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FINHERITPATH, FBASEOBJECTID, FKERNELXML) VALUES ('T23_DERIVED', 100, 'BOS', '1', '1', 0, ',BOS_TestBill,', 'BOS_TestBill',"
            + " '<FormMetadata><Id>T23_DERIVED</Id><ModelTypeId>100</ModelTypeId><BusinessInfo><Elements><Form><Id>BOS_TestBill</Id><PermissionObjectId>T23_PO2</PermissionObjectId>"
            + "<FormOperations><FormOperation><Id>Audit</Id><PermissionItemId>pi-audit</PermissionItemId></FormOperation></FormOperations></Form></Elements></BusinessInfo></FormMetadata>');"
            + " INSERT INTO T_SEC_OBJECTTYPEPERMISSION (FOBJECTTYPEID, FPERMISSIONOBJECTID) VALUES ('T23_DERIVED', 'T23_PO2');"
            + " INSERT INTO T_SEC_PERMISSIONOBJECTENTRY (FENTRYID, FITEMID, FPERMISSIONITEMID) VALUES ('t23pe1', 'T23_PO2', 'pi-view')");
        var sync = (Kingdee.BOS.Core.Metadata.PreInsertData.Permission.PermissionItemSync)Assert.Single(new SyncPermissionItemService().Generate(ctx, new FormMetadata { Id = "BOS_TestBill", ModelTypeId = 100 }, 0));
        var permissionObject = Assert.Single(sync.PermissionObjects);
        Assert.Equal("T23_PO2:pi-audit", permissionObject.Id + ":" + Assert.Single(permissionObject.items).Id);
    }

    [Fact]
    public void AFormsCodeRulesAreExportedWithTheirSegmentsOrTheirNamesInTheLocale()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLCODERULE WHERE FRULEID = 'tcr1'; DELETE FROM T_BAS_BILLCODERULE_L WHERE FRULEID = 'tcr1'; DELETE FROM T_BAS_BILLCODERULEENTRY WHERE FRULEID = 'tcr1';"
            + " INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID, FISDEFAULT) VALUES ('tcr1', 'SEC_User', '1');"
            + " INSERT INTO T_BAS_BILLCODERULE_L VALUES ('tcl1', 'tcr1', 2052, '用户编码', ' ');"
            + " INSERT INTO T_BAS_BILLCODERULEENTRY (FENTRYID, FRULEID, FSEQ, FPROJECTTYPE, FPROJECTVALUE, FLENGTH) VALUES ('2381', 'tcr1', 1, '1', 'U', 1), ('2382', 'tcr1', 2, '3', '', 4)");
        var rules = (BillCodeRuleCollection)Assert.Single((System.Collections.IEnumerable)Program.Call("BillCodeRulePIDService", "Generate", JArray.Parse("['SEC_User',0]")));
        var rule = Assert.Single(rules.BillCodeRules);
        Assert.True(rule.IsDefault);
        Assert.Equal(new[] { "2381", "2382" }, rule.RuleEntryList.Select(e => e.Id));
        var names = (BillCodeRuleObjects_L)Assert.Single((System.Collections.IEnumerable)Program.Call("BillCodeRulePIDService", "Generate", JArray.Parse("['SEC_User',2052]")));
        Assert.Equal("用户编码", Assert.Single(names.Items).Name);
    }

    [Fact]
    public void ATypeControlledFormsAssistantComboAndBillTypeFieldsSeedItsTypeAssistantDataEnumAndBillTypeNeed()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(PreInsertDataTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestSeedBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ASSISTANTDATA WHERE FID = 'T23_AST'; DELETE FROM T_BAS_ASSISTANTDATA_L WHERE FID = 'T23_AST'; DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FID = 'T23_AST';"
            + " DELETE FROM T_BAS_ASSISTANTDATAENTRY_L WHERE FENTRYID = 'T23_ASTR'; DELETE FROM T_META_FORMENUM WHERE FID = 'T23_ENUM'; DELETE FROM T_META_FORMENUM_L WHERE FID = 'T23_ENUM';"
            + " DELETE FROM T_META_FORMENUMITEM WHERE FID = 'T23_ENUM'; DELETE FROM T_META_FORMENUMITEM_L WHERE FENUMID = 'T23_ENUMA';"
            + " INSERT INTO T_BAS_ASSISTANTDATA (FID, FNUMBER, FSUBSYSTEMID) VALUES ('T23_AST', 'T23AST', 'BOS'); INSERT INTO T_BAS_ASSISTANTDATA_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('2301', 'T23_AST', 2052, '颜色');"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID, FNUMBER, FMASTERID) VALUES ('T23_ASTR', 'T23_AST', 'R', 'T23_ASTR'); INSERT INTO T_BAS_ASSISTANTDATAENTRY_L (FPKID, FENTRYID, FLOCALEID, FDATAVALUE) VALUES ('2302', 'T23_ASTR', 2052, '红');"
            + " INSERT INTO T_META_FORMENUM (FID, FCATEGORY, FISSYSPRESET) VALUES ('T23_ENUM', 1, '1'); INSERT INTO T_META_FORMENUM_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('T23_ENUML', 'T23_ENUM', 2052, '种类');"
            + " INSERT INTO T_META_FORMENUMITEM (FENUMID, FID, FVALUE, FSEQ) VALUES ('T23_ENUMA', 'T23_ENUM', 'A', 1); INSERT INTO T_META_FORMENUMITEM_L (FPKID, FENUMID, FLOCALEID, FCAPTION) VALUES ('T23_ENUMAL', 'T23_ENUMA', 2052, '甲')");
        System.Func<string, int, object> generate = (service, locale) => Assert.Single((System.Collections.IEnumerable)Program.Call(service, "Generate", new JArray("BOS_TestSeedBill", locale)));
        var color = (Kingdee.BOS.Core.Metadata.PreInsertData.Assistant.AssistantPreData_L)generate("AssistantDataPIDService", 2052);
        Assert.Equal("T23_AST/颜色/T23_ASTR/红", color.Id + "/" + color.Name + "/" + Assert.Single(color.items).Id + "/" + color.items[0].DataValue);
        var service = new AssistantDataPIDService();
        var neutral = Assert.Single(service.Generate(ctx, (FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BOS_TestSeedBill", true), 0));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FID = 'T23_AST'; UPDATE T_BAS_ASSISTANTDATA SET FNUMBER = 'kept' WHERE FID = 'T23_AST'");
        service.ExecuteUpdate(ctx, neutral, true);
        Assert.Equal("kept/R", DBUtils.ExecuteScalar<string>(ctx, "SELECT h.FNUMBER || '/' || e.FNUMBER FROM T_BAS_ASSISTANTDATA h JOIN T_BAS_ASSISTANTDATAENTRY e ON e.FID = h.FID WHERE h.FID = 'T23_AST'"));
        var kind = (EnumType)generate("EnumTypePIDService", 0);
        Assert.Equal("T23_ENUM/A", kind.Id + "/" + Assert.Single(kind.items).Value);
        Assert.Equal("种类", ((EnumType_L)generate("EnumTypePIDService", 2052)).Name);
        var type = (Kingdee.BOS.Core.Metadata.PreInsertData.DataType.BaseDataType)generate("BaseDataTypePIDService", 0);
        Assert.Equal("BOS_TestSeedBill/2/BOS", type.Number + "/" + type.DataType + "/" + type.SubSystemId);
        var need = (NeedTypeBill)generate("NeedTypeBillPIDService", 0);
        Assert.Equal("BOS_TestSeedBill/BOS/C/A", need.Number + "/" + need.SubSystemId + "/" + need.DocumentStatus + "/" + need.ForbidStatus);
    }

    [Fact]
    public void AFormWithBillTypesIsRegisteredOnceAndNamedOnlyWhereRegistered()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_NEEDTYPEBILL WHERE FBILLFORMID IN ('T23_NEED', 'T23_NONE'); DELETE FROM T_META_NEEDTYPEBILL_L WHERE FBILLFORMID IN ('T23_NEED', 'T23_NONE')");
        Program.Call("NeedTypeBillPIDService", "ExecuteUpdate", JArray.Parse("[{'FormOldId':null,'Number':'T23_NEED','SubSystemId':'BOS','DocumentStatus':'C','ForbidStatus':'A','Id':'T23_NEED'}, true]"));
        Program.Call("NeedTypeBillPIDService", "ExecuteUpdate", JArray.Parse("[{'FormOldId':'T23_NEED','Number':'T23_NONE','DocumentStatus':'C','ForbidStatus':'A','Id':'T23_NONE'}, true]"));
        var service = new NeedTypeBillPIDService();
        foreach (string id in new[] { "T23_NEED", "T23_NONE" })
        {
            service.ExecuteUpdate(ctx, new NeedTypeBill_L { Id = id, LocaleId = 2052, Name = "需类型", Description = "需类型" }, true);
        }
        Assert.Equal("T23_NEED/C/需类型", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(t.FBILLFORMID || '/' || t.FDOCUMENTSTATUS || '/' || l.FNAME, ',')"
            + " FROM T_META_NEEDTYPEBILL t LEFT JOIN T_META_NEEDTYPEBILL_L l ON l.FBILLFORMID = t.FBILLFORMID WHERE t.FBILLFORMID IN ('T23_NEED', 'T23_NONE')"));
    }

    [Fact]
    public void SystemParametersOfAnOrganisationGoOutAsXmlAndComeBackOnlyWhereAbsentBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig' AND FORGID = 7262; DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 7262;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (7262, 'io262')");
        BusinessInfo info = Kingdee.BOS.App.Core.Utils.OrmUtil.GetBusinessInfo(ctx, "BOS_PlatformConfig");
        var entry = new Kingdee.BOS.Core.Metadata.PreInsertDataInXML.SystemParameterPreDataInXML
        {
            OrgNumber = "io262",
            ParameterObjID = "BOS_PlatformConfig",
            Parameters = new Kingdee.BOS.Serialization.DcxmlSerializer(new Kingdee.BOS.Serialization.DynamicObjectDcxmlBinder(info)).SerializeToString(new Kingdee.BOS.Orm.DataEntity.DynamicObject(info.GetDynamicObjectType()))
        };
        var service = new Kingdee.BOS.App.Core.PreInsertDataInXML.SystemParameterPreData();
        var entries = new System.Collections.Generic.List<Kingdee.BOS.Core.Metadata.PreInsertDataInXML.SystemParameterPreDataInXML> { entry };
        Assert.Contains("licence", Assert.Throws<KDException>(() => service.Execute(ctx, entries)).Message);
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BOS_PlatformConfig', 7262, 0, 0, '<p/>')");
        Assert.StartsWith("已经存在:", Assert.Single(service.Execute(ctx, entries)).Message);
        string xml = (string)Program.Call("ISQLScriptService", "GetBusinessDataXMLScript", JArray.Parse("['SystemParameter',['io262']]"));
        Assert.Contains("<OrgNumber>io262</OrgNumber>", xml);
        Assert.Contains("BOS_PlatformConfig", xml);
    }
}
