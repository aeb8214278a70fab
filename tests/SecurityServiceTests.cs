using System;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Authentication.DC;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.ThirdSystem.SimplePassport;
using Kingdee.BOS.Core.Objects.Encrypt;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// Dynamic password cards, the key of encrypted fields and simple passport work orders, as the host resolves and calls them.
public class SecurityServiceTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void CardKeyBindingAndOwnerAreWrittenAndReadBack()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_DYNAMICPASSWORD WHERE FID IN (3101, 3102); DELETE FROM T_SEC_USER WHERE FUSERID = 3101;"
            + " INSERT INTO T_SEC_DYNAMICPASSWORD (FID, FSERIALNUMBER, FSECRETKEY) VALUES (3101, 'SN-3101', 'old'), (3102, 'SN-3102', 'other');"
            + " INSERT INTO T_SEC_USER (FUSERID) VALUES (3101)");
        Program.Call("IDynamicPasswordCardService", "UpdateSecretKey", new JArray("SN-3101", "new"));
        Program.Call("IDynamicPasswordCardService", "UpdateBindingStatus", new JArray(3101, "B", 3101));
        Program.Call("IDynamicPasswordCardService", "UpdateUserDynamicPassword", new JArray(3101, 3101));

        var card = (DynamicPasswordInfo)Program.Call("IDynamicPasswordCardService", "GetDynamicPasswordInfo", new JArray(3101));
        Assert.Equal("3101", card.Id);
        Assert.Equal("new", card.SecretKey);
        Assert.Null(card.BindingStatus);
        var owned = (DynamicPasswordInfo)Program.Call("IDynamicPasswordCardService", "GetDynamicPasswordInfoByUserId", new JArray(3101));
        Assert.Equal("SN-3101", owned.SerialNumber);
        Assert.Equal("B", owned.BindingStatus);
        Assert.Equal("other", ((DynamicPasswordInfo)Program.Call("IDynamicPasswordCardService", "GetDynamicPasswordInfo", new JArray(3102))).SecretKey);
        Assert.Equal(3101, Convert.ToInt32(DBUtils.ExecuteScalar(ctx, "SELECT FDYNAMICPASSWORDID FROM T_SEC_USER WHERE FUSERID = 3101")));
        Assert.Null(Program.Call("IDynamicPasswordCardService", "GetDynamicPasswordInfo", new JArray(3199)));
        Assert.Null(Program.Call("IDynamicPasswordCardService", "GetDynamicPasswordInfoByUserId", new JArray(3199)));
    }

    [Fact]
    public void FieldKeyIsCreatedOnceReadBackAndKeptWhenTheRootKeyIsRenewed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_SECRETKEY");
        CacheUtil.ClearCache(ctx.GetAreaCacheKey(), "EncryptionKeyService");
        var missing = Assert.Throws<TargetInvocationException>(() => Program.Call("IEncyptionKeyService", "GetSecretKey", new JArray("EncryptField")));
        Assert.Equal("未找到类型为EncryptField的密钥！", missing.InnerException.Message);
        Assert.False((bool)Program.Call("IEncyptionKeyService", "ReSetRootSecretKey", new JArray()));
        Assert.False((bool)Program.Call("IEncyptionKeyService", "CreateSecretSetting", new JArray(JObject.FromObject(new SecretSetting { RootSecretKey = "root" }))));
        Assert.False((bool)Program.Call("IEncyptionKeyService", "CreateSecretSetting",
            new JArray(JObject.FromObject(new SecretSetting { EncryptType = 1, RootSecretKey = "root", DataSecretKey = "data", DataSecretPath = "a\\b", FilePathParts = new[] { "c\\d" } }))));

        var setting = JObject.FromObject(new SecretSetting { RootSecretKey = "0123456789abcdef0123456789abcdef", DataSecretKey = "field-key" });
        Assert.True((bool)Program.Call("IEncyptionKeyService", "CreateSecretSetting", new JArray(setting)));
        Assert.False((bool)Program.Call("IEncyptionKeyService", "CreateSecretSetting", new JArray(setting)));
        Assert.Equal("field-key", Program.Call("IEncyptionKeyService", "GetSecretKey", new JArray("")));
        var stored = (SecretSetting)Program.Call("IEncyptionKeyService", "GetSecretSettingEn", new JArray("EncryptField"));
        Assert.StartsWith("<CT>", stored.DataSecretKey);
        Assert.DoesNotContain("field-key", stored.DataSecretKey);

        Assert.True((bool)Program.Call("IEncyptionKeyService", "ReSetRootSecretKey", new JArray()));
        var renewed = (SecretSetting)Program.Call("IEncyptionKeyService", "GetSecretSetting", new JArray("EncryptField"));
        Assert.NotEqual("0123456789abcdef0123456789abcdef", renewed.RootSecretKey);
        Assert.Equal("field-key", renewed.DataSecretKey);
        Assert.True((bool)Program.Call("IEncyptionKeyService", "ExistFieldEncryptKey", new JArray()));
        Assert.Equal("field-key", Program.Call("IEncyptionKeyService", "GetEncryptFieldSecretKeyFromCache", new JArray(true)));
    }

    [Fact]
    public void PassportWorkOrdersAreReadCountedAndPurged()
    {
        long now = DateTimeFormatUtils.GetTimestamp(DateTime.Now);
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SIMPLEPASSPORTENTITY WHERE FLINKID LIKE 'L31%';"
            + " INSERT INTO T_SEC_SIMPLEPASSPORTENTITY (FID, FENTRYID, FPERMITCOUNT, FLOGINCOUNT, FLINKID, FTIMESTAMP)"
            + " VALUES (31, 3101, 3, 0, 'L31-old', 1000), (31, 3102, 3, 0, 'L31-new', " + (now + 3600) + ")");
        Assert.True(((ResultInfo)Program.Call("ISimplePassportService", "UpdateSimpleEntityInfo", new JArray(new JObject { ["linkId"] = "L31-new", ["loginCount"] = 2 }))).Successful);
        var read = (ResultInfo<SimplePassportEntityInfo>)Program.Call("ISimplePassportService", "GetSimpleEntityInfo", new JArray("L31-new"));
        Assert.True(read.Successful);
        Assert.Equal(3102, read.Result.fentity);
        Assert.Equal(2, read.Result.loginCount);
        Assert.Equal(3, read.Result.permitcount);

        Assert.True(((ResultInfo)Program.Call("ISimplePassportService", "ClearSimpleEntityInfo", new JArray())).Successful);
        Assert.Null(((ResultInfo<SimplePassportEntityInfo>)Program.Call("ISimplePassportService", "GetSimpleEntityInfo", new JArray("L31-old"))).Result.linkId);
        Assert.True(((ResultInfo)Program.Call("ISimplePassportService", "DeleteSimpleEntityInfo", new JArray(new JObject { ["linkId"] = "L31-new" }))).Successful);
        Assert.Equal(0, Convert.ToInt32(DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_SEC_SIMPLEPASSPORTENTITY WHERE FLINKID LIKE 'L31%'")));
    }
}
