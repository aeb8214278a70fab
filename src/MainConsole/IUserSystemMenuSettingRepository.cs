using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.MainConsole;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.MainConsole
{
    /// <summary>
    /// 用户(补充功能)菜单设置状态仓库接口
    /// </summary>
    public interface IUserSystemMenuSettingRepository
    {
        /// <summary>
        /// 取用户的配置的菜单状态
        /// </summary>
        List<MenuSettingStatusInfo> GetUserSettingMenuStatus(long userId);

        /// <summary>
        /// 清除用户的配置菜单
        /// </summary>
        ResultInfo DeleteUserSettingMenuStatus(long userId);

        /// <summary>
        /// 删除用户菜单设置状态
        /// </summary>
        void Delete(long userId, List<MenuSettingStatusInfo> lstMenuSettingStatus);

        /// <summary>
        /// 增加用户菜单设置状态
        /// </summary>
        void Add(long userId, List<MenuSettingStatusInfo> lstMenuSettingStatus);
    }
}
