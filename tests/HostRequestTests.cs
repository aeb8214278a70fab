using Kingdee.BOS.App.Host;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Newtonsoft.Json.Linq;
using Xunit;

// Requests whose arguments the host builds as the application server would: data objects of a type their class declares, and generic methods.
public class HostRequestTests
{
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
    }
}
