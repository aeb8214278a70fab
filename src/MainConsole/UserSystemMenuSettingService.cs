/*
 * Reads a user's menu setting status records through a repository built from the context on every
 * call, and returns them whole, filtered by menu level type, or filtered to disabled entries.
 * Saving compares the stored records with the requested ones, matched through EqualsSetting, and
 * then deletes or adds only the records whose state changes. No state is kept between calls, and
 * each method creates its own repository. IsEnabledUserMenuSetting always reports the feature as
 * on.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Contracts.MainConsole;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public class UserSystemMenuSettingService : IUserSystemMenuSettingService
    {
        public List<MenuSettingStatusInfo> GetUserSettingMenuStatusByType(Context ctx, long userId, MenuLevelType menuLevelType)
        {
            UserSystemMenuSettingRepository systemMenuSettingRepository = new UserSystemMenuSettingRepository(ctx);
            
            List<MenuSettingStatusInfo> lstMenuSettings = systemMenuSettingRepository.GetUserSettingMenuStatus(userId);

            // Filtering happens in memory after loading every record for the user, so the
            // repository query is the same for all level types.
            List<MenuSettingStatusInfo> lstMenuSettingTypeFilter = lstMenuSettings.Where(c => c.MenuLevelType == menuLevelType).ToList();

            return lstMenuSettingTypeFilter;
        }

        public List<MenuSettingStatusInfo> GetUserSettingMenuStatusByTypes(Context ctx, long userId, MenuLevelType[] menuLevelTypes)
        {
            // An empty type array returns an empty list without querying, because no record could
            // match it.
            if (ListUtils.IsEmpty(menuLevelTypes))
            {
                return new List<MenuSettingStatusInfo>();
            }

            UserSystemMenuSettingRepository systemMenuSettingRepository = new UserSystemMenuSettingRepository(ctx);

            List<MenuSettingStatusInfo> lstMenuSettings = systemMenuSettingRepository.GetUserSettingMenuStatus(userId);

            List<MenuSettingStatusInfo> lstMenuSettingTypeFilter = lstMenuSettings.Where(c => menuLevelTypes.Contains(c.MenuLevelType)).ToList();

            return lstMenuSettingTypeFilter;
        }

        public List<MenuSettingStatusInfo> GetUserSettingMenuStatus(Context ctx, long userId)
        {
            UserSystemMenuSettingRepository systemMenuSettingRepository = new UserSystemMenuSettingRepository(ctx);

            List<MenuSettingStatusInfo> lstMenuSettingStatus = systemMenuSettingRepository.GetUserSettingMenuStatus(userId);

            return lstMenuSettingStatus;
        }

        public ResultInfo DeleteUserSettingMenuStatus(Context ctx, long userId)
        {
            UserSystemMenuSettingRepository systemMenuSettingRepository = new UserSystemMenuSettingRepository(ctx);
            return systemMenuSettingRepository.DeleteUserSettingMenuStatus(userId);
        }

        public ResultInfo SaveUserMenuSettingStatus(Context ctx,long userId, List<MenuSettingStatusInfo> lstMenuSettingStatus)
        {
            UserSystemMenuSettingRepository repository = new UserSystemMenuSettingRepository(ctx);

            // 获取用户的配置状态
            List<MenuSettingStatusInfo> lstSettings = repository.GetUserSettingMenuStatus(userId);

            // 获取要删除的状态
            List<MenuSettingStatusInfo> lstDelSettings = new List<MenuSettingStatusInfo>();
            // A stored record is removed only when the request holds a match marked Enabled and
            // the stored copy is Disable. Stored records with no match in the request stay as they
            // are.
            foreach (MenuSettingStatusInfo itemSettingStatus in lstSettings)
            {
                var setting = lstMenuSettingStatus.FirstOrDefault(c => itemSettingStatus.EqualsSetting(c));
                if (setting != null && setting.SettingStatus == MenuSettingStatus.Enabled 
                    && itemSettingStatus.SettingStatus == MenuSettingStatus.Disable)
                {
                    lstDelSettings.Add(itemSettingStatus);
                }
            }
            // 获取要新加的状态
            List<MenuSettingStatusInfo> lstAddSettings = new List<MenuSettingStatusInfo>();
            // Only requested records whose status is anything other than Enabled get added, and
            // only when nothing is stored yet or the stored match is Enabled. For example, stored
            // A=Disable with requested A=Enabled and B=Disable deletes A and adds B.
            foreach (MenuSettingStatusInfo itemSettingStatus in lstMenuSettingStatus)
            {
                if (itemSettingStatus.SettingStatus != MenuSettingStatus.Enabled)
                {
                    var setting = lstSettings.FirstOrDefault(c => itemSettingStatus.EqualsSetting(c));
                    if (setting == null || setting.SettingStatus == MenuSettingStatus.Enabled)
                    {
                        lstAddSettings.Add(itemSettingStatus);
                    }
                }
            }

            // Deletes run before adds inside a new transaction. If either call throws, Complete is
            // never reached and the scope is disposed without committing.
            using (KDTransactionScope trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                if (!ListUtils.IsEmpty(lstDelSettings))
                {
                    repository.Delete(userId, lstDelSettings);
                }
                if (!ListUtils.IsEmpty(lstAddSettings))
                {
                    repository.Add(userId, lstAddSettings);
                }
                trans.Complete();
            }

            // Success is reported whenever no exception escapes, including when nothing was
            // deleted or added.
            return new ResultInfo() { Successful = true };
        }

        public List<MenuSettingStatusInfo> GetUserInvalidMenuStatus(Context ctx, long userId)
        {
            UserSystemMenuSettingRepository systemMenuSettingRepository = new UserSystemMenuSettingRepository(ctx);

            List<MenuSettingStatusInfo> lstMenuSettingStatus = systemMenuSettingRepository.GetUserSettingMenuStatus(userId);

            // The result holds only entries with status Disable. Entries with any other status are
            // dropped.
            List < MenuSettingStatusInfo> lstInvalidMenus = lstMenuSettingStatus.Where(
                c => c.SettingStatus == MenuSettingStatus.Disable).ToList();

            return lstInvalidMenus;
        }

        /// <summary>
        /// 检查是否启用用户菜单配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool IsEnabledUserMenuSetting(Context ctx)
        {
            // 目前暂时全部生效
            return true;
        }
    }
}
