using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using Xunit;

// The user form's phone field encrypted by its extension plug-ins (T_META_FORMMETASERVICEPLUGIN) while the administrator's option
// "encrypt user phones" (Sec_UserOption) is on.
public class FieldEncryTests
{
    private readonly Context ctx = Program.Start();

    private FormMetadata LoadUserFormWithPhoneEncryption(bool encrypt, bool runtime)
    {
        var info = ((FormMetadata)new MetaDataService().Load(ctx, "Sec_UserOption")).BusinessInfo;
        var option = new DynamicObject(info.GetDynamicObjectType());
        option["FUserPhoneEncry"] = encrypt;
        new UserParameterService().Save(ctx, "SEC_User", FormConst.AdministratorID,
            new DcxmlSerializer(new DynamicObjectDcxmlBinder(info)).SerializeToString(option), "UserParameter", false);
        new UserParameterService().ClearCache(ctx, info, FormConst.AdministratorID, "SEC_User");
        CacheUtil.ClearCache(ctx.GetAreaCacheKey(), "GetIsNeedEncry");
        KCacheManagerFactory.Instance.GetMetadataCacheManager(ctx).ClearRegion();
        return (FormMetadata)new MetaDataService().Load(ctx, "SEC_User", runtime);
    }

    [Fact]
    public void ThePhoneFieldIsEncryptedAtRuntimeWhileTheOptionIsOn()
    {
        try
        {
            Assert.True(LoadUserFormWithPhoneEncryption(true, true).BusinessInfo.GetField("FPhone").FieldEncrty);
            Assert.False(LoadUserFormWithPhoneEncryption(false, true).BusinessInfo.GetField("FPhone").FieldEncrty);
        }
        finally
        {
            LoadUserFormWithPhoneEncryption(false, true);
        }
    }

    [Fact]
    public void ExtensionPlugInsLeaveADesignTimeLoadAlone()
    {
        try
        {
            Assert.False(LoadUserFormWithPhoneEncryption(true, false).BusinessInfo.GetField("FPhone").FieldEncrty);
        }
        finally
        {
            LoadUserFormWithPhoneEncryption(false, true);
        }
    }
}
