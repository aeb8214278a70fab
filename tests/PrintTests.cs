using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// IPrintService's tables (XAML transform settings, pages kept per task, cross-site print tasks, move-report booklets)
// and the background print queue (IBackgroundPrintTaskService and its scheduled task), as the host calls them.
public class PrintTests
{
    private readonly Context ctx = Program.Start();

    private static object Print(string method, params object[] args)
    {
        return Program.Call("IPrintService", method, new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a))));
    }

    private string Scalar(string sql)
    {
        return Convert.ToString(DBUtils.ExecuteScalar<object>(ctx, sql));
    }

    [Fact]
    public void XamlTransformSettingsAreReadOnceAndThenServedFromTheCache()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_PRINTXAMLTRANSFORM; INSERT INTO T_BOS_PRINTXAMLTRANSFORM VALUES ('FontSize', '12'), ('Margin', '5')");
        var first = (DynamicObjectCollection)Print("GetXamlTransformConfig");
        Assert.Equal(new[] { "12", "5" }, first.OrderBy(r => (string)r["FPARAMKEY"]).Select(r => (string)r["FPARAMVALUE"]));
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_PRINTXAMLTRANSFORM");
        Assert.Equal(2, ((DynamicObjectCollection)Print("GetXamlTransformConfig")).Count);
    }

    [Fact]
    public void PagesAreKeptUnderOneRecordATaskCountedAndDeleted()
    {
        var info = new NotePagePersistentInfo("T23-P1", PagePersistentType.LocalDB);
        Print("DeletePageData", (object)new[] { info });
        info.PrintData = new List<Tuple<int, string>> { Tuple.Create(1, "page1"), Tuple.Create(2, "page2") };
        Assert.True(((ResultInfo)Print("SavePageData", info)).Successful);
        info.PrintData = new List<Tuple<int, string>> { Tuple.Create(3, "page3") };
        Assert.True(((ResultInfo)Print("SavePageData", info)).Successful);
        Assert.Equal("1", Scalar("SELECT COUNT(*) FROM T_BOS_PRINTTASKENTRY WHERE FENTRYID = 'T23-P1'"));

        var totals = (ResultInfo<DynamicObjectCollection>)Print("GetTaskPageTotalCount", new List<string> { "T23-P1", "T23-NONE" });
        Assert.Equal(3, Convert.ToInt32(Assert.Single(totals.Result)["FSeq"]));
        Assert.Empty(((ResultInfo<DynamicObjectCollection>)Print("GetTaskPageTotalCount", Enumerable.Range(0, 500).Select(i => "T23-N" + i).ToList())).Result);
        Assert.True(((ResultInfo)Print("DeletePageData", (object)new[] { info })).Successful);
        Assert.Equal("0", Scalar("SELECT COUNT(*) FROM T_BOS_PRINTTASKDETAIL WHERE FENTRYID = 'T23-P1'"));

        Assert.Equal("TaskId is null or TaskId is WhiteSpace Only", ((ResultInfo)Print("SavePageData", new NotePagePersistentInfo(" ", PagePersistentType.LocalDB))).Message);
        Assert.Equal("PrintData is null or PrintDataList is Empty", ((ResultInfo)Print("SavePageData", new NotePagePersistentInfo("T23-P2", PagePersistentType.LocalDB))).Message);
    }

    [Fact]
    public void CrossSiteTasksKeepStatusProgressAndTheFilesOfTheirPages()
    {
        var task = new PrintCrossParameter { FormId = "T23_BILL", SchemeId = "S1", Status = BackgroundPrintTaskStatus.Waiting, TotalItemCount = 4 };
        string id = (string)Print("CreatePrintCrossTask", task);
        Assert.Equal("0", Print("GetPrintCrossTaskStatus", id));
        Print("UpdatePrintCrossTaskStatus", new PrintCrossParameter { PrintCrossId = id, Status = BackgroundPrintTaskStatus.PrintError, ErrorMsg = "boom" });
        Assert.Equal("3", Print("GetPrintCrossTaskStatus", id));
        Assert.Equal("boom", Scalar("SELECT FERRORMSG FROM T_BOS_PRINTCROSSTASK WHERE FID = '" + id + "'"));
        Print("UpdatePrintCrossTaskProcess", id, 2);
        Print("UpdatePrintCrossTaskProcess", id, 1);
        var read = (PrintCrossParameter)Print("GetPrintCrossTask", id);
        Assert.Equal(Tuple.Create("T23_BILL", 3, 4), Tuple.Create(read.FormId, read.ItemCount, read.TotalItemCount));

        string action = "T23-A-" + id;
        string entry = (string)Print("CreatePrintCrossTaskEntry", new PrintCrossEntry { PrintCrossId = id, ActionKey = action });
        Assert.Equal(id, Assert.Single((DynamicObjectCollection)Print("GetPrintCrossTaskIds", (object)new[] { action }))["FID"]);
        string folder = PathUtils.GetPhysicalPath(KeyConst.TEMPFILEPATH);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "t23-pages.txt"), "pages");
        Print("SaveCrossTaskPageData", new PrintCrossDetail { TaskId = entry, ActionKey = action, PrintData = Tuple.Create(1, 5, "t23-pages.txt") });
        Print("SaveCrossTaskPageData", new PrintCrossDetail { TaskId = entry, ActionKey = action, PrintData = Tuple.Create(6, 8, "") });
        var totals = (ResultInfo<DynamicObjectCollection>)Print("GetCrossTaskPageTotalCount", new List<string> { action });
        Assert.Equal(8, Convert.ToInt32(Assert.Single(totals.Result)["FSeq"]));
        string detail = Scalar("SELECT FDETAILID FROM T_BOS_PRINTCROSSTASKDETAIL WHERE FACTIONID = '" + action + "' AND FSTARTSEQ = 1");
        Assert.Equal("t23-pages.txt", Print("GetNotePrintFilesByFileId", detail));

        Print("DeleteNotePrintFile", (object)new[] { action });
        Assert.False(File.Exists(Path.Combine(folder, "t23-pages.txt")));
    }

    [Fact]
    public void BookletPagesAreSavedOnceABookAndStartPage()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_MOVERPTBOOKENTRY WHERE FID = 2351");
        var book = new MoveRptPrintData { RecordId = 2351, BookNumber = 1, Title = "book 1", StartPageNumber = 1, EndPageNumber = 10 };
        var saved = (ResultInfo<string>)Print("SaveMoveRptPrintBookData", book);
        Assert.True(saved.Successful);
        Assert.Equal(saved.Result, Scalar("SELECT FPRINTTASKID FROM T_BOS_MOVERPTBOOKENTRY WHERE FID = 2351 AND FPAGEENDINDEX = 10"));
        var again = (ResultInfo<string>)Print("SaveMoveRptPrintBookData", book);
        Assert.False(again.Successful);
        Assert.StartsWith("BookNumber And StartIndex Is Exist", again.Message);

        var noPages = (ResultInfo<DynamicObject>)Print("CreateMoveRptPrintBookRecord", new MoveRptPrintParam { FormId = "T23_RPT", TemplateId = "T1", BookPageLimit = 0 });
        Assert.Equal("MoveRptPrintParam.BookPageLimit, Need To More Than Zero; Input:0", noPages.Message);
        var noTitle = (ResultInfo<DynamicObject>)Print("CreateMoveRptPrintBookRecord", new MoveRptPrintParam { FormId = "T23_RPT", TemplateId = "T1", BookPageLimit = 10, TitleExpression = " " });
        Assert.False(noTitle.Successful);
        var record = (ResultInfo<DynamicObject>)Print("CreateMoveRptPrintBookRecord", new MoveRptPrintParam { FormId = "T23_RPT", TemplateId = "T1", BookPageLimit = 10, TitleExpression = "t" });
        Assert.True(record.Successful);
        Assert.Equal("T23_RPT/T1/10/" + ctx.UserId, Scalar("SELECT FMOVERPTID || '/' || FNOTETEMPLATEID || '/' || FBOOKPAGELIMIT || '/' || FCREATORID FROM T_BOS_MOVERPTBOOKPRINT WHERE FID = " + record.Result[0]));
    }

    [Fact]
    public void BackgroundTasksAreClaimedOnceAndFailWhereTheWebLayerWouldRebuildTheirView()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_PRINTTASK; DELETE FROM T_BOS_PRINTTASKENTRY WHERE FID = 'T23-B1'");
        Func<string, object[], object> call = (m, a) => Program.Call("IBackgroundPrintTaskService", m, new JArray(a));
        call("AddPrintTask", new object[] { "T23-B1", "task", "T23_BILL", "S1", "{}", "{}", "{}", "{}", "{}", 1, 1, "0" });
        Assert.Equal("0", Scalar("SELECT FSTATUS FROM T_BOS_PRINTTASK WHERE FID = 'T23-B1'"));
        Assert.Equal(1, call("SetPrintTaskDoing", new object[] { "T23-B1" }));
        Assert.Equal(0, call("SetPrintTaskDoing", new object[] { "T23-B1" }));
        call("AddPrintData", new object[] { "T23-B1", "", "<html/>" });
        DynamicObject output = Assert.Single((DynamicObjectCollection)call("GetPrintDataList", new object[] { "T23-B1", true }));
        Assert.Equal(Tuple.Create(" ", "<html/>"), Tuple.Create((string)output["FPRINTERNAME"], (string)output["FPRINTDATA"]));

        call("UpdatePrintTaskStatus", new object[] { "T23-B1", 0 });
        Program.Call("BackgroundPrintTaskService", "Run", new JArray(new JObject { ["ScheduleId"] = "10008" }));
        Assert.Equal("3", Scalar("SELECT FSTATUS FROM T_BOS_PRINTTASK WHERE FID = 'T23-B1'"));
        Assert.StartsWith("重建视图异常:", Scalar("SELECT FERRORMSG FROM T_BOS_PRINTTASK WHERE FID = 'T23-B1'"));
    }

    [Fact]
    public void PrintsAreCountedOnTheBillAndRefusedAtTheLimitOfItsBillParameters()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(PrintTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestPrintBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_PRINTBILL WHERE FID IN (2381, 2382); INSERT INTO T_TEST_PRINTBILL (FID, FBILLNO, FPRINTCOUNT) VALUES (2381, 'P1', 0), (2382, 'P2', 0);"
            + " DELETE FROM T_BAS_BILLGLOBALPARAMETER WHERE FFORMID = 'BOS_TestPrintBill'; INSERT INTO T_BAS_BILLGLOBALPARAMETER (FID, FFORMID, FMAXPRINTS, FPRINTCONTROL) VALUES (2380, 'BOS_TestPrintBill', 1, '1')");
        Program.Call("ISystemParameterService", "ClearCacheOfBillGlobalParameter", new JArray { new JArray("BOS_TestPrintBill") });
        Print("UpdatePrintCount", "BOS_TestPrintBill", new[] { "2382 " });
        Assert.Equal("0,1", Scalar("SELECT STRING_AGG(FPRINTCOUNT::text, ',' ORDER BY FID) FROM T_TEST_PRINTBILL WHERE FID IN (2381, 2382)"));
        var checks = (List<ValidationResult>)Print("BatchValidatePrintCount", "BOS_TestPrintBill", new[] { "2381", "2382", " " });
        Assert.Equal(new[] { true, false, true }, checks.Select(c => c.IsSuccess));
        Assert.Equal(new[] { 0, 1 }, checks.Take(2).Select(c => c.PrintedCount));
        Assert.Contains("已经达到最大打印次数", checks[1].Message);
        Assert.False(checks[2].IsControlPrintCount);
    }

    [Fact]
    public void NotePrintSettingsFallBackFromTheUserToEveryUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'T23_PRINTFORM'");
        Assert.True((bool)Print("SaveNotePrintParaForAllUser", "t23_printform", "[\"all\"]"));
        Assert.True((bool)Print("SaveNotePrintPara", "T23_PRINTFORM", 2301L, "[\"own\"]"));
        Assert.Equal("[\"own\"]", Print("LoadNotePrintPara", "T23_PRINTFORM", 2301L));
        Assert.Equal("[\"all\"]", Print("LoadNotePrintPara", "T23_PRINTFORM", 2302L));
        Assert.False((bool)Print("SaveNotePrintPara", " ", 2301L, "[]"));
    }

    [Fact]
    public void ThePrintLicenceIsNeitherCloudNorALicensedEdition()
    {
        Assert.Equal(PrintLicType.NonHighEndNonSubscription, ((PrintLic)Print("GetPrintLicense")).LicType);
    }
}
