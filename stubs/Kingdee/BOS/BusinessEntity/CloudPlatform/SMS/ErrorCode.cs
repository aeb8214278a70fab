// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.ErrorCode: the error codes of SMS sends (the stand-in's numbering; 105 as the service reports it).
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public enum ErrorCode
    {
        ERROR_105 = 105,
        NoSMSSignConfig = 1001,
        SendSMSFailed = 1002,
        ClientExistsError = 1003,
        ModelExistError = 1004,
        SignExistError = 1005,
        WebException = 1006,
        DBEditErrorCode = 1007,
        MidServerSMSEditError = 1008,
        MBMsgInsufficientBalance = 1009
    }
}
