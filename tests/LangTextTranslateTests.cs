using System;
using System.Collections.Generic;
using System.Globalization;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.App.Core.Language;
using Newtonsoft.Json.Linq;
using Xunit;

// LangTextTranslateService.GetMulLangVersion, called on the class as the host resolves it (it takes two contexts), and its Save.
public class LangTextTranslateTests
{
    private readonly Context ctx = Program.Start();

    private string Version(int lcid, Dictionary<string, Version> installed)
    {
        CultureInfo old = ctx.UserLocale;
        ctx.UserLocale = new CultureInfo(lcid);
        try
        {
            return new LangTextTranslateService().GetMulLangVersion(ctx, ctx, installed);
        }
        finally
        {
            ctx.UserLocale = old;
        }
    }

    [Fact]
    public void EnglishTakesTheDataCenterVersionDescriptionAndChineseNeedsNone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_INSTALLEDPACKAGE_L WHERE FPKGID = 'K3Cloud_DC_VERSION_1033'; DELETE FROM T_BOS_INSTALLEDPACKAGE WHERE FPKGID = 'K3Cloud_DC_VERSION_1033';"
            + " INSERT INTO T_BOS_INSTALLEDPACKAGE (FPKGID) VALUES ('K3Cloud_DC_VERSION_1033'); INSERT INTO T_BOS_INSTALLEDPACKAGE_L (FPKGID, FLOCALEID, FDESCRIPTION) VALUES ('K3Cloud_DC_VERSION_1033', 2052, 'V8.1 EN')");
        Assert.Equal("V8.1 EN", Version(1033, new Dictionary<string, Version>()));
        Assert.Equal("", Version(2052, new Dictionary<string, Version>()));
    }

    [Fact]
    public void OtherLocalesTakeTheInstalledVersionOfTheirLanguagePackage()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_COMPOSITEPACKAGE WHERE FCPID IN ('T8LP_JA', 'T8LP_KO'); DELETE FROM T_BOS_PACKAGE WHERE FPKGID IN ('T8LP_JA', 'T8LP_KO');"
            + " INSERT INTO T_BOS_PACKAGE (FPKGID, FPKGTYPE, FVERSION, FDEPLOYTYPE) VALUES ('T8LP_JA', '2', '1.0', '0'), ('T8LP_KO', '2', '1.0', '0');"
            + " INSERT INTO T_BOS_COMPOSITEPACKAGE (FCPID, FCPTYPE, FLOCALEID) VALUES ('T8LP_JA', 'LanguagePackage', 1041), ('T8LP_KO', 'LanguagePackage', 1042)");
        var installed = new Dictionary<string, Version> { ["T8LP_JA"] = new Version(7, 5, 1), ["T8LP_KO"] = new Version(7, 6) };
        Assert.Equal("7.5.1", Version(1041, installed));
        // A locale without an installed language package gets no version.
        Assert.Null(Version(1041, new Dictionary<string, Version> { ["T8LP_KO"] = new Version(7, 6) }));
    }

    [Fact]
    public void TranslatedTextsOfAFormWithoutTranslationPlugInsGoStraightToTheSaveService()
    {
        string dir = System.IO.Path.GetDirectoryName(new Uri(typeof(LangTextTranslateTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FBILLNO = 'L60'");
        Program.Call("ILangTextTranslateService", "Save", JArray.Parse("['BOS_TestBill',[{FBillNo:'L60',FNote:'n60'}],null]"));
        Assert.Equal("n60", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNOTE FROM T_TEST_BILL WHERE FBILLNO = 'L60'", null));
        // The saved bill took the first id of the bill's sequence, which the push tests' source bill uses too.
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FBILLNO = 'L60'");
    }
}
