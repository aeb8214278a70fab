/*
 * Resolves the visual identity service host address, first from a system parameter and then from
 * the configuration file, and returns it without trailing slashes, or an empty string when neither
 * source has a value.
 */
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.Metadata;
using System;


using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Collections.Generic;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 视觉标识服务
    /// </summary>
    public class VisualIdentityService : IVisualIdentityService
    {

        /// <summary>
        /// 获得本系统的视觉标识服务主机的地址
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public string GetServiceHostUrl(Context ctx)
        {
            #region 2.2版本后以系统参数（数据源参数：基础设置）解决
            DynamicObject obj = ServiceHelper.GetService<ISystemParameterService>().Load(ctx, 0L, 0L, "BAS_IntelligenceDataSystemParam", 0L, true); //读取读取0号账套（基础信息账套）的参数
            // With no parameter object there is no fallback to the configuration file; the method
            // returns empty at once.
            if (obj == null) return string.Empty;
            string vurl = string.Empty;
            // The property is checked first because the loaded object's type may not define
            // FVisualIdentityUrl.
            if (obj.DynamicObjectType.Properties.ContainsKey("FVisualIdentityUrl"))
            {
                vurl = ObjectUtils.Object2String(obj["FVisualIdentityUrl"]);
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(vurl))
                vurl = KDConfiguration.Current.VisualIdentityServiceHostUrl;//如果没有设置，从配置文件读取
            // TrimEnd removes every trailing '/', so a value ending in "//" loses both.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(vurl))
                return vurl.TrimEnd('/');
            return string.Empty;

            #endregion
        }
    }
}
