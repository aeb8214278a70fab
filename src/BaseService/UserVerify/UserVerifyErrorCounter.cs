using Kingdee.BOS;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.BaseService.UserVerify
{
    /// <summary>
    /// 用户验证错误次数统计
    /// </summary>
    public class UserVerifyErrorCounter : IUserVerifyErrorCounter
    {
        /// <summary>
        /// 是否到达最大限制
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="useId"></param>
        /// <returns></returns>
        public bool IsMaxCount(Context ctx, long useId)
        {
            // This always answers false, so no user is ever blocked by this counter.
            return false;
        }

        /// <summary>
        /// 计数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        public void Count(Context ctx, long userId)
        {
        }
    }
}
