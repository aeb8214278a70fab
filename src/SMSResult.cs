/*
 * Holds the outcome of one SMS send: the send flag and message count, the cloud API result, error
 * code and text, message content, channel, vendor and target phone numbers. It has no logic beyond
 * two defaults: the message type starts as a notification, and the phone list is created on first
 * read.
 */
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.Msg;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core
{
    internal class SMSResult
    {

        /// <summary>
        /// 短信本身发送结果
        /// </summary>
        public bool SMSSendResult { get; set; }

        /// <summary>
        /// 发送条数
        /// </summary>
        public int Num { get; set; }

        /// <summary>
        /// 发送结果，不包含具体条数
        /// </summary>
        public CloudApiInfo result { get; set; }

        /// <summary>
        /// 短信类型
        /// </summary>
        public SMSMessageType SMSMessageType
        {
            get { return _SMSMessageType; }
            set { _SMSMessageType = value; }
        }

        /// <summary>
        /// Backing field starts at NotificationSMS, so a result whose type is never assigned
        /// reports a notification message.
        /// </summary>
        private SMSMessageType _SMSMessageType = SMSMessageType.NotificationSMS;
        /// <summary>
        /// 手机号集合
        /// </summary>
        public List<Kingdee.BOS.Msg.PhoneInfo> PhoneInfos
        {
            get
            {
                // Lazy creation lets callers Add to PhoneInfos without a null check; even after
                // PhoneInfos is set to null, the next read creates and keeps a new empty list.
                if (phoneInfos == null)
                {
                    phoneInfos = new List<PhoneInfo>();
                }
                return phoneInfos;
            }
            set { phoneInfos = value; }
        }

        private List<PhoneInfo> phoneInfos;

        /// <summary>
        /// 是否走的是付费通道
        /// </summary>
        public bool Ispay { get; set; }

        /// <summary>
        /// 服务商
        /// </summary>
        public VendorChecked Facilitator { get; set; }

        /// <summary>
        /// 错误号
        /// </summary>
        public int Errorcode { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string MsgContent { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string MessgeDetail { get; set; }

        /// <summary>
        /// 短信发送类型
        /// </summary>
        public string smsType { get; set; }
    }
}
