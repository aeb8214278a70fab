using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The stand-in data layer runs the code's SQL Server, KSQL and Oracle forms on PostgreSQL: IF batches, catalogue names, table parameters, the reader's schema table and transactions.
public class DataLayerDialectTests
{
    private static readonly string Dir = System.IO.Path.GetDirectoryName(new Uri(typeof(DataLayerDialectTests).Assembly.CodeBase).LocalPath);

    private readonly Context ctx = Program.Start();

    [Fact]
    public void AnIfExistsBatchWithParametersUpdatesAnExistingRowElseInsertsIt()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FKEY = 'NextEntrySchemeId' AND FPARAMETEROBJID = 'dl_Form'");
        Program.Call("IUserParameterService", "UpdateNextEntrySchemeId", new JArray("dl_Form", "scheme1"));
        Program.Call("IUserParameterService", "UpdateNextEntrySchemeId", new JArray("dl_Form", "scheme2"));
        var rows = DBUtils.ExecuteDynamicObject(ctx, "SELECT FPARAMETERS FROM T_BAS_USERPARAMETER WHERE FKEY = 'NextEntrySchemeId' AND FPARAMETEROBJID = 'dl_Form'");
        Assert.Single(rows);
        Assert.Equal("<SchemeId>scheme2</SchemeId>", rows[0]["FPARAMETERS"]);
    }

    [Fact]
    public void ABeginEndBlockOfStatementsWithoutSemicolonsRunsOnlyForATableTheCatalogueHolds()
    {
        // KSQL_USERTABLES names compare regardless of case, as on SQL Server; the unsafe name never reaches the SQL.
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMPDLDROP1; CREATE TABLE TMPDLDROP1 (FID INT)");
        new TemporaryTableService().DropTable(ctx, new HashSet<string> { "TmpDlDrop1", "TMPDLNONE", "bad name;drop" });
        Assert.False(DBUtils.IsExistTable(ctx, "TMPDLDROP1"));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "IF EXISTS (SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = 'TMPDLNONE') SELECT 1 ELSE SELECT 0", -1));
    }

    [Fact]
    public void TheOracleBlockDroppingTemporaryTablesRunsAsADoBlock()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMPDLDROP2; CREATE TABLE TMPDLDROP2 (FID INT)");
        TemporaryTableUtil.DropTable(ctx, new HashSet<string> { "TMPDLDROP2", "TMPDLNONE" });
        Assert.False(DBUtils.IsExistTable(ctx, "TMPDLDROP2"));
    }

    [Fact]
    public void TemporaryTablesRegisteredInUpperCaseAreCountedAgainstTheFoldedCatalogueNames()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME = 'TMPDLCOUNT1'; DROP TABLE IF EXISTS TMPDLCOUNT1; CREATE TABLE TMPDLCOUNT1 (FID INT)");
        var service = new TemporaryTableService();
        int before = service.CountNeedDeleteTemporaryTable(ctx);
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_TEMPORARYTABLENAME (FTABLENAME, FPROCESSTYPE, FCREATEDATE) VALUES ('TMPDLCOUNT1', 0, LOCALTIMESTAMP - interval '2 days')");
        Assert.Equal(before + 1, service.CountNeedDeleteTemporaryTable(ctx));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME = 'TMPDLCOUNT1'; DROP TABLE TMPDLCOUNT1");
    }

    [Fact]
    public void SeveralTemporaryTableNamesAreEachRegisteredForTheCleanup()
    {
        string names = "'" + string.Join("','", TemporaryTableUtil.CreateTemporaryTableName(ctx, 2)) + "'";
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME IN (" + names + ")", -1));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME IN (" + names + ")");
    }

    [Fact]
    public void TheOracleNoticeQueryKeepsTheNewestPublishedNoticesWithTheirFirstThirtyCharacters()
    {
        // ROWNUM over an unaliased ordered subquery, SUBSTR from 0.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_IMPORTANTNOTICE WHERE FID LIKE 'dl-%';"
            + " INSERT INTO T_BAS_IMPORTANTNOTICE (FID, FTITLE, FPUBLISHSTATUS, FPUBLISHDATE, FCONTENT) VALUES"
            + " ('dl-1', 'older', 1, '2098-01-01', '" + new string('y', 40) + "'), ('dl-2', 'newer', 1, '2098-01-02', 'short'), ('dl-3', 'draft', 0, '2098-01-03', '')");
        System.Data.DataTable table = new ImprotantNoticeService().GetCurrentImportantNoticeList(ctx);
        var rows = table.Rows.Cast<System.Data.DataRow>().Where(r => ((string)r["fid"]).StartsWith("dl-")).ToArray();
        Assert.Equal(new[] { "newer", "older" }, Array.ConvertAll(rows, r => (string)r["ftitle"]));
        Assert.Equal(30, ((string)rows[1]["FCONTENT"]).Length);
        Assert.InRange(table.Rows.Count, 2, 20);
    }

    [Fact]
    public void SqlServerFormsRunAsWritten()
    {
        // [bracketed] names, a WITH that refers to itself, INSERT without INTO, TOP, and a varchar id list against a number column.
        Assert.Equal(3L, DBUtils.ExecuteScalar<long>(ctx, "WITH [T_DL_CTE] ([FID]) AS (SELECT 1 UNION ALL SELECT [FID] + 1 FROM [T_DL_CTE] WHERE [FID] < 3) SELECT COUNT(*) FROM [T_DL_CTE]", 0L));
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMPDLINS; CREATE TABLE TMPDLINS (FID BIGINT)");
        DBUtils.Execute(ctx, "INSERT TMPDLINS SELECT 5 UNION ALL SELECT 6");
        Assert.Equal(6L, DBUtils.ExecuteScalar<long>(ctx, "SELECT TOP 1 FID FROM TMPDLINS WHERE FID IN (SELECT b.FID FROM unnest(@ids) b(FID)) ORDER BY FID DESC", 0L,
            new SqlParam("@ids", KDDbType.udt_varchartable, new[] { "5", "6" })));
        DBUtils.Execute(ctx, "DROP TABLE TMPDLINS");
    }

    [Fact]
    public void KsqlDdlBuildsAGroupLevelTableWhoseKeyAndIndexTheOracleCatalogueViewsShow()
    {
        // IF NOT EXISTS over KSQL_USERTABLES/KSQL_INDEXES, INT IDENTITY(1,1), NVARCHAR and EXEC P_ALTERPK; then user_cons_columns, user_tab_columns, user_indexes.
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMPDLGRP; DROP TABLE IF EXISTS TMPDLGRPLEVEL; CREATE TABLE TMPDLGRP (FID INT PRIMARY KEY, FNUMBER VARCHAR(100), FGROUPID VARCHAR(36),"
            + " FPARENTID INT DEFAULT 0, FFULLPARENTID VARCHAR(500), FLEFT INT, FRIGHT INT)");
        Assert.Equal("TMPDLGRPLEVEL", Program.Call("IBusinessDataService", "GetFormGroupLevelTableName", new JArray("TMPDLGRP")));
        Assert.Equal("ID", Program.Call("IDBService", "GetPrimaryKey", new JArray("TMPDLGRPLEVEL")));
        var schema = (Dictionary<string, Kingdee.BOS.Core.DbSchema.DbTableSchema>)Program.Call("IDBService", "GetTableSchema", new JArray { new JArray("TMPDLGRPLEVEL") });
        Assert.Contains(schema["TMPDLGRPLEVEL"].Columns, c => c.Name == "FGROUPID" && c.Length == 36 && c.Nullable);
        Assert.Contains(schema["TMPDLGRPLEVEL"].Indexes, i => i.Name == "IDX_PDLGRPLEVEL");
        DBUtils.Execute(ctx, "DROP TABLE TMPDLGRPLEVEL; DROP TABLE TMPDLGRP");
    }

    [Fact]
    public void StuckSchedulesAreFreedThroughTheTableParameterOfTheirTypeIds()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID IN ('dl_stuck', 'dl_long'); DELETE FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID IN ('dl_stuck', 'dl_long');"
            + " INSERT INTO T_BAS_SCHEDULETYPE (FSCHEDULETYPEID, FSCHEDULECLASS) VALUES ('dl_stuck', 'x'), ('dl_long', 'x');"
            + " INSERT INTO T_BAS_SCHEDULEINFO (FSCHEDULEID, FSCHEDULETYPEID, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME, FBEGINTIME, FENDTIME, FSTATUS, FISAUTOEXECUTE, FCRON, FNOTES, FAUTORECOVERYTIME)"
            + " VALUES ('dl_stuck', 'dl_stuck', 60, '0', LOCALTIMESTAMP - interval '150 minutes', TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', '2', '1', '', '', 30),"
            + " ('dl_long', 'dl_long', 60, '0', LOCALTIMESTAMP - interval '150 minutes', TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', '2', '1', '', '', 1440)");
        new Kingdee.BOS.App.Core.ScheduleService.ScheduleService().UpdateAutoRecoverSchedules(ctx);
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'dl_stuck'"));
        Assert.Equal("2", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'dl_long'"));
    }

    [Fact]
    public void ScriptBuildersReadTheColumnsTypesAndKeysOfTheReadersSchemaTable()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMPDLRPT; CREATE TABLE TMPDLRPT (FID INT PRIMARY KEY, FNAME VARCHAR(50) NOT NULL DEFAULT '', FAMOUNT DECIMAL(18,2), FDATE TIMESTAMP);"
            + " INSERT INTO TMPDLRPT VALUES (1, 'a', 1.5)");
        var service = new SQLScriptService();
        string create = service.GenCreateTableSQL(ctx, new[] { "TMPDLRPT" });
        Assert.Contains("IF NOT EXISTS (SELECT * FROM KSQL_USERTABLES WHERE KSQL_TABNAME = 'TMPDLRPT')", create);
        Assert.Contains("FID INT", create, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("FNAME VARCHAR(50) DEFAULT ''", create, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("FAMOUNT DECIMAL(18,2)", create, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("FDATE DATETIME", create, StringComparison.OrdinalIgnoreCase);
        string insert = service.GenInsertSQLScript(ctx, "PostgreSQL", "TMPDLRPT", "", "FID", "dl", "*", null)["SQLScript"];
        Assert.Contains("VALUES (1,'a',1.50,null)", insert);
        DBUtils.Execute(ctx, "DROP TABLE TMPDLRPT");
    }

    [Fact]
    public void TheResendFlagIsClearedWhenTheQueuedWorkEnds()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGLOG WHERE FID = 7101; DELETE FROM T_MOB_STDINTMSGLOGENTRY WHERE FID = 7101; DELETE FROM T_MOB_STDINTMSGLOGSUBENTRY WHERE FENTRYID = 7101;"
            + " DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'StaringResendThirdMSG';"
            + " INSERT INTO T_MOB_STDINTMSGLOG (FID, FMSGTIME, FMSGTYPE, FISSUCCESS, FMSGSOURCE) VALUES (7101, LOCALTIMESTAMP, '5', '0', 'x');"
            + " INSERT INTO T_MOB_STDINTMSGLOGENTRY (FENTRYID, FID, FPLATFORMTYPE, FRESULTCODE, FISSUCCESS) VALUES (7101, 7101, 'wx', -1, '0');"
            + " INSERT INTO T_MOB_STDINTMSGLOGSUBENTRY (FDETAILID, FENTRYID, FUSERID, FISSUCCESS) VALUES (7101, 7101, 1, '0');");
        Assert.True(new ThirdPlatformMsgResendService().ResendChangeTodoMessageByTimeLimit(ctx, 3).Successful);
        string flag = null;
        for (int i = 0; i < 50 && (flag == null || flag.Contains("\"isStarting\":true")); i++)
        {
            Thread.Sleep(100);
            flag = DBUtils.ExecuteScalar<string>(ctx, "SELECT FPARAMETERS FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'StaringResendThirdMSG'");
        }
        Assert.Contains("\"isStarting\":false", flag);
    }

    [Fact]
    public void TheScheduledBackupNumbersUnnumberedFlowTablesAfterTheHighestThroughAMergeOnItsAlias()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_TABLEDEFINE; INSERT INTO T_BF_TABLEDEFINE (FTABLEID, FFORMID, FENTITYKEY, FTABLENUMBER, FTABLENAME, FSEQ) VALUES"
            + " (1, 'A', 'FE', 'dl1', 'T_DL1', 5007), (2, 'B', 'FE', 'dl2', 'T_DL2', 0), (3, 'C', 'FE', 'dl3', 'T_DL3', 0)");
        Program.Call("AutoBackupSchedule", "Run", JArray.Parse("[{'ScheduleId':'dl-bf'}]"));
        Assert.Equal(new[] { 5007, 5008, 5009 }, DBUtils.ExecuteDynamicObject(ctx, "SELECT FSEQ FROM T_BF_TABLEDEFINE ORDER BY FTABLEID").Select(r => Convert.ToInt32(r["FSEQ"])).ToArray());
        DBUtils.Execute(ctx, "DELETE FROM T_BF_TABLEDEFINE");
    }

    [Fact]
    public void FlowIdsGivenAsAnAnsiStringListAreReadAsATable()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_PROCDEF WHERE FID LIKE 'dl%'; DELETE FROM T_BF_DEFVERSION WHERE FID LIKE 'dl%'; DELETE FROM T_BF_DEFVERSIONLOOKUP WHERE FENTRYID = 'dl1';"
            + " INSERT INTO T_BF_PROCDEF (FID, FNUMBER) VALUES ('dlp1', 'DL1'), ('dlp2', 'DL2'); INSERT INTO T_BF_DEFVERSION (FID, FPROCDEFID, FNVERSION) VALUES ('dlv1', 'dlp1', '0001'), ('dlv2', 'dlp2', '0001');"
            + " INSERT INTO T_BF_DEFVERSIONLOOKUP (FENTRYID, FID, FOBJECTTYPEID, FNODETYPE) VALUES ('dl1', 'x', 'dlv1', '1')");
        var used = (Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)Program.Call("IBusinessFlowService", "GetUsedFlowIds", JArray.Parse("[['dlp1','dlp2','dlp1']]"));
        Assert.Equal("dlp1", Assert.Single(used)["FPROCDEFID"]);
    }

    [Fact]
    public void SessionTablesWithFixedIndexNamesAreMadeAgainOnEachRead()
    {
        var reads = Enumerable.Range(0, 2).Select(i => (Kingdee.BOS.Core.BusinessFlow.ServiceArgs.ReadInstDatasWithHisResult)Program.Call("IBusinessFlowDataService", "LoadInstDatasWithHis",
            JArray.Parse("[{'TableNumber':'dl1','EntityIds':[11]}]"))).ToList();
        var tables = reads.SelectMany(r => new[] { r.TmpTableInst, r.TmpTableEntry, r.TmpTableAmount, r.TmpTableMasterIds }).ToList();
        Assert.All(tables, t => Assert.True(DBUtils.IsExistTable(ctx, t)));
        tables.ForEach(t => DBUtils.DropSessionTemplateTable(ctx, t));
    }

    [Fact]
    public void MonthlyTimeOnlineAddsUpTheSecondsOfEachLoginAsTextMonths()
    {
        // convert(varchar, ...) and the two-argument DATEDIFF of the login statistics.
        DateTime month = DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-01").AddMonths(-1);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERLOGINMONTH WHERE FUSERID = @u; DELETE FROM T_BAS_USERLOGINSTATISTICS WHERE FUSERID = @u;"
            + " INSERT INTO T_BAS_USERLOGINMONTH (FUSERID, FMONTH, FTOTALDURATION) VALUES (@u, @m, 900);"
            + " INSERT INTO T_BAS_USERLOGINSTATISTICS (FID, FUSERID, FLOGINTIME, FLOGOFFTIME) VALUES (7801, @u, @m + interval '1 day', @m + interval '1 day 2 hours'), (7802, @u, @m + interval '2 days', @m + interval '2 days 30 minutes')",
            new SqlParam("@u", KDDbType.Int64, ctx.UserId), new SqlParam("@m", KDDbType.DateTime, month));
        var online = (Dictionary<string, int>)Program.Call("IMainConsoleServer", "GetDurationOnLineCurUser", new JArray(3));
        Assert.Equal(150, online[month.ToString("yyyyMM")]);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERLOGINMONTH WHERE FUSERID = @u; DELETE FROM T_BAS_USERLOGINSTATISTICS WHERE FUSERID = @u", new SqlParam("@u", KDDbType.Int64, ctx.UserId));
    }

    [Fact]
    public void IsNullTakesTheTypeOfItsFirstValue()
    {
        // A system parameter of an organisation without accounting policy has the policy number '0'; ISNULL(text, '') and ISNULL(number, 0) keep their types.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'dl_Param'; DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 7261;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (7261, 'dl261'); INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTPOLICYID, FPARAMETERS) VALUES ('dl_Param', 7261, 99, '<p/>')");
        string xml = new Kingdee.BOS.App.Core.PreInsertDataInXML.SystemParameterPreData().Generate(ctx, new List<string> { "dl261" });
        Assert.Contains("dl_Param", xml);
        Assert.Equal("", DBUtils.ExecuteScalar<string>(ctx, "SELECT ISNULL(MAX(FPARAMETEROBJID), '') FROM T_BAS_SYSPARAMETER WHERE 1 = 0"));
        Assert.Equal(0L, DBUtils.ExecuteScalar<object>(ctx, "SELECT ISNULL(MAX(FACCTBOOKID), 0) FROM T_BAS_SYSPARAMETER WHERE 1 = 0"));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'dl_Param'; DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 7261");
    }

    [Fact]
    public void ADataMigrationPageIsCutByTheRowNumberAliasOfItsOwnTable()
    {
        // Row_Number() ... as [RowNum] where [RowNum]>n is SQL Server's alias, not Oracle's ROWNUM, and the FID of the paging subquery is its own table's.
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(Dir, "data", "BOS_TestBill.sql")) + "; DELETE FROM T_TEST_BILL WHERE FID IN (7901, 7902);"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (7901, 'dl-m1', 'A'), (7902, 'dl-m2', 'A')");
        long page = DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_TEST_BILL WHERE FID < 7902", 0L);
        var result = (Kingdee.BOS.Core.InputOutput.DataMigrationOperationResult)Program.Call("IInOutDataService", "ImportDataFromTempTable",
            JArray.Parse("[{Meta:'BOS_TestBill',TempMeta:'BOS_TestBill',PageIndex:" + page + ",PageSize:1}]"));
        // The page's one bill is read; its save stops at the licence check.
        Assert.Equal("dl-m2", Assert.Single(result.ErrorRecords).Number);
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FID IN (7901, 7902)");
    }

    [Fact]
    public void AnUpdateNamingItsSetColumnByItsTableFillsTheTopClassOfAssistantData()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_SUBSYSTEM WHERE FID = 'dl_sub'; DELETE FROM T_BAS_ASSISTANTDATA WHERE FID = 'dl_ast';"
            + " INSERT INTO T_META_SUBSYSTEM (FID, FTOPCLASSID) VALUES ('dl_sub', 'dl_top'); INSERT INTO T_BAS_ASSISTANTDATA (FID, FNUMBER, FSUBSYSTEMID) VALUES ('dl_ast', 'dl', 'dl_sub')");
        Program.Call("AssistantDataPIDService", "Clear", new JArray());
        Assert.Equal("dl_top", DBUtils.ExecuteScalar<string>(ctx, "SELECT FTOPCLASSID FROM T_BAS_ASSISTANTDATA WHERE FID = 'dl_ast'"));
        DBUtils.Execute(ctx, "DELETE FROM T_META_SUBSYSTEM WHERE FID = 'dl_sub'; DELETE FROM T_BAS_ASSISTANTDATA WHERE FID = 'dl_ast'");
    }

    [Fact]
    public void ABaseDataRecordInUseIsFoundThroughTheNoLockHintAndTheTopOfEachArmOfAUnion()
    {
        // One id and two referring tables: SELECT TOP 1 ... FROM T1 WITH(NOLOCK) ... UNION ALL SELECT TOP 1 ...
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPEREF WHERE FREFOBJECTTYPEID = 'BD_Department' AND FOBJECTTYPEID IN ('SEC_User', 'BOS_ObjectType'); DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID = 7931;"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID) VALUES (7931, 'dl931', 7931);"
            + " INSERT INTO T_META_OBJECTTYPEREF (FOBJECTTYPEID, FREFOBJECTTYPEID, FTABLENAME, FFIELDNAME) VALUES ('SEC_User', 'BD_Department', 'T_SEC_USER', 'FUSERID'),"
            + " ('BOS_ObjectType', 'BD_Department', 'T_BD_DEPARTMENT', 'FMASTERID')");
        var refs = (List<Kingdee.BOS.Core.Base.Object.BaseDataRefResult>)Program.Call("IBaseDataService", "CheckBaseDataRefInfo", JArray.Parse("['BD_Department',[7931],'System.Int64',null,1]"));
        Assert.Equal("7931", Assert.Single(refs).Id.ToString());
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPEREF WHERE FREFOBJECTTYPEID = 'BD_Department' AND FOBJECTTYPEID IN ('SEC_User', 'BOS_ObjectType'); DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID = 7931");
    }

    [Fact]
    public void OraclesNextValueFromDualDrawsFromTheSequence()
    {
        // The seed repair's step: alter the increment, draw once, set it back.
        DBUtils.Execute(ctx, "DROP SEQUENCE IF EXISTS DL_SEQ; CREATE SEQUENCE DL_SEQ START 10; ALTER SEQUENCE DL_SEQ INCREMENT BY 90");
        DBUtils.Execute(ctx, "/*dialect*/ select DL_SEQ.nextval from dual");
        DBUtils.Execute(ctx, "ALTER SEQUENCE DL_SEQ INCREMENT BY 1");
        Assert.Equal(11L, DBUtils.ExecuteScalar<long>(ctx, "SELECT nextval('DL_SEQ')", 0L));
        DBUtils.Execute(ctx, "DROP SEQUENCE DL_SEQ");
    }

    [Fact]
    public void TheExtensionsOfAFormAreWalkedThroughTheJoinOfItsNamesBeforeTheUnionAddsTheFormItself()
    {
        // CONNECT BY over a join, filtered after the walk (an extension under a copy is still found), then UNION ALL.
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE_L WHERE FID LIKE 'dl_f%'; DELETE FROM T_META_OBJECTTYPE WHERE FID LIKE 'dl_f%';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FDEVTYPE, FBASEOBJECTID) VALUES ('dl_f0', 100, 0, ' '), ('dl_f1', 100, 2, 'dl_f0'), ('dl_f2', 100, 0, 'dl_f0'), ('dl_f3', 100, 2, 'dl_f2');"
            + " INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('dl_f0', 2052, 'f0'), ('dl_f1', 2052, 'f1'), ('dl_f2', 2052, 'f2'), ('dl_f3', 2052, 'f3'), ('dl_f1', 1033, 'e1')");
        var nodes = (List<Kingdee.BOS.Core.Objects.Metadata.ObjectTypeNode>)Program.Call("IMetaDataService", "GetObjectTypeNodes", new JArray("dl_f0"));
        Assert.Equal(new[] { "dl_f0", "dl_f1", "dl_f3" }, nodes.Select(n => n.Id).OrderBy(id => id).ToArray());
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE_L WHERE FID LIKE 'dl_f%'; DELETE FROM T_META_OBJECTTYPE WHERE FID LIKE 'dl_f%'");
    }

    [Fact]
    public void TheOracleCatalogueGivesTextAndTimestampColumnsALength()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS TMPDLLEN; CREATE TABLE TMPDLLEN (FID INT PRIMARY KEY, FTEXT TEXT, FDATE TIMESTAMP)");
        var schema = (Dictionary<string, Kingdee.BOS.Core.DbSchema.DbTableSchema>)Program.Call("IDBService", "GetTableSchema", new JArray { new JArray("TMPDLLEN") });
        Assert.Contains(schema["TMPDLLEN"].Columns, c => c.Name == "FTEXT" && c.Length > 0);
        Assert.Contains(schema["TMPDLLEN"].Columns, c => c.Name == "FDATE" && c.Length == 8);
        DBUtils.Execute(ctx, "DROP TABLE TMPDLLEN");
    }

    [Fact]
    public void ACountIsReadAsAnIntegerAsOnSqlServer()
    {
        // PostgreSQL's count(*) is a bigint; the chat platform's error log reads it with GetInt32.
        using (var reader = DBUtils.ExecuteReader(ctx, "SELECT count(*) AS errorcount FROM (VALUES (1), (2)) v(x)"))
        {
            Assert.True(reader.Read());
            Assert.Equal(2, reader.GetInt32(0));
        }
    }

    [Fact]
    public void ATextInSeveralLanguagesGivenAsAStringIsStoredInTheUsersLocale()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 7941");
        Program.Call("IWarnAppSettingFieldService", "AddGetWarnAppSettingFiled", JArray.Parse("[{LappsetId:7941,Field:'FBillNo',Butype:1,key:'k',Name:{'1033':'Bill No','2052':'单据编号'},Apptype:1}]"));
        Assert.Equal("单据编号", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNAME FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 7941"));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 7941");
    }
}
