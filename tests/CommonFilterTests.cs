using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.CommonFilter;
using Newtonsoft.Json.Linq;
using Xunit;

// ICommonFilterService reading a form's filter schemes and one scheme's settings, as the host resolves and calls it.
public class CommonFilterTests
{
    private readonly Context ctx = Program.Start();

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
    }

    [Fact]
    public void ANewSchemeGetsAnIdAndIsStored()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FILTERSCHEME WHERE FFORMID = 'T79_NEW'");
        string id = (string)Program.Call("ICommonFilterService", "SaveScheme", JArray.Parse("[{'FormID':'T79_NEW','Name':'Saved','UserID':1}]"));
        Assert.Equal(id + "|Saved", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSCHEMEID || '|' || FSCHEMENAME FROM T_BAS_FILTERSCHEME WHERE FFORMID = 'T79_NEW'", null));
    }
}
