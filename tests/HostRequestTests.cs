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
}
