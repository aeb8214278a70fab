// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.SecretType: which secret of the mobile chat platform a token is asked with.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public enum SecretType
    {
        ReadOnly = 0,
        ReadAndWrite = 1,
        READONLY = 2,
        READANDWRITE = 3,
        FileUpLoad = 4,
        IMService = 5,
        LinkApp = 6,
        Linkspace = 7,
        Meeting = 8,
        SSOInfo = 9,
        SingIn = 10,
        TimeHelp = 11
    }
}
