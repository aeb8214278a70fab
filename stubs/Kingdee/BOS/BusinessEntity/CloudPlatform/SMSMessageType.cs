// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMSMessageType: the kinds of text messages the cloud SMS gateway sends.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public enum SMSMessageType
    {
        Notification = 0,

        NotificationSMS = Notification,

        // Sent through the SMS interface by a caller's own request.
        APISend = 1
    }
}
