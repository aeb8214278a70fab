// Stand-in for the platform's Kingdee.BOS.BusinessEntity.SMSConfig.API_ErrorType: the answer codes of the WeiNaDuo SMS gateway (the stand-in's numbering).
namespace Kingdee.BOS.BusinessEntity.SMSConfig
{
    public enum API_ErrorType
    {
        Success = 0,
        GeneralError = 1,
        LoginError = 2
    }
}
