using System.Collections.Generic;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// ISQLScriptService and the table-schema reader: scripts made from live tables (CREATE TABLE, data INSERT, console
// menus) and a table's column schema.
public class SQLScriptTests
{
    private readonly Context ctx = Program.Start();

    private static object Call(string method, params object[] args)
    {
        return Program.Call("ISQLScriptService", method, new JArray(args));
    }

    [Fact]
    public void ScriptsAreMadeFromTheTablesColumnsAndRows()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_EXCELPRINT WHERE FBILLFORMID = 'T23_SCRIPT';"
            + " INSERT INTO T_BOS_EXCELPRINT (FID, FBILLFORMID, FNAME, FDATA) VALUES ('t23s1', 'T23_SCRIPT', 'it''s', '\\x0102'), ('t23s2', 'T23_SCRIPT', 'b', NULL)");
        string create = (string)Call("GenCreateTableSQL", new JArray("T_BOS_EXCELPRINT"));
        Assert.StartsWith("IF NOT EXISTS (SELECT * FROM KSQL_USERTABLES WHERE KSQL_TABNAME = 'T_BOS_EXCELPRINT')\r\nCREATE TABLE T_BOS_EXCELPRINT(", create);
        Assert.Contains("fname VARCHAR(255) DEFAULT ''", create);
        Assert.Matches("[^,]\r\n\\);\r\n\r\n$", create);

        var insert = (Dictionary<string, string>)Call("GenInsertSQLScript", "SQLServer", "T_BOS_EXCELPRINT", "FBILLFORMID='T23_SCRIPT'", "FID", "t23", "FID,FNAME,FDATA", null);
        Assert.Contains("DELETE T_BOS_EXCELPRINT WHERE FBILLFORMID='T23_SCRIPT';\r\nINSERT INTO T_BOS_EXCELPRINT(FID,FNAME,FDATA) VALUES ('t23s1','it''s',null) ;", insert["SQLScript"]);
        Assert.Contains("<Column Name=\"FID\" Value=\"t23s1\"", insert["T_BOS_EXCELPRINT.t23s1.xml"]);
        Assert.False(insert.ContainsKey("T_BOS_EXCELPRINT.t23s2.xml"));
        Assert.Empty((Dictionary<string, string>)Call("GenUpdateSQLScript", "SQLServer", "T_BOS_EXCELPRINT", "", "", "d", "FID", null));

        DataTable schema = (DataTable)Program.Call("TableSchemaReader", "GetTableSchema", new JArray("T_BOS_EXCELPRINT"));
        Assert.Equal(9, schema.Rows.Count);
        Assert.Equal(0, ((DataTable)Program.Call("TableSchemaReader", "GetTableSchema", new JArray("T_BOS_EXCELPRINT; DROP TABLE X"))).Rows.Count);
    }

    [Fact]
    public void MenuScriptsFollowAFormsScreensUpToTheirTopClass()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_TOPCLASS WHERE FTOPCLASSID = 'T23TC'; DELETE FROM T_META_SUBSYSTEM WHERE FID = 'T23SS';"
            + " DELETE FROM T_META_CONSOLESUBFUNC WHERE FSUBFUNCID = 'T23SF'; DELETE FROM T_META_CONSOLEDETAIL WHERE FDETAILFUNCID = 'T23D';"
            + " INSERT INTO T_META_TOPCLASS (FTOPCLASSID) VALUES ('T23TC'); INSERT INTO T_META_SUBSYSTEM (FID, FTOPCLASSID) VALUES ('T23SS', 'T23TC');"
            + " INSERT INTO T_META_CONSOLESUBFUNC (FSUBFUNCID, FSUBSYSTEMID) VALUES ('T23SF', 'T23SS');"
            + " INSERT INTO T_META_CONSOLEDETAIL (FDETAILFUNCID, FSUBFUNCID, FSUBSYSTEMID, FOBJECTID) VALUES ('T23D', 'T23SF', 'T23SS', 'T23_MENU')");
        string script = ((Dictionary<string, string>)Call("CreateMenuScriptByBO", new JArray("T23_MENU")))["SQLScript"];
        Assert.Contains("DELETE FROM T_META_TOPCLASS  WHERE (FTOPCLASSID='T23TC')", script);
        Assert.Contains("DELETE FROM T_META_SUBSYSTEM  WHERE (FID='T23SS')", script);
        Assert.Contains("DELETE FROM T_META_CONSOLEDETAIL  WHERE (FDETAILFUNCID='T23D')", script);
        Assert.Contains("DELETE FROM T_META_CONSOLEDETAIL  WHERE 1=2", (((Dictionary<string, string>)Call("CreateMenuScriptByBO", new JArray("T23_NONE")))["SQLScript"]));
    }

    // Inout 26: the organisation numbers arrive as the list of strings the generator takes; an organisation's parameters come out as pre-insert XML.
    [Fact]
    public void SystemParametersOfTheListedOrganisationsAreWrittenAsPreInsertXml()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 8262; DELETE FROM T_BAS_SYSPARAMETER WHERE FORGID = 8262;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (8262, 'O8262');"
            + " INSERT INTO T_BAS_SYSPARAMETER (FID, FPARAMETEROBJID, FORGID, FPARAMETERS) VALUES ('p8262', 'P8262', 8262, '<P8262/>')");
        string xml = (string)Call("GetBusinessDataXMLScript", "SystemParameter", new JArray("O8262", "O8263"));
        Assert.Contains("P8262", xml);
        Assert.Contains("O8262", xml);
    }

    [Fact]
    public void AStatementsRowsComeBackAsATable()
    {
        var rows = (DataTable)Call("GetTableBySQL", "SELECT FID, FNAME FROM T_BOS_EXCELPRINT WHERE FBILLFORMID = 'T23_NONE' UNION ALL SELECT 't78', 'x'");
        Assert.Equal("t78", rows.Rows[0]["fid"]);
        Assert.Equal(1, rows.Rows.Count);
    }

    [Fact]
    public void AFormsMetadataRowsAreWrittenAsXmlWithTheirKeysForEachLocale()
    {
        var xml = (Dictionary<string, string>)Call("GetBusinessObjectMetaData", "BOS_BillMultiView", new JArray());
        Assert.Equal(new[] { "metaData", "metaData2052" }, xml.Keys);
        Assert.Contains("<Column Name=\"FID\" Value=\"BOS_BillMultiView\" Type=\"VARCHAR\" />", xml["metaData"]);
        Assert.Contains("<FKERNELXML>&lt;FormMetadata&gt;", xml["metaData"]);
        Assert.Contains("<Column Name=\"FLOCALEID\" Value=\"2052\" Type=\"INT\" />", xml["metaData2052"]);
        Assert.Equal("", Call("GetBusinessDataXMLScript", "NoSuchType", null));
    }
}
