using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.CommonFilter;
using Newtonsoft.Json.Linq;
using Xunit;

// ICommonFilterService reading, publishing and deleting a form's filter schemes, as the host resolves and calls it.
public class CommonFilterTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void APublishedSchemeBecomesAQuickViewOfItsFormWhichTheCardPoolTakesOnce()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_QUICKVIEWSCHEME_L WHERE FID IN (SELECT FID FROM T_BAS_QUICKVIEWSCHEME WHERE FFORMID = 'T36_BILL');"
            + " DELETE FROM T_BAS_QUICKVIEWSCHEME WHERE FFORMID = 'T36_BILL'");
        JArray publish = JArray.Parse("[{SchemeID:'t36s',Name:'Mine',FormID:'T36_BILL'},true]");
        Program.Call("ICommonFilterService", "PublishScheme", publish);
        var view = DBUtils.ExecuteDynamicObject(ctx, "SELECT q.FSCHEMEID, q.FUSERID, q.FISH5DATACARD, l.FNAME FROM T_BAS_QUICKVIEWSCHEME q"
            + " JOIN T_BAS_QUICKVIEWSCHEME_L l ON l.FID = q.FID AND l.FLOCALEID = 2052 WHERE q.FFORMID = 'T36_BILL'").Single();
        Assert.Equal(new object[] { "t36s", ctx.UserId, "1", "Mine" }, new[] { view["FSCHEMEID"], view["FUSERID"], view["FISH5DATACARD"], view["FNAME"] });
        var e = Assert.Throws<TargetInvocationException>(() => Program.Call("ICommonFilterService", "PublishScheme", publish));
        Assert.Equal("该业务对象已发布到数据卡片池，不能重复发布。", e.InnerException.Message);
    }

    [Fact]
    public void SchemesOfAFormAreListedAndASchemeCarriesItsSettings()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FILTERSCHEME WHERE FFORMID = 'T79_BILL'; DELETE FROM T_BAS_FILTERSCHEENTRY WHERE FSCHEMEID IN ('t79s1', 't79s2');"
            + " INSERT INTO T_BAS_FILTERSCHEME (FSCHEMEID, FFORMID, FSCHEMENAME, FUSERID, FISDEFAULT, FSEQ) VALUES"
            + " ('t79s1', 'T79_BILL', 'Default', 1, '1', 1), ('t79s2', 'T79_BILL', 'Mine', 1, '0', 2);"
            + " INSERT INTO T_BAS_FILTERSCHEENTRY (FENTRYID, FSCHEMEID, FENTITYKEY, FVALUE) VALUES"
            + " ('t79e1', 't79s2', 'FilterRule', 'FNumber = ''A'''), ('t79e2', 't79s2', 'OrderBy', 'FNumber')");
        var schemes = (List<SchemeEntity>)Program.Call("ICommonFilterService", "GetSchemeList", new JArray("T79_BILL"));
        Assert.Equal(2, schemes.Count);
        SchemeEntity preset = schemes.Find(s => s.SchemeID == "t79s1");
        Assert.True(preset.IsDefault);
        Assert.Equal("默认方案", preset.Name);
        var scheme = (SchemeEntity)Program.Call("ICommonFilterService", "GetSchemeData", new JArray("t79s2"));
        Assert.Equal("Mine", scheme.Name);
        Assert.Equal("FNumber = 'A'", scheme.FilterSetting);
        Assert.False(scheme.IsDefault);
        // Auto filter switched off on a scheme marks that scheme back as a plain one.
        DBUtils.Execute(ctx, "UPDATE T_BAS_FILTERSCHEME SET FISDEFAULT = '2' WHERE FSCHEMEID = 't79s2'");
        Program.Call("ICommonFilterService", "UpdateSchemeAutoFilterIn", new JArray("T79_BILL", "t79s2", false));
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FISDEFAULT FROM T_BAS_FILTERSCHEME WHERE FSCHEMEID = 't79s2'", null));
    }

    [Fact]
    public void ANewSchemeGetsAnIdAndIsStored()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FILTERSCHEME WHERE FFORMID = 'T79_NEW'");
        string id = (string)Program.Call("ICommonFilterService", "SaveScheme", JArray.Parse("[{'FormID':'T79_NEW','Name':'Saved','UserID':1}]"));
        Assert.Equal(id + "|Saved", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSCHEMEID || '|' || FSCHEMENAME FROM T_BAS_FILTERSCHEME WHERE FFORMID = 'T79_NEW'", null));
    }

    // A test's plug-in of the scheme's delete: the quick views of the scheme left when the job hands the scheme to that delete, within the job's transaction.
    public class QuickViewsAtDelete : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public static string Left;

        public override void OnPrepareOperationServiceOption(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.OnPrepareOperationServiceEventArgs e)
        {
            Left = DBUtils.ExecuteScalar<string>(Context, "SELECT COUNT(*) || '/' || (SELECT COUNT(*) FROM T_BAS_QUICKVIEWSCHEME_L l JOIN T_BAS_QUICKVIEWSCHEME q ON q.FID = l.FID"
                + " WHERE q.FSCHEMEID = 't36d') FROM T_BAS_QUICKVIEWSCHEME WHERE FSCHEMEID = 't36d'", null);
        }
    }

    [Fact]
    public void ADeletedSchemeGoesWithItsQuickViewsBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_QUICKVIEWSCHEME_L WHERE FID IN (SELECT FID FROM T_BAS_QUICKVIEWSCHEME WHERE FSCHEMEID = 't36d'); DELETE FROM T_BAS_QUICKVIEWSCHEME WHERE FSCHEMEID = 't36d';"
            + " DELETE FROM T_BAS_FILTERSCHEME WHERE FSCHEMEID = 't36d'; DELETE FROM T_BAS_FILTERSCHEME_L WHERE FSCHEMEID = 't36d';"
            + " INSERT INTO T_BAS_FILTERSCHEME (FSCHEMEID, FFORMID, FSCHEMENAME) VALUES ('t36d', 'T36_DEL', 'Gone'); INSERT INTO T_BAS_FILTERSCHEME_L (FPKID, FSCHEMEID, FDESCRIPTION) VALUES ('t36dl', 't36d', 'gone');"
            + " DELETE FROM T_META_OPERATESERVICEPLUGIN WHERE FID = 990036; INSERT INTO T_META_OPERATESERVICEPLUGIN (FID, FFORMID, FOPERATENUMBER, FPLUGINCLASS) VALUES (990036, 'BOS_FilterScheme', 'Delete', @C)",
            new SqlParam("@C", KDDbType.String, typeof(QuickViewsAtDelete).AssemblyQualifiedName));
        Program.Call("ICommonFilterService", "PublishScheme", JArray.Parse("[{SchemeID:'t36d',Name:'Gone',FormID:'T36_DEL'},false]"));
        QuickViewsAtDelete.Left = null;
        System.Action job = () =>
        {
            Assert.Contains("operation Delete of BOS_FilterScheme", Assert.ThrowsAny<System.Exception>(() => Program.Call("ICommonFilterService", "DeleteScheme", new JArray("t36d"))).GetBaseException().Message);
            DBUtils.Execute(ctx, "DELETE FROM T_META_OPERATESERVICEPLUGIN WHERE FID = 990036");
        };
        Assert.True(Licence.Behind(ctx, "BOS_FilterScheme", "Delete", job, Licence.Operation(ctx, "Delete"), "t36d").IsSuccess);
        // The quick view was removed first, in the transaction that the refusal undid; behind the check the scheme goes with its texts.
        Assert.Equal("0/0", QuickViewsAtDelete.Left);
        Assert.Equal("1|0|0", DBUtils.ExecuteScalar<string>(ctx, "SELECT (SELECT COUNT(*) FROM T_BAS_QUICKVIEWSCHEME WHERE FSCHEMEID = 't36d') || '|' || (SELECT COUNT(*) FROM T_BAS_FILTERSCHEME"
            + " WHERE FSCHEMEID = 't36d') || '|' || (SELECT COUNT(*) FROM T_BAS_FILTERSCHEME_L WHERE FSCHEMEID = 't36d')", null));
    }
}
