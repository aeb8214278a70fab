using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IWarnService's warning cards on users' home pages, as the host calls it.
public class WarnCardTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AUsersCardIsGrantedOnceItsStatusChangesAndItsMessagesComeNewestFirst()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNUSERCARD WHERE FUSERID = 7301; DELETE FROM T_BAS_WARNCARDDISPLAYDATA WHERE FUSERID = 7301;"
            + " INSERT INTO T_BAS_WARNCARDDISPLAYDATA (FID, FUSERID, FWARNID, FCREATETIME) VALUES ('t73a', 7301, 't73-old', now() - interval '1 day'), ('t73b', 7301, 't73-new', now())");
        var option = new JObject { ["UserId"] = 7301, ["WarnId"] = "t73w", ["IsSelected"] = true, ["Status"] = "A" };
        Program.Call("IWarnService", "InsertWarnUserCard", new JArray(option));
        Program.Call("IWarnService", "InsertWarnUserCard", new JArray(option));
        long card = DBUtils.ExecuteScalar<long>(ctx, "SELECT MAX(FID) FROM T_BAS_WARNUSERCARD WHERE FUSERID = 7301 HAVING COUNT(*) = 1", 0L);
        Assert.True((bool)Program.Call("IWarnService", "UpdateWarnCardStatus", new JArray(card, "B")));
        Assert.Equal("1B", DBUtils.ExecuteScalar<string>(ctx, "SELECT FISSHOW || FSTATUS FROM T_BAS_WARNUSERCARD WHERE FID = " + card, null));
        Assert.False((bool)Program.Call("IWarnService", "UpdateWarnCardStatus", new JArray(-1, "B")));
        Assert.Equal(new List<string> { "t73-new", "t73-old" }, (List<string>)Program.Call("IWarnService", "GetUserWarnCardMsgWarnList", new JArray(7301)));
    }
}
