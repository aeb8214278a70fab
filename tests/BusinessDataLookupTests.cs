using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// IBusinessDataService's small look-ups and the filter-condition symbol groups, as the host resolves and calls them.
public class BusinessDataLookupTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ListQueryExemptionsAndTheMainBookOfAnOrgAreRead()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_LISTQUERYCTRLEXCEPT; INSERT INTO T_BAS_LISTQUERYCTRLEXCEPT (FOBJECTID) VALUES ('T78_FORM');"
            + " DELETE FROM T_ORG_ACCOUNTSYSTEM WHERE FACCTSYSTEMID = 7820; DELETE FROM T_BD_ACCOUNTBOOK WHERE FBOOKID IN (7831, 7832);"
            + " INSERT INTO T_ORG_ACCOUNTSYSTEM (FACCTSYSTEMID, FISDEFAULT) VALUES (7820, '1');"
            + " INSERT INTO T_BD_ACCOUNTBOOK (FBOOKID, FACCTSYSTEMID, FACCOUNTORGID, FBOOKTYPE) VALUES (7831, 7820, 7800, '2'), (7832, 7820, 7800, '1')");
        Assert.True((bool)Program.Call("IBusinessDataService", "IsListQueryCtrlExcept", new JArray("t78_form")));
        Assert.False((bool)Program.Call("IBusinessDataService", "IsListQueryCtrlExcept", new JArray("T78_OTHER")));
        Assert.Equal(7832L, (long)Program.Call("IBusinessDataService", "GetDefaultBookInfo", new JArray(7800)));
        Assert.Equal(0L, (long)Program.Call("IBusinessDataService", "GetDefaultBookInfo", new JArray(7899)));
    }

    [Fact]
    public void AFluidSettingIsTheUsersOwnOrAPresetOne()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FLUIDSETS WHERE FTOBJECTTYPEID = 'T78_BILL';"
            + " INSERT INTO T_BAS_FLUIDSETS (FID, FFORMID, FTOBJECTTYPEID, FTOBJBIZTYPE, FCREATORID, FAPPLYTO) VALUES"
            + " ('t78f1', 'BOS_FLUIDFORMSETTINGS', 'T78_BILL', 'B1', -1, -149), ('t78f2', 'BOS_FLUIDFORMSETTINGS', 'T78_BILL', 'B2', 99, 0)");
        Assert.Equal("t78f1", (string)Program.Call("IBusinessDataService", "GetFluidSettingsId", new JArray(JObject.FromObject(new FluidSettingArgs { TargetFormId = "T78_BILL", BizType = "B1" }))));
        // Another user's own setting is not offered.
        Assert.Equal("", (string)Program.Call("IBusinessDataService", "GetFluidSettingsId", new JArray(JObject.FromObject(new FluidSettingArgs { TargetFormId = "T78_BILL", BizType = "B2" }))));
    }

    [Fact]
    public void SymbolsAreCopiedIntoANewCustomGroupAndTheGroupIsDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MDL_FILTERCONDITION; DELETE FROM T_MDL_FILTERCONDITION_L;"
            + " INSERT INTO T_MDL_FILTERCONDITION (FID, FCONDITIONTYPEID, FSEQ, FOPERATE, FVALUE, FCLASSNAME, FISCUST) VALUES (11, 1, 1, '=', 'v', '', '0'), (12, 1, 2, '<>', '', '', '0');"
            + " INSERT INTO T_MDL_FILTERCONDITION_L (FPKID, FID, FLOCALEID, FNAME) VALUES (21, 11, " + ctx.UserLocale.LCID + ", 'equals'), (22, 12, " + ctx.UserLocale.LCID + ", 'differs')");
        Assert.True((bool)Program.Call("IBusinessDataService", "InsertSymbolGroup", new JArray(new JArray(11, 12), -1)));
        var symbols = (Kingdee.BOS.Orm.DataEntity.DynamicObject[])Program.Call("IBusinessDataService", "LoadFilterSymbolList", new JArray(100001));
        Assert.Equal(new[] { "equals", "differs" }, System.Array.ConvertAll(symbols, s => (string)s["FNAME"]));
        Assert.Equal(2, ((Kingdee.BOS.Orm.DataEntity.DynamicObject[])Program.Call("IBusinessDataService", "LoadFilterGroupList", new JArray(true))).Length);
        Assert.True((bool)Program.Call("IBusinessDataService", "DeleteSymbolGroup", new JArray(100001)));
        Assert.Single((Kingdee.BOS.Orm.DataEntity.DynamicObject[])Program.Call("IBusinessDataService", "LoadFilterGroupList", new JArray(true)));
        // Preset symbols are never deleted.
        Assert.False((bool)Program.Call("IBusinessDataService", "DeleteSymbolGroup", new JArray(1)));
    }
}
