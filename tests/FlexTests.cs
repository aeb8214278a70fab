using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

// IFlexService: flex types, auxiliary properties enabled per organisation and flex item names.
public class FlexTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void FlexTypeIsFoundByIdOrFormWithItsNameInTheUserLocale()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FLEX WHERE FID = 90401; DELETE FROM T_BAS_FLEX_L WHERE FID = 90401;"
            + " INSERT INTO T_BAS_FLEX (FID, FFORMID) VALUES (90401, 't2-flexform'); INSERT INTO T_BAS_FLEX_L (FID, FLOCALEID, FNAME) VALUES (90401, 2052, '仓位'), (90401, 1033, 'Location')");
        var byId = (FlexType)Program.Call("FlexService", "GetFlexType", new JArray { 90401 });
        Assert.Equal("t2-flexform", byId.FormId);
        Assert.Equal("仓位", ((DynamicObject)byId)["FNAME"]);
        Assert.Equal("90401", ((FlexType)Program.Call("FlexService", "GetFlexType", new JArray { "t2-flexform" })).Id);
        Assert.Null(Program.Call("FlexService", "GetFlexType", new JArray { 90409 }));
    }

    [Fact]
    public void AuxPropertiesAreTheAuditedOnesEnabledInEachOrganisation()
    {
        CacheUtil.ClearCache(ctx.DBId, "BD_ORG_AUXPROPERTY", "AllOrgAuxProperty");
        DBUtils.Execute(ctx, "DELETE FROM T_BD_FLEXAUXPROPERTY WHERE FID BETWEEN 90411 AND 90419; DELETE FROM T_BD_FLEXAUXPROPERTYENTITY WHERE FID BETWEEN 90411 AND 90419;"
            + " INSERT INTO T_BD_FLEXAUXPROPERTY VALUES (90411, 'COLOR', 'C'), (90412, 'SIZE', 'C'), (90413, 'DRAFT', 'A');"
            + " INSERT INTO T_BD_FLEXAUXPROPERTYENTITY (FID, FORGANIZATIONID, FISENABLE) VALUES (90411, 9041, '1'), (90411, 9041, '1'), (90412, 9041, '0'), (90412, 9042, '1'), (90413, 9041, '1')");
        var org1 = (Dictionary<long, string>)Program.Call("IFlexService", "GetAuxPropIdByOrgId", new JArray { 9041 });
        Assert.Equal(new Dictionary<long, string> { { 90411, "COLOR" } }, org1);
        Assert.Equal("SIZE", ((Dictionary<long, string>)Program.Call("IFlexService", "GetAuxPropIdByOrgId", new JArray { 9042 }))[90412]);
        Assert.Empty((Dictionary<long, string>)Program.Call("IFlexService", "GetAuxPropIdByOrgId", new JArray { 9049 }));
    }

    [Fact]
    public void FlexItemNamesAreKeyedByTheUpperCaseNumber()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_FLEXITEMPROPERTY WHERE FID BETWEEN 90421 AND 90429; DELETE FROM T_BD_FLEXITEMPROPERTY_L WHERE FID BETWEEN 90421 AND 90429;"
            + " INSERT INTO T_BD_FLEXITEMPROPERTY VALUES (90421, 't2_lot'), (90422, 't2_bin');"
            + " INSERT INTO T_BD_FLEXITEMPROPERTY_L (FID, FLOCALEID, FNAME) VALUES (90421, 2052, '批号'), (90421, 1033, 'Lot')");
        var names = (Dictionary<string, string>)Program.Call("IFlexService", "GetFlexTypeName", new JArray());
        Assert.Equal("批号", names["T2_LOT"]);
        Assert.True(names.ContainsKey("T2_BIN"));
        var all = (Dictionary<string, LocaleValue>)Program.Call("IFlexService", "GetFlexTypeNameAllLang", new JArray());
        Assert.Equal("Lot", all["T2_LOT"][1033]);
        Assert.False(all.ContainsKey("T2_BIN"));
    }

    [Fact]
    public void StockLocationsAreTheAuditedEnabledFlexValues()
    {
        CacheUtil.ClearCache(ctx.DBId, "FlexValueProperty");
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FLEXVALUES WHERE FID BETWEEN 90421 AND 90429;"
            + " INSERT INTO T_BAS_FLEXVALUES (FID, FFLEXNUMBER, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES"
            + " (90421, 'BIN', 'C', 'A'), (90422, 'OLD', 'C', 'B'), (90423, 'NEW', 'A', 'A')");
        var locations = (Dictionary<long, string>)Program.Call("IFlexService", "GetStockLocId", new JArray());
        Assert.Equal("BIN", locations[90421]);
        Assert.False(locations.ContainsKey(90422) || locations.ContainsKey(90423));
    }

    [Fact]
    public void BaseDataThatIsNoFlexSourceIsDeletedWithoutAFlexCheck()
    {
        // The departments' form is no flex value source here (no T_BD_FLEXITEMPROPERTY row takes its values), so its delete is not held.
        var dept = ((Kingdee.BOS.Core.Metadata.FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BD_Department", true)).BusinessInfo;
        var validateContext = new Kingdee.BOS.Core.Validation.ValidateContext(default(Kingdee.BOS.Core.DynamicForm.Enum_TimingPoint), dept, null, "Delete", false);
        var row = new DynamicObject(dept.GetDynamicObjectType());
        new Kingdee.BOS.App.Core.FlexDeleteValidator().Validate(new[] { new Kingdee.BOS.Core.ExtendedDataEntity(row, 0, 0) }, validateContext, ctx);
        Assert.Empty(validateContext.Error());
    }

    [Fact]
    public void ABillWithoutFlexFieldsSavesNoFlexValues()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(FlexTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        var bill = ((Kingdee.BOS.Core.Metadata.FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BOS_TestBill", true)).BusinessInfo;
        var doc = new DynamicObject(bill.GetDynamicObjectType());
        doc["Note"] = "t51";
        new Kingdee.BOS.App.Core.FlexSaveService(ctx, "Save").SaveFlexFixedColumn(bill, new[] { doc });
        Assert.Equal("t51", doc["Note"]);
    }

    [Fact]
    public void MaterialUsedAsADimensionInAVoucherOfItsOrganisationIsNotDeleted()
    {
        // Materials are a flex value source: dimension FF90431's combination 90431 holds master 90431, used by a voucher of book 90431 of organisation 9043.
        DBUtils.Execute(ctx, "ALTER TABLE T_BD_FLEXITEMDETAILV ADD COLUMN IF NOT EXISTS FF90431 bigint NOT NULL DEFAULT 0;"
            + " DELETE FROM T_BD_FLEXITEMPROPERTY WHERE FID = 90431; DELETE FROM T_BD_FLEXITEMDETAILV WHERE FID = 90431; DELETE FROM T_GL_VOUCHER WHERE FVOUCHERID = 90431;"
            + " DELETE FROM T_GL_VOUCHERENTRY WHERE FENTRYID = 90431; DELETE FROM T_BD_ACCOUNTBOOK WHERE FBOOKID = 90431; DELETE FROM T_ORG_ACCTSYSENTRY WHERE FENTRYID = 90431;"
            + " DELETE FROM T_ORG_ACCTSYSDETAIL WHERE FENTRYID = 90431; DELETE FROM T_BD_MATERIAL WHERE FMATERIALID IN (90431, 90432);"
            + " INSERT INTO T_META_LOOKUPCLASS (FFORMID, FID, FTABLENAME, FPKFIELDNAME, FPKFIELDTYPE, FNUMBERFIELDNAME, FORGFIELDNAME, FMASTERIDFIELDNAME)"
            + " VALUES ('BD_MATERIAL', 'BD_MATERIAL', 'T_BD_MATERIAL', 'FMATERIALID', 1, 'FNUMBER', 'FUSEORGID', 'FMASTERID') ON CONFLICT DO NOTHING;"
            + " INSERT INTO T_META_BASEDATATYPE (FBASEDATATYPEID, FSTRATEGYTYPE) VALUES ('BD_MATERIAL', '2') ON CONFLICT DO NOTHING;"
            + " INSERT INTO T_BD_FLEXITEMPROPERTY (FID, FFLEXNUMBER, FVALUETYPE, FVALUESOURCE, FDOCUMENTSTATUS) VALUES (90431, 'FF90431', '0', 'BD_MATERIAL', 'C');"
            + " INSERT INTO T_BD_FLEXITEMDETAILV (FID, FF90431) VALUES (90431, 90431); INSERT INTO T_GL_VOUCHER (FVOUCHERID, FACCOUNTBOOKID) VALUES (90431, 90431);"
            + " INSERT INTO T_GL_VOUCHERENTRY (FENTRYID, FVOUCHERID, FDETAILID) VALUES (90431, 90431, 90431);"
            + " INSERT INTO T_BD_ACCOUNTBOOK (FBOOKID, FNUMBER, FACCTSYSTEMID, FACCOUNTORGID) VALUES (90431, 'B43', 90431, 9043);"
            + " INSERT INTO T_ORG_ACCTSYSENTRY (FENTRYID, FACCTSYSTEMID, FMAINORGID) VALUES (90431, 90431, 9043); INSERT INTO T_ORG_ACCTSYSDETAIL (FENTRYID, FSUBORGID) VALUES (90431, 9043);"
            + " INSERT INTO T_BD_MATERIAL (FMATERIALID, FMASTERID, FNUMBER, FUSEORGID) VALUES (90431, 90431, 'M43', 9043), (90432, 90432, 'M44', 9043)");
        try
        {
            var material = ((Kingdee.BOS.Core.Metadata.FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BD_MATERIAL", true)).BusinessInfo;
            var validateContext = new Kingdee.BOS.Core.Validation.ValidateContext(default(Kingdee.BOS.Core.DynamicForm.Enum_TimingPoint), material, null, "Delete", false);
            var rows = new[] { 90431L, 90432L }.Select((id, i) =>
            {
                var row = new DynamicObject(material.GetDynamicObjectType());
                row[0] = id;
                row["msterID"] = id;
                row["UseOrgId_Id"] = 9043L;
                return new Kingdee.BOS.Core.ExtendedDataEntity(row, i, 0);
            }).ToArray();
            new Kingdee.BOS.App.Core.FlexDeleteValidator().Validate(rows, validateContext, ctx);
            var error = Assert.Single(validateContext.Error());
            Assert.Equal("90431", error.BillPKID);
            Assert.Contains("B43", error.Message);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BD_FLEXITEMPROPERTY WHERE FID = 90431");
        }
    }

    [Fact]
    public void FlexValuesOfEntryRowsAreFoundOrInsertedOnceAndTheirIdsWrittenBack()
    {
        // Dimension FF90511 is the only one in use here (test data BOS_TestFlexBill.sql); a combination of it is stored beforehand.
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(FlexTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestFlexBill.sql"))
            + " UPDATE T_BD_FLEXITEMPROPERTY SET FDOCUMENTSTATUS = 'A' WHERE FID <> 90511; DELETE FROM T_BD_FLEXITEMDETAILV WHERE FF90511 IS NOT NULL;"
            + " INSERT INTO T_BD_FLEXITEMDETAILV (FID, FF90511) VALUES (90511, 'red')");
        var bill = ((FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BOS_TestFlexBill", true)).BusinessInfo;
        var doc = new DynamicObject(bill.GetDynamicObjectType());
        var rows = (DynamicObjectCollection)doc["FEntity"];
        foreach (string color in new[] { "red", "blue", "blue", " " })
        {
            var row = new DynamicObject(rows.DynamicCollectionItemPropertyType);
            var flex = new DynamicObject(((Kingdee.BOS.Orm.Metadata.DataEntity.DynamicComplexProperty)row.DynamicObjectType.Properties["Flex"]).ComplexPropertyType);
            flex["F90511"] = color;
            row["Flex"] = flex;
            rows.Add(row);
        }
        new Kingdee.BOS.App.Core.FlexSaveService(ctx, "Save").SaveFlexFixedColumn(bill, new[] { doc });
        long blue = DBUtils.ExecuteScalar<long>(ctx, "SELECT FID FROM T_BD_FLEXITEMDETAILV WHERE FF90511 = 'blue'", 0);
        Assert.Equal(new object[] { 90511L, blue, blue, 0L }, rows.Select(r => (object)System.Convert.ToInt64(r["Flex_Id"])).ToArray());
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BD_FLEXITEMDETAILV WHERE FF90511 IS NOT NULL", 0));
    }
}
