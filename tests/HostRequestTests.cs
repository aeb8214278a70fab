using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Newtonsoft.Json.Linq;
using Xunit;

// Requests whose arguments the host builds as the application server would: data objects of a type their class declares, generic methods, overloads,
// metadata by id, documents of a form named with them; and results as it prints them.
public class HostRequestTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SimpleMessagesAreTakenAsTheMessageListsTheyAre()
    {
        Assert.Null(Program.Call("BOSBasicPlatformMessageService", "SendSimpleMessage", JArray.Parse("[0,[{Title:'a',Content:'c1',ReceiverId:1}],[1,2]]")));
        Assert.Null(Program.Call("BOSBasicPlatformMessageService", "SendSimpleMessage", JArray.Parse("[0,[{Title:'a',Content:'c1',Receivers:[{Receiver:{Id:1}}]}]]")));
    }

    [Fact]
    public void AToDoIsSentWithObjectAsTheGenericMethodsTypeArgument()
    {
        var result = Assert.IsType<UnifiedProcessResult<object>>(Program.Call("IYZJUnifiedProcessService", "SendToDoMsg", JArray.Parse("[{AppId:'10681'}]")));
        Assert.False(result.Success);
    }

    // Base 68: an abstract data-centre argument is built as the one class that has every member given (a Windows user: SQL Server's).
    [Fact]
    public void AnAbstractArgumentIsBuiltAsTheOneClassHoldingItsMembers()
    {
        var info = Assert.IsType<Kingdee.BOS.App.EnvironmentDetect.SqlServerDataBaseInfo>(Program.Call("EnvironmentDetectHelper", "ConvertDataBase", JArray.Parse("[{DatabaseType:0,ServerInstance:'db1',IsWindiwsUser:true},false]")));
        Assert.Equal("db1", info.ServerInstance);
        // Where several classes could hold the members given, the argument names its class: [class name, values].
        var oracle = Assert.IsType<Kingdee.BOS.App.EnvironmentDetect.OracleDataBaseInfo>(Program.Call("EnvironmentDetectHelper", "ConvertDataBase",
            JArray.Parse("[['OracleDataCenterInfo',{DatabaseType:'Oracle',ServerInstance:'ora1'}],false]")));
        Assert.Equal("ora1", oracle.ServerInstance);
    }

    // Root-mz 46: a string that loads as no form leaves the call to the overload that takes it as a parameter object's id.
    [Fact]
    public void AStringThatLoadsNoFormIsTriedOnTheOtherOverloads()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'h34_Param'");
        Assert.True((bool)Program.Call("IUserParameterService", "Save", JArray.Parse("['h34_Param',8201,'<A>1</A>','k1',true]")));
        Assert.Equal("<Root><A>1</A></Root>", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPARAMETERS FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'h34_Param' AND FUSERID = 8201", null));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'h34_Param'");
    }

    // Validation F1, M5, base 42: a loaded form prints as the metadata service stores it, so what its load changed can be read.
    [Fact]
    public void AFormPrintsAsItsStoredXml()
    {
        string printed = Program.Print(Program.Call("IMetaDataService", "Load", JArray.Parse("['SEC_User',true]")));
        Assert.StartsWith("\"<FormMetadata>", printed);
        Assert.Contains("<FieldName>FUSERACCOUNT</FieldName>", printed);
    }

    // Validation M9: metadata of another model type is loaded by its id in its own type, here a conversion flow, whose save checks its forms.
    [Fact]
    public void MetadataOfAnotherModelTypeIsLoadedByItsIdInItsOwnType()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'H34_Flow'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML)"
            + " VALUES ('H34_Flow', 700, 'BOS', '1', '1', 0, '<ConvertMetaData><Id>H34_Flow</Id><ModelTypeId>700</ModelTypeId><Flow><Id>H34_Flow</Id></Flow></ConvertMetaData>')");
        var refused = Record.Exception(() => Program.Call("IMetaDataService", "Save", new JArray("H34_Flow")));
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'H34_Flow'");
        Assert.Equal("单据转换流程是空的，没有任何元素！", refused.InnerException.Message);
    }

    // Root-al 22: documents of a call that names no form come with its id, [form id, values]; a document type is given by its form's id.
    [Fact]
    public void DocumentsOfACallThatNamesNoFormComeWithTheirFormsId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 3401");
        Program.Call("IBusinessDataService", "Save", JArray.Parse("[['SEC_User',[{Id:3401,FUserAccount:'h34u',FName:'H34'}]],null]"));
        Assert.Equal("h34u", DBUtils.ExecuteScalar<string>(ctx, "SELECT FUSERACCOUNT FROM T_SEC_USER WHERE FUSERID = 3401", null));
        Program.Call("IBusinessDataService", "Delete", JArray.Parse("[[3401],'SEC_User']"));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_SEC_USER WHERE FUSERID = 3401", 0));
    }
}
