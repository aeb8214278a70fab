using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserSystemMenuSettingService as the host resolves and calls it, on T_BAS_USERMENUSETTING.
public class UserSystemMenuSettingTests
{
    private readonly Context ctx = Program.Start();

    private static JObject Menu(string id, MenuSettingStatus status)
    {
        return JObject.FromObject(new MenuSettingStatusInfo { Id = id, MenuLevelType = MenuLevelType.Sub, SettingStatus = status, ParentId = "P" });
    }

    private static object Call(string method, params object[] args)
    {
        return Program.Call("IUserSystemMenuSettingService", method, new JArray(args));
    }

    [Fact]
    public void SaveStoresHiddenMenusOnceAndEnablingDeletesTheStoredRow()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERMENUSETTING WHERE FUSERID = 909001");
        var hide = new JArray(Menu("M1", MenuSettingStatus.Disable), Menu("M2", MenuSettingStatus.Disable), Menu("M3", MenuSettingStatus.Enabled));
        Assert.True(((ResultInfo)Call("SaveUserMenuSettingStatus", 909001L, hide)).Successful);
        Assert.True(((ResultInfo)Call("SaveUserMenuSettingStatus", 909001L, hide)).Successful);
        var stored = (List<MenuSettingStatusInfo>)Call("GetUserSettingMenuStatus", 909001L);
        Assert.Equal(2, stored.Count);
        Assert.All(stored, s => Assert.Equal(MenuSettingStatus.Disable, s.SettingStatus));
        Assert.Equal(2, ((List<MenuSettingStatusInfo>)Call("GetUserSettingMenuStatusByType", 909001L, (int)MenuLevelType.Sub)).Count);
        Assert.Empty((List<MenuSettingStatusInfo>)Call("GetUserSettingMenuStatusByTypes", 909001L, new JArray()));

        Call("SaveUserMenuSettingStatus", 909001L, new JArray(Menu("M1", MenuSettingStatus.Enabled)));
        var invalid = (List<MenuSettingStatusInfo>)Call("GetUserInvalidMenuStatus", 909001L);
        Assert.Equal("M2", Assert.Single(invalid).Id);
    }

    [Fact]
    public void DeletingSettingsSucceedsOnlyWhenRowsWereRemoved()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERMENUSETTING WHERE FUSERID = 909002;"
            + " INSERT INTO T_BAS_USERMENUSETTING (FID, FMENUID, FLEVEL, FSTATUS, FUSERID) VALUES ('t9m1', 'M9', 1, '2', 909002)");
        Assert.True(((ResultInfo)Call("DeleteUserSettingMenuStatus", 909002L)).Successful);
        Assert.False(((ResultInfo)Call("DeleteUserSettingMenuStatus", 909002L)).Successful);
    }
}
