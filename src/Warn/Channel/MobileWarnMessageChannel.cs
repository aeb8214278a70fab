/*
 * Builds SMS notifications for a warn message and sends them through the SMS service.
 * GetSmsInfoList makes one SMS per user with a valid phone, carrying that item's merged title. It
 * also sends every distinct title to every configured phone that is not already a user's phone.
 * Send builds the whole list first and sends nothing at all when its count exceeds
 * MobileMsgNumber; otherwise it sends every entry. The returned result is always successful.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Kingdee.BOS.App.Core.Warn.Channel
{
    public class MobileWarnMessageChannel : IWarnMessageChannel
    {
        public Context Context
        {
            get
            {
                return this.ParsingContext.Context;
            }
        }

        public ParsingContext ParsingContext { get; private set; }

        public MobileWarnMessageChannel(ParsingContext parsingContext)
        {
            this.ParsingContext = parsingContext;
            WarnMessage warnMessage = this.ParsingContext.WarnMessage;
        }

        public ResultInfo<WarnEnums.ExecuteStatus> Send(Context ctx, WarnMessage warnMessage)
        {
            ResultInfo<WarnEnums.ExecuteStatus> result = new ResultInfo<WarnEnums.ExecuteStatus>()
            {
                Successful = true,
                Result = WarnEnums.ExecuteStatus.Success
            };
            // Upper limit on the total number of SMS for this message.
            int allRecNum = warnMessage.MessageSetting.MobileMsgNumber;

            List<CloudSMSInfo> smsInfoList = GetSmsInfoList(ctx, warnMessage);
            // This check is all or nothing. With a limit of 5 and 6 built messages, none are sent,
            // yet the result still reports success.
            if (smsInfoList.Count > allRecNum)
            {
                // 超出系统参数设置的条数时，不再发送手机消息
                return result;
            }
            ISMSService smsService = ServiceFactory.GetService<ISMSService>(this.Context);
            foreach (CloudSMSInfo smsInfo in smsInfoList)
            {
                smsService.SendMessage(this.Context, smsInfo);
            }
            return result;
        }

        public List<CloudSMSInfo> GetSmsInfoList(Context ctx, WarnMessage warnMessage)
        {
            int allRecNum = warnMessage.MessageSetting.MobileMsgNumber;
            SendWarnMessageCollection sendWarnMessageCollection = warnMessage.SendWarnMessageCollection;
            var receiverMapCol = warnMessage.UserWarnMessageCollection;
            List<CloudSMSInfo> allSmsInfoList = new List<CloudSMSInfo>();
            // 接收人详细电话号码
            List<string> userIds = (from c in sendWarnMessageCollection
                                    where c.UserId > 0
                                    select c.UserId.ToString()).ToList();
            // Maps user id to phone, covering only users with a positive id and a non-empty phone.
            Dictionary<long, PhoneInfo> phonePermission = this.GetUserVaildPhones(this.Context, userIds);

            // Configured phones resolved from the receiver members and warn object data; they get
            // the broadcast messages below.
            List<string> phonesToRec = WarnMessageReceiverUtil.GetReceiverPhoneNums(ctx, this.ParsingContext.ReceiverMembers, warnMessage.WarnObjectDataCollection);
            // 防止重复添加手机消息内容
            List<string> msgList = new List<string>();

            #region 根据接受人发送手机消息
            foreach (var item in warnMessage.SendWarnMessageCollection)
            {
                long userId = item.UserId;
                string strMobliMsg = ((DynamicObject)item)["FMergeTitle_L"].ToString();
                // Titles are collected case-insensitively, so "Stock low" and "stock low" are
                // broadcast once. Personal SMS still use each item's own title.
                if (!msgList.Exists(x => { return StringUtils.EqualsIgnoreCase(x, strMobliMsg); }))
                {
                    msgList.Add(strMobliMsg);
                }
                PhoneInfo userPhoneInfo = null;
                if (phonePermission.TryGetValue(userId, out userPhoneInfo))
                {
                    // 处理接收人即是配置的手机号码
                    if (phonesToRec.Contains(userPhoneInfo.Phone))
                    {
                        // Removes one matching entry, so a user whose phone is also configured
                        // gets only the personal SMS, not a broadcast copy.
                        phonesToRec.Remove(userPhoneInfo.Phone);
                    }
                    CloudSMSInfo cloudSMSInfo = new CloudSMSInfo()
                    {
                        MessageType = SMSMessageType.Notification,
                        SMSMessage = strMobliMsg,
                        MessgeDetail = string.Empty,
                        PhoneInfos = new List<PhoneInfo>()
                        {
                            userPhoneInfo
                        }
                    };
                    allSmsInfoList.Add(cloudSMSInfo);
                }
            }
            #endregion

            #region 常量接收者组
            // Produces every title for every remaining phone: 2 titles and 3 phones give 6 SMS.
            // Only these SMS set smsType to "0".
            foreach (var tempMsg in msgList)
            {
                foreach (var phone in phonesToRec)
                {
                    PhoneInfo phoneInfo = new PhoneInfo()
                    {
                        Phone = phone,
                        ReceiverName = phone,
                        ReceiverUser = 0
                    };
                    CloudSMSInfo cloudSMSInfo = new CloudSMSInfo()
                    {
                        MessageType = SMSMessageType.Notification,
                        SMSMessage = tempMsg,
                        MessgeDetail = string.Empty,
                        smsType = "0",
                        PhoneInfos = new List<PhoneInfo>()
                        {
                            phoneInfo
                        }
                    };
                    allSmsInfoList.Add(cloudSMSInfo);
                }
            }
            #endregion
            return allSmsInfoList;
        }

        public string GetUserPhone(Context ctx, long userId)
        {
            // Returns an empty string when the user service returns no user.
            User user = ServiceFactory.GetUserService(ctx).GetUser(ctx, userId.ToString());
            if (user != null)
            {
                return user.Phone;
            }
            return string.Empty;
        }

        /// <summary>
        /// 返回 通过权限验证 且 手机号码不为空的 用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public Dictionary<long, PhoneInfo> GetUserVaildPhones(Context ctx, List<string> userIds)
        {
            List<PhoneInfo> phoneInfoList = ServiceFactory.GetUserService(ctx).GetUsePhoneById(ctx, userIds);
            Dictionary<long, PhoneInfo> phonePermission = new Dictionary<long, PhoneInfo>();
            foreach (var item in phoneInfoList)
            {
                long userID = item.ReceiverUser;
                //由于getusePhoneByid方法存在重名覆盖问题（同一单据上带出来的两个相同用户不会被过滤掉）
                if ((userID > 0) && (!phonePermission.ContainsKey(userID)) && !StringUtils.IsEmpty(item.Phone))
                {
                    phonePermission.Add(userID, item);
                }
            }
            return phonePermission;
        }


    }
}
