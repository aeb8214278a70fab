using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Validation;
using Newtonsoft.Json.Linq;
using Xunit;

// The validators a form's operations name, run as the operation service runs them (OperationService.Validate): the test bill, copied as
// FLT_Bill with a unique bill number on Save and the pushed-row check on Delete; bill 801 has its entry row 8011 pushed, bill 802 has not.
public class ValidationTests
{
    private readonly Context ctx = Program.Start();

    public ValidationTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(ValidationTests).Assembly.CodeBase).LocalPath);
        string data = Path.Combine(dir, "data", "BOS_TestBill.sql");
        // The test bill's own script, made into FLT_Bill with two more rules.
        string form = File.ReadAllText(File.Exists(data) ? data : Path.Combine(dir, "..", "..", "..", "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", "FLT_Bill")
            .Replace("</Validations></FormOperation>", "<FieldRepeatValidation><Id>NoRepeat</Id><Key>NoRepeat</Key><Express>FBillHead:FBillNo</Express></FieldRepeatValidation></Validations></FormOperation>")
            .Replace("<OperationName>删除</OperationName></FormOperation>", "<OperationName>删除</OperationName><Validations><IsPushValidation><Id>Pushed</Id><Key>Pushed</Key></IsPushValidation></Validations></FormOperation>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'FLT_Bill'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'FLT_Bill';" + form);
        DBUtils.Execute(ctx, ""
            + " DELETE FROM T_TEST_BILL WHERE FID IN (801, 802); DELETE FROM T_TEST_BILLENTRY WHERE FID IN (801, 802);"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO) VALUES (801, 'FLT001'), (802, 'FLT002');"
            + " INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME) VALUES (8011, 801, 1, 'M'), (8021, 802, 1, 'M');"
            + " DELETE FROM T_BF_TABLEDEFINE WHERE FTABLEID = 9; INSERT INTO T_BF_TABLEDEFINE VALUES (9, 'FLT_Bill', 'FEntity', 't_Test_BillEntry', 'T_TEST_BILLENTRY', 5009);"
            + " DELETE FROM T_BF_INSTANCEENTRY WHERE FROUTEID = 'rflt';"
            + " INSERT INTO T_BF_INSTANCEENTRY VALUES ('rflt', 'iflt', 1, 't_Test_BillEntry', 8011, 't_STK_InStockEntry', 31, '0', NOW(), 0)");
        // The table definitions are cached per database; the next read takes the rows above.
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new System.Collections.Generic.List<string> { "TableDefineCollection" });
    }

    // The test bill made into form `id` with `rules` on operation `op` (and the script changed by `edits`), validated as the operation service
    // validates `input`: documents on Save, bill ids otherwise.
    private IOperationResult Run(string id, string op, string rules, string input, params string[] edits)
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(ValidationTests).Assembly.CodeBase).LocalPath);
        string data = Path.Combine(dir, "data", "BOS_TestBill.sql");
        string form = File.ReadAllText(File.Exists(data) ? data : Path.Combine(dir, "..", "..", "..", "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", id);
        form = op == "Save" ? form.Replace("</Validations>", rules + "</Validations>") : form.Replace("<Operation>" + op + "</Operation>", "<Operation>" + op + "</Operation><Validations>" + rules + "</Validations>");
        for (int i = 0; i < edits.Length; i += 2)
        {
            form = form.Replace(edits[i], edits[i + 1]);
        }
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = '" + id + "'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = '" + id + "';" + form);
        return (IOperationResult)Program.Call("OperationService", "Validate", JArray.Parse("['" + id + "'," + input + ",'" + op + "',0,null]"));
    }

    [Fact]
    public void DeletingABillWhoseRowsWerePushedIsRefused()
    {
        var result = (IOperationResult)Program.Call("OperationService", "Validate", JArray.Parse("['FLT_Bill',[801,802],'Delete',0,null]"));
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal("801", error.BillPKID);
        Assert.Equal("不允许删除已经下推的数据行", error.Message);
        // On Save, new bills alone (no key yet) have no pushed rows to check, whichever table the form links first.
        Assert.Empty(Run("FLT_V12s", "Save", "<IsPushValidation><Id>P</Id><Key>P</Key></IsPushValidation>", "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M'}]}]",
            "<FormOperations>", "<LinkSet><LinkEntitys><LinkEntity><Id>L</Id><Key>L</Key><ParentEntityKey>FEntity</ParentEntityKey></LinkEntity></LinkEntitys></LinkSet><FormOperations>").ValidationErrors);
    }

    [Fact]
    public void ABillNumberInUseIsRefusedOnSave()
    {
        var result = (IOperationResult)Program.Call("OperationService", "Validate",
            JArray.Parse("['FLT_Bill',[{'FBillNo':'FLT001','FEntity':[{'FMaterialName':'M1'}]},{'FBillNo':'FLT009','FEntity':[{'FMaterialName':'M1'}]}],'Save',0,null]"));
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(0, error.DataEntityIndex);
        Assert.Contains("[FLT001]在当前系统中已经被使用", error.Message);
    }
    // A new bill's rows are compared among themselves, then through a session temp table that the ORM fills with them against the stored rows.
    [Fact]
    public void EntryRowsOfANewBillRepeatingAFieldCombinationAreRefused()
    {
        var result = Run("FLT_V6k", "Save", "<CompositePKValidation><Id>Pk</Id><Key>Pk</Key><EntityKey>FEntity</EntityKey><Express>FEntity:FMaterialName;FEntity:FQty</Express></CompositePKValidation>",
            "[{'FBillNo':'A','FEntity':[{'Seq':1,'FMaterialName':'M','FQty':1},{'Seq':2,'FMaterialName':'M','FQty':1},{'Seq':3,'FMaterialName':'M','FQty':2}]}]");
        Assert.Equal(2, result.ValidationErrors.Count);
        Assert.All(result.ValidationErrors, e => Assert.Contains("[在单据内]明细的1,2行中 物料名称+数量值重复", e.Message));
        // A new bill's row repeating a stored one, on the form's save (begun behind the licence check), which keys the rows before it validates them.
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILLENTRY WHERE FID = 803; INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (8031, 803, 1, 'Q', 7)");
        result = Licence.Behind(ctx, "FLT_V6k", "Save", () => Assert.Contains("The licence does not allow the operation", Assert.ThrowsAny<Exception>(() => Program.Call("SaveService", "Save",
            JArray.Parse("['FLT_V6k',[{'FBillNo':'B','FEntity':[{'Seq':1,'FMaterialName':'Q','FQty':7}]}],null,'']"))).InnerException.Message), new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Contains("第【1】行物料名称+数量在系统中出现重复", Assert.Single(result.ValidationErrors).Message);
    }

    [Fact]
    public void EntryRowsWithoutARequiredFieldAreRefused()
    {
        var result = Run("FLT_V2", "Save", "", "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M'},{'FQty':1}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(1, error.RowIndex);
        Assert.Equal("E1", error.Id);
        Assert.Contains("字段“物料名称”是必填项", error.Message);
    }

    [Fact]
    public void TextFieldsNotInMailFormatAreRefused()
    {
        var result = Run("FLT_V3", "Save", "<MailFormatValidation><Id>Mail</Id><Key>Mail</Key><Express>FBillHead:FNote</Express></MailFormatValidation>",
            "[{'FBillNo':'A','FNote':'a.b@c.com','FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FNote':'a.b@c','FEntity':[{'FMaterialName':'M'}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(1, error.DataEntityIndex);
        Assert.Contains("不符合正确的邮件格式", error.Message);
    }

    [Fact]
    public void TextFieldsNotMatchingTheRulesPatternAreRefused()
    {
        var result = Run("FLT_V3r", "Save", "<RegexValidation><Id>R</Id><Key>R</Key><Express>FBillHead:FNote</Express><RegexPattern>^[A-Z]{2}[0-9]+$</RegexPattern></RegexValidation>",
            "[{'FBillNo':'A','FNote':'AB12','FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FNote':'ab-12','FEntity':[{'FMaterialName':'M'}]}]");
        Assert.Equal(1, Assert.Single(result.ValidationErrors).DataEntityIndex);
    }

    [Fact]
    public void ARulesPatternMayBeGivenInItsExpression()
    {
        var result = Run("FLT_V3j", "Save", "<RegexValidation><Id>R</Id><Key>R</Key><Express>{\"Expression\":\"FBillHead:FNote\",\"RegexPattern\":\"^[A-Z]{2}[0-9]+$\"}</Express></RegexValidation>",
            "[{'FBillNo':'A','FNote':'AB12','FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FNote':'ab-12','FEntity':[{'FMaterialName':'M'}]}]");
        Assert.Equal(1, Assert.Single(result.ValidationErrors).DataEntityIndex);
    }

    // The precondition is evaluated per row by the server-side form model (DynamicFormModelProxy).
    [Fact]
    public void ARuleChecksOnlyTheRowsMeetingItsPrecondition()
    {
        var result = Run("FLT_P6", "Save", "<MailFormatValidation><Id>Mail</Id><Key>Mail</Key><EntityKey>FBillHead</EntityKey><PreCondition>FBillNo = ''B''</PreCondition><Express>FBillHead:FNote</Express></MailFormatValidation>",
            "[{'FBillNo':'A','FNote':'x','FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FNote':'y','FEntity':[{'FMaterialName':'M'}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(1, error.DataEntityIndex);
    }

    [Fact]
    public void EntryQuantitiesAndDatesOutOfTheFieldsRangeAreRefused()
    {
        var result = Run("FLT_V5", "Save", "<DecimalScopeValidation><Id>Scope</Id><Key>Scope</Key><EntityKey>FEntity</EntityKey><FieldKey>FQty</FieldKey></DecimalScopeValidation>"
            + "<DateScopeValidation><Id>Date</Id><Key>Date</Key><EntityKey>FBillHead</EntityKey><FieldKey>FDate</FieldKey></DateScopeValidation>",
            "[{'FBillNo':'A','FDate':'2024-06-30','FEntity':[{'FMaterialName':'M','FQty':5},{'FMaterialName':'M','FQty':12}]},{'FBillNo':'B','FDate':'2025-01-02','FEntity':[{'FMaterialName':'M','FQty':1}]}]",
            "<PropertyName>Qty</PropertyName>", "<PropertyName>Qty</PropertyName><MinDataScope>1</MinDataScope><MaxDataScope>10</MaxDataScope>",
            "<PropertyName>Date</PropertyName>", "<PropertyName>Date</PropertyName><MinDateScope>2024-01-01</MinDateScope><MaxDateScope>2024-12-31</MaxDateScope>");
        Assert.Equal(new[] { "0 单据体实体【明细】第【2】行分录字段数量输入数值超出限定范围[1---10]", "1 字段日期输入日期超出限定范围[2024-01-01---2024-12-31]" },
            result.ValidationErrors.Select(e => e.DataEntityIndex + " " + e.Message).OrderBy(m => m).ToArray());
    }

    // A base-data form with a rule of each kind: languages, a field list, one ticked row, a unique code (a stored one, in a batch), no repeat in a bill.
    [Fact]
    public void RulesOfLanguagesFieldListsTickedRowsCodesAndRepeatsAreRun()
    {
        var languages = ctx.UseLanguageIds;
        ctx.UseLanguageIds = new System.Collections.Generic.List<int> { 2052, 1033 };
        try
        {
            var result = Run("FLT_V2x", "Save", "<MustInputAllMultiLangValidation><Id>L</Id><Key>L</Key><EntityKey>FBillHead</EntityKey><FieldKey>FNote</FieldKey></MustInputAllMultiLangValidation>"
                + "<MustInputValidator><Id>F</Id><Key>F</Key><Express>FBillHead:FDate</Express></MustInputValidator><SelectARowAtLeastValidation><Id>S</Id><Key>S</Key><Express>FEntity:FPick</Express></SelectARowAtLeastValidation>"
                + "<BaseDataNumberValidation><Id>N</Id><Key>N</Key></BaseDataNumberValidation><FieldBillRepeatValidation><Id>R</Id><Key>R</Key><Express>FEntity:FMaterialName</Express></FieldBillRepeatValidation>",
                "[{'FBillNo':'FLT001','FNote':{'2052':'x'},'FEntity':[{'FMaterialName':'M','FPick':true},{'FMaterialName':'M'}]},{'FBillNo':'FLT009','FDate':'2024-01-01','FEntity':[{'FMaterialName':'M'},{'FMaterialName':'N'}]}]",
                "<ElementType>100</ElementType><PkFieldName>", "<ElementType>400</ElementType><PkFieldName>", "<TextField><Id>FNote</Id>", "<MultiLangTextField><Id>FNote</Id>",
                "<Editlen>255</Editlen></TextField>\n<TextField><Id>FMaterialName", "<Editlen>255</Editlen><MustInputAllMultiLang>true</MustInputAllMultiLang></MultiLangTextField>\n<TextField><Id>FMaterialName",
                "<QtyField>", "<CheckBoxField><Id>FPick</Id><Key>FPick</Key><Name>选中</Name><EntityKey>FEntity</EntityKey><FieldName>FPICK</FieldName><PropertyName>Pick</PropertyName></CheckBoxField><QtyField>");
            Assert.Equal(new[] { "0 E1 字段“备注”所有语言必录, 请填写其它语言。", "0 E20 单据头实体【单据头】，【日期】字段必录", "0 E5 单据编号为\"FLT001\"的测试单据,单据编号唯一",
                "0 E5 第1行与第2行，字段物料名称的值M重复，请检查。", "0 E5 第2行与第1行，字段物料名称的值M重复，请检查。", "1 E10 字段[选中]的值有且只能有一个处于选中状态。" },
                result.ValidationErrors.Select(e => e.DataEntityIndex + " " + e.Id + " " + e.Message).OrderBy(m => m, StringComparer.Ordinal).ToArray());
        }
        finally
        {
            ctx.UseLanguageIds = languages;
        }
    }

    [Fact]
    public void EntryRowsDifferingInAFieldAreRefusedOncePerBill()
    {
        var result = Run("FLT_V7", "Save", "<FieldBillConsistencyValidation><Id>Same</Id><Key>Same</Key><Express>FEntity:FMaterialName</Express></FieldBillConsistencyValidation>",
            "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M'},{'FMaterialName':'M'}]},{'FBillNo':'B','FEntity':[{'FMaterialName':'M'},{'FMaterialName':'N'}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(1, error.DataEntityIndex);
        Assert.Contains("不一致", error.Message);
    }

    [Fact]
    public void ChangedFieldsOfAnAuditedBillAreRefused()
    {
        var result = Run("FLT_V15", "Save", "<FieldModifyValidation><Id>Lock</Id><Key>Lock</Key><Express>FBillHead:FNote</Express></FieldModifyValidation>",
            "[{'FBillNo':'A','FDocumentStatus':'C','FNote':'x','FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FDocumentStatus':'A','FNote':'x','FEntity':[{'FMaterialName':'M'}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(0, error.DataEntityIndex);
        Assert.Equal("单据已审核，【备注】字段不允许修改。", error.Message);
    }

    [Fact]
    public void BillsOfAnOrganizationTheUserMayNotAddInGetAWarning()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 8161; DELETE FROM T_ORG_ORGANIZATIONS_L WHERE FORGID = 8161;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (8161, 'V16'); INSERT INTO T_ORG_ORGANIZATIONS_L (FORGID, FLOCALEID, FNAME) VALUES (8161, 2052, 'V16组织')");
        var result = Run("FLT_V16", "Save", "<OrgValidation><Id>Org</Id><Key>Org</Key><EntityKey>FBillHead</EntityKey></OrgValidation>",
            "[{'FBillNo':'A','FOrgId':8161,'FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FEntity':[{'FMaterialName':'M'}]}]", "<TextField><Id>FNote</Id>",
            "<OrgField><Id>FOrgId</Id><Key>FOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FORGID</FieldName><PropertyName>OrgId</PropertyName><LookUpObjectID>ORG_Organizations</LookUpObjectID><IsMainOrg>true</IsMainOrg></OrgField><TextField><Id>FNote</Id>");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(0, error.DataEntityIndex);
        Assert.Equal("当前用户在组织：V16组织，下无新增权限，不能保存！", error.Message);
    }

    [Fact]
    public void PlaceholderRulesAcceptEveryBill()
    {
        var result = Run("FLT_V17", "Save", "<DoNothingValidation><Id>N</Id><Key>N</Key><EntityKey>FBillHead</EntityKey></DoNothingValidation><RunningTimeConfigValidation><Id>R</Id><Key>R</Key><EntityKey>FBillHead</EntityKey></RunningTimeConfigValidation><SaveRuleValidation><Id>S</Id><Key>S</Key><EntityKey>FBillHead</EntityKey></SaveRuleValidation>",
            "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M'}]}]");
        Assert.Empty(result.ValidationErrors);
    }
    [Fact]
    public void EntryColumnSumsFailingTheirConditionAreRefused()
    {
        var result = Run("FLT_V9", "Save", "<MulRowSumValidation><Id>Sum</Id><Key>Sum</Key><Description>数量合计</Description><Express>FENTRYITEM=FEntity,FOPERATE=8,FSUMCOLUMN=FQty,FCOMPAREVALUE=10</Express></MulRowSumValidation>",
            "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M','FQty':5},{'FMaterialName':'M','FQty':4}]},{'FBillNo':'B','FEntity':[{'FMaterialName':'M','FQty':6},{'FMaterialName':'M','FQty':7}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(1, error.DataEntityIndex);
        Assert.Equal("数量合计: 实体明细【数量】列合计不满足条件！", error.Message);
        // Grouped by an empty base-data field and by a multi-language text of an unsaved bill.
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T_TEST_BILLENTRY_L (FPKID serial PRIMARY KEY, FENTRYID bigint, FLOCALEID int, FMATERIALNAME varchar(255))");
        result = Run("FLT_V9g", "Save", "<MulRowSumValidation><Id>S1</Id><Key>S1</Key><Description>S1</Description><Express>FENTRYITEM=FEntity,FOPERATE=8,FGROUPCOLUMN=FOrgId,FSUMCOLUMN=FQty,FCOMPAREVALUE=10</Express></MulRowSumValidation>"
            + "<MulRowSumValidation><Id>S2</Id><Key>S2</Key><Description>S2</Description><Express>FENTRYITEM=FEntity,FOPERATE=8,FGROUPCOLUMN=FMaterialName,FSUMCOLUMN=FQty,FCOMPAREVALUE=10</Express></MulRowSumValidation>",
            "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M','FQty':6},{'FMaterialName':'M','FQty':7}]}]", "<TextField><Id>FMaterialName", "<MultiLangTextField><Id>FMaterialName", "<MustInput>1</MustInput></TextField>", "</MultiLangTextField>",
            "<QtyField>", "<BaseDataField><Id>FOrgId</Id><Key>FOrgId</Key><Name>组织</Name><EntityKey>FEntity</EntityKey><FieldName>FORGID</FieldName><PropertyName>OrgId</PropertyName><LookUpObjectID>ORG_Organizations</LookUpObjectID></BaseDataField><QtyField>");
        Assert.Equal(new[] { "S1: 实体明细【数量】列, 按【组织】列值【 】合计不满足条件！", "S2: 实体明细【数量】列, 按【物料名称】列值【M】合计不满足条件！" }, result.ValidationErrors.Select(e => e.Message).OrderBy(m => m).ToArray());
    }

    [Fact]
    public void RowsFailingAConditionExpressionGetTheRulesMessage()
    {
        var result = Run("FLT_V10", "Save", "<ConditionValidation><Id>Cond</Id><Key>Cond</Key><EntityKey>FEntity</EntityKey><Express>FQty &gt; 0</Express><ErrorMessage>数量须大于零</ErrorMessage></ConditionValidation>",
            "[{'FBillNo':'A','FEntity':[{'FMaterialName':'M','FQty':5},{'FMaterialName':'M','FQty':0}]}]");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal(1, error.RowIndex);
        Assert.Contains("数量须大于零", error.Message);
    }

    [Fact]
    public void BillsDeletedSinceTheyWereLoadedAreReported()
    {
        Run("FLT_V13", "Delete", "<BillExistValidation><Id>Exist</Id><Key>Exist</Key></BillExistValidation>", "[801]");
        var info = ((Kingdee.BOS.Core.Metadata.FormMetadata)new Kingdee.BOS.App.Core.MetaDataService().Load(ctx, "FLT_V13")).BusinessInfo;
        var bills = new Kingdee.BOS.App.Core.BusinessDataReader(ctx).Load(new object[] { 801L, 802L }, info.GetDynamicObjectType());
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FID = 802");
        var result = new Kingdee.BOS.App.Core.OperationService().Validate(ctx, info, bills, "Delete");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal("802", error.BillPKID);
        Assert.Equal("数据已被删除", error.Message);
    }
    [Fact]
    public void ASecondDefaultRecordClearsTheOthersWithAWarning()
    {
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T_FLT_DEF (FID bigint PRIMARY KEY, FBILLNO varchar(80), FISDEFAULT char(1)); DELETE FROM T_FLT_DEF; INSERT INTO T_FLT_DEF VALUES (801, 'D1', '1')");
        var result = Run("FLT_V8", "Save", "<DefaultDataValidation><Id>Def</Id><Key>Def</Key><LevelId>1</LevelId><Express>FBillHead:FIsDefault</Express></DefaultDataValidation>",
            "[{'FBillNo':'D2','FIsDefault':true,'FEntity':[{'FMaterialName':'M'}]}]",
            ">T_TEST_BILL<", ">T_FLT_DEF<", "<QtyField>", "<CheckBoxField><Id>FIsDefault</Id><Key>FIsDefault</Key><Name>默认</Name><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>IsDefault</PropertyName></CheckBoxField><QtyField>");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal("默认设置数据已被覆盖！", error.Message);
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FISDEFAULT FROM T_FLT_DEF WHERE FID = 801"));
    }
    [Fact]
    public void SqlKeywordsInTextAreRefusedOnceThePlatformSwitchIsOn()
    {
        var cache = Kingdee.BOS.Cache.KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        cache.ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES"
            + " ('BOS_PlatformConfig', 0, 0, 0, '<BOS_PlatformConfig><IsEnableSqlKeyCheck>true</IsEnableSqlKeyCheck></BOS_PlatformConfig>')");
        try
        {
            var result = Run("FLT_V4", "Save", "<TextLegalityValidation><Id>Legal</Id><Key>Legal</Key><EntityKey>FBillHead</EntityKey><FieldKey>FNote</FieldKey></TextLegalityValidation>",
                "[{'FBillNo':'A','FNote':'drop table t','FEntity':[{'FMaterialName':'M'}]},{'FBillNo':'B','FNote':'dropped','FEntity':[{'FMaterialName':'M'}]}]");
            ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
            Assert.Equal(0, error.DataEntityIndex);
            Assert.Equal("字段“备注”存在非法字符drop", error.Message);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig'");
            cache.ClearRegion();
        }
    }
    [Fact]
    public void DeletingATreeNodeWithChildrenIsRefused()
    {
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T_FLT_TREE (FID bigint PRIMARY KEY, FBILLNO varchar(80), FPARENTID bigint); CREATE TABLE IF NOT EXISTS T_FLT_TREE_L (FPKID serial PRIMARY KEY, FID bigint, FLOCALEID int, FNAME varchar(80));"
            + " DELETE FROM T_FLT_TREE; DELETE FROM T_FLT_TREE_L; INSERT INTO T_FLT_TREE VALUES (901, 'T1', 0), (902, 'T2', 0), (903, 'T3', 901);"
            + " INSERT INTO T_FLT_TREE_L (FID, FLOCALEID, FNAME) VALUES (901, 2052, '节点一'), (902, 2052, '节点二')");
        var result = Run("FLT_V11", "Delete", "<CheckCanDeleteTVRelationValidation><Id>Tree</Id><Key>Tree</Key><EntityKey>FBillHead</EntityKey><DisplayToFieldKey>FParentID</DisplayToFieldKey></CheckCanDeleteTVRelationValidation>", "[901,902]",
            ">T_TEST_BILL<", ">T_FLT_TREE<", "<QtyField>", "<IntegerField><Id>FParentID</Id><Key>FParentID</Key><Name>上级</Name><EntityKey>FBillHead</EntityKey><FieldName>FPARENTID</FieldName><PropertyName>ParentID</PropertyName></IntegerField><QtyField>");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal("901", error.BillPKID);
        Assert.Equal("'节点一'具有下级节点, 禁止删除;", error.Message);
        // A parent with no name in the user's language is refused as well.
        DBUtils.Execute(ctx, "INSERT INTO T_FLT_TREE VALUES (904, 'T4', 0), (905, 'T5', 904)");
        result = (IOperationResult)Program.Call("OperationService", "Validate", JArray.Parse("['FLT_V11',[904],'Delete',0,null]"));
        Assert.Equal("904", Assert.Single(result.ValidationErrors).BillPKID);
    }
    [Fact]
    public void DeletingLookupEntriesThatAMaterialOrAuxiliaryDimensionDataUseIsRefused()
    {
        // The lookup entries' form of db/ with the reference check on Delete; entries 1 and 2 of type flt_t (an auxiliary property's value source):
        // 1 is a value of a material enabling the property, 2 is in the property's dimension data; entry 3, of the same type, is in neither.
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'FLT_V11a'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML)"
            + " SELECT 'FLT_V11a', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, REPLACE(REPLACE(FKERNELXML, 'BOS_ASSISTANTDATA_DETAIL', 'FLT_V11a'), '</Form>', '<FormOperations><FormOperation><Id>Delete</Id><Key>Delete</Key>"
            + "<Operation>Delete</Operation><OperationId>3</OperationId><Validations><AssistantDataRefValidation><Id>Ref</Id><Key>Ref</Key></AssistantDataRefValidation></Validations></FormOperation></FormOperations></Form>')"
            + " FROM T_META_OBJECTTYPE WHERE FID = 'BOS_ASSISTANTDATA_DETAIL';"
            + " DELETE FROM T_BAS_ASSISTANTDATA WHERE FID LIKE 'flt_%'; DELETE FROM T_BAS_ASSISTANTDATA_L WHERE FID LIKE 'flt_%'; DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FID LIKE 'flt_%';"
            + " DELETE FROM T_BAS_ASSISTANTDATAENTRY_L WHERE FENTRYID LIKE 'flt_%'; DELETE FROM T_BD_FLEXAUXPROPERTY WHERE FID = 911; DELETE FROM T_BD_FLEXAUXPROPERTY_L WHERE FID = 911;"
            + " DELETE FROM T_BD_MATERIALAUXPTY WHERE FENTRYID = 911; DELETE FROM T_BD_MATERIAL_L WHERE FPKID = 911; DELETE FROM T_BD_AUXPTYVALUE WHERE FAUXPTYVALUEID = 911;"
            + " DELETE FROM T_BD_AUXPTYVALUEENTITY WHERE FENTRYID = 911; ALTER TABLE T_BD_FLEXSITEMDETAILV ADD COLUMN IF NOT EXISTS FF911 varchar(36); DELETE FROM T_BD_FLEXSITEMDETAILV WHERE FID = 911;"
            + " INSERT INTO T_BAS_ASSISTANTDATA (FID) VALUES ('flt_t'); INSERT INTO T_BAS_ASSISTANTDATA_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('9111', 'flt_t', 2052, '颜色');"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID) VALUES ('flt_a1', 'flt_t'), ('flt_a2', 'flt_t'), ('flt_a3', 'flt_t');"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY_L (FPKID, FENTRYID, FLOCALEID, FDATAVALUE) VALUES ('9112', 'flt_a1', 2052, '红'), ('9113', 'flt_a2', 2052, '蓝'), ('9114', 'flt_a3', 2052, '大');"
            + " INSERT INTO T_BD_FLEXAUXPROPERTY (FID, FFLEXNUMBER, FVALUETYPE, FVALUESOURCE) VALUES (911, 'FF911', '1', 'flt_t'); INSERT INTO T_BD_FLEXAUXPROPERTY_L (FID, FLOCALEID, FNAME) VALUES (911, 2052, '颜色属性');"
            + " INSERT INTO T_BD_MATERIALAUXPTY VALUES (911, 912, 911, '1'); INSERT INTO T_BD_MATERIAL_L VALUES (911, 912, 2052, '螺丝');"
            + " INSERT INTO T_BD_AUXPTYVALUE VALUES (911, 912); INSERT INTO T_BD_AUXPTYVALUEENTITY VALUES (911, 911, 'flt_a1'); INSERT INTO T_BD_FLEXSITEMDETAILV (FID, FF911) VALUES (911, 'flt_a2')");
        var result = (IOperationResult)Program.Call("OperationService", "Validate", JArray.Parse("['FLT_V11a',['flt_a1','flt_a2','flt_a3'],'Delete',0,null]"));
        Assert.Equal(new[] { "flt_a1 辅助资料【颜色】，被物料【螺丝】启用的辅助属性【颜色属性】引用", "flt_a2 辅助资料【蓝】被启用的辅助属性【颜色属性】维度数据引用" },
            result.ValidationErrors.Select(e => e.BillPKID + " " + e.Message).OrderBy(m => m).ToArray());
    }

    [Fact]
    public void BillsOfATypeThatMustBeLinkedAreRefusedWithoutALink()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'FLT_BTP'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('FLT_BTP', 200, 'BOS', '1', '1',"
            + " '<FormMetadata><Id>FLT_BTP</Id><Name>单据类型参数</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements><Form><Id>FLT_BTP</Id><Key>FLT_BTP</Key><Name>单据类型参数</Name><ElementType>200</ElementType><PkFieldName>FBILLTYPEID</PkFieldName></Form>"
            + "<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_BILLTYPE</TableName><EntryPkFieldName>FBILLTYPEID</EntryPkFieldName></HeadEntity>"
            + "<CheckBoxField><Id>IsLink</Id><Key>IsLink</Key><EntityKey>FBillHead</EntityKey><FieldName>FISLINK</FieldName><PropertyName>IsLink</PropertyName></CheckBoxField>"
            + "<TextField><Id>LinkCtrl</Id><Key>LinkCtrl</Key><EntityKey>FBillHead</EntityKey><FieldName>FLINKCTRL</FieldName><PropertyName>LinkCtrl</PropertyName></TextField></Elements></BusinessInfo></FormMetadata>');"
            + " CREATE TABLE IF NOT EXISTS T_FLT_LINK (FID bigint PRIMARY KEY, FBILLNO varchar(80), FBILLTYPEID varchar(100)); DELETE FROM T_FLT_LINK; INSERT INTO T_FLT_LINK VALUES (801, 'L1', 'fltfree'), (802, 'L2', 'fltlink');"
            + " DELETE FROM T_BAS_BILLTYPE WHERE FBILLTYPEID LIKE 'flt%'; INSERT INTO T_BAS_BILLTYPE (FBILLTYPEID, FBILLFORMID, FPARASETTINGXML) VALUES"
            + " ('fltfree', 'FLT_V14', '<FLT_BTP><IsLink>false</IsLink></FLT_BTP>'), ('fltlink', 'FLT_V14', '<FLT_BTP><IsLink>true</IsLink><LinkCtrl>1</LinkCtrl></FLT_BTP>')");
        var result = Run("FLT_V14", "Save", "<BillLinkValidation><Id>Link</Id><Key>Link</Key><EntityKey>FBillHead</EntityKey><FieldKey>FBillTypeID</FieldKey><DisplayToFieldKey>FBillTypeID</DisplayToFieldKey></BillLinkValidation>", "[801,802]",
            ">T_TEST_BILL<", ">T_FLT_LINK<", "<FormOperations>", "<BillTypePara>FLT_BTP</BillTypePara><FormOperations>",
            "<QtyField>", "<BillTypeField><Id>FBillTypeID</Id><Key>FBillTypeID</Key><Name>单据类型</Name><EntityKey>FBillHead</EntityKey><FieldName>FBILLTYPEID</FieldName><PropertyName>BillTypeID</PropertyName></BillTypeField><QtyField>");
        ValidationErrorInfo error = Assert.Single(result.ValidationErrors);
        Assert.Equal("802", error.BillPKID);
        Assert.Equal("单据的所有分录必须关联生成。且未配置关联关系。", error.Message);
    }
}
