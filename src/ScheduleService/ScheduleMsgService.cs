/*
 * Exposes schedule message configuration lookup as a service by passing the call through to
 * ScheduleMsgDal.
 */
using System.Collections.Generic;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// 日程消息相关的服务
    /// </summary>
    public class ScheduleMsgService : IScheduleMsgService
    {

        /// <summary>
        /// 通过用户获取用户的消息机制配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<ScheduleMsgConfig> GetConfigInfoByUserId(Context ctx, long userId)
        {
            ScheduleMsgDal dal = new ScheduleMsgDal();
            // A userId of zero is resolved by ScheduleMsgDal to the context user.
            return dal.GetConfigInfoByUserId(ctx, userId);
        }


    }
}
