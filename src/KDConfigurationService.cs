/*
 * Reads global platform settings from system parameters and uses the application configuration
 * when a parameter is missing or unset. The upload whitelist takes the stored parameter first and
 * then the old config value. The batch-control and mobile-map flags look up a parameter on a
 * loaded parameter object and fall back when the property or its value is absent.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Objects.Const;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 全局配置服务实现
    /// </summary>
    public class KDConfigurationService : IKDConfigurationService
    {
        /// <summary>
        /// 获取上传文件格式的白名单。
        /// 为了向前兼容，兼具两个地方配置获取方式，先以参数配置表为准，如果没有配置再以配置文件为准
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public string GetUploadWhiteList(Context ctx)
        {
            //default
            string uploadConfig = "txt,pdf,doc,docx,xls,xlsx,ppt,pptx,rft,jpg,png,bmp,gif,jpeg,rar,zip,dat,key,msg,cad,btw,avi,rmvb,wps,et,dps,vsd,prn,mp4,ai,dib,ico,jfif,jpe,dwg,mod,csv,p12,package";
            var param = new Dictionary<string, string> { };
            // The old config value is passed in the dictionary for the whitelist key, which the
            // parameter service uses together with its stored configuration.
            param.Add(ParameterNameConst.UploadWhiteList, KDConfiguration.UploadWhiteList_AppSetting);//之前的老配置文件
            ISystemParameterService paraService = ServiceHelper.GetService<ISystemParameterService>();
            //取出系统参数配置
            var returnParam = paraService.GetParamterWithConfig(ctx, 0, 0, "BOS_PlatformConfig", param);
            // The built-in default list is used only when the returned value is null, empty or
            // whitespace.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(returnParam[ParameterNameConst.UploadWhiteList]))
            {
                uploadConfig = returnParam[ParameterNameConst.UploadWhiteList].ToString();
                // Trailing commas are trimmed before "package" is appended, so "jpg,png," becomes
                // "jpg,png,package". If the value already contains package, it appears twice.
                uploadConfig = uploadConfig.TrimEnd(',') + ",package";
            }
            return uploadConfig;
        }

        public bool GetIsEnableBatchControlFlex(Context ctx)
        {
            ISystemParameterService paraService = ServiceHelper.GetService<ISystemParameterService>();
            //取出系统参数配置
            var returnParam = paraService.Load(ctx, 0, 0, "BOS_PlatformConfig");
            // If the parameter object is missing or has no such property, the config-file setting
            // decides.
            if (returnParam == null || !returnParam.DynamicObjectType.Properties.ContainsKey(ParameterNameConst.IsEnableBatchControlFlex))
            {
                return KDConfiguration.Current.BatchControlFlex;
            }
            int isEnable = 0;
            if (returnParam[ParameterNameConst.IsEnableBatchControlFlex] != null)
            {
                int.TryParse(returnParam[ParameterNameConst.IsEnableBatchControlFlex].ToString(), out isEnable);
            }
            // A null, unparsable or zero value also falls back to the config file.
            if (isEnable == 0)
            {
                return KDConfiguration.Current.BatchControlFlex;
            }
            // Only 2 means enabled. Any other nonzero value, such as 1, returns false.
            return isEnable == 2;
        }

        /// <summary>
        /// The stored parameter records whether the map is disabled, so the result is its negation.
        /// A missing property returns true.
        /// </summary>
        public bool GetIsEnableMapOnMobile(Context ctx)
        {
            ISystemParameterService paraService = ServiceHelper.GetService<ISystemParameterService>();
            var returnParam = paraService.Load(ctx, 0, 0, "BOS_XunTongConfig");
            bool isMap = false;
            if (returnParam == null || !returnParam.DynamicObjectType.Properties.ContainsKey(FormConst.DisableMapOnMobile))
            {
                return !isMap;
            }
            var isValue = returnParam[FormConst.DisableMapOnMobile];
            if (isValue != null)
            {
                // If parsing fails, TryParse sets isMap to false, so an unreadable value still
                // enables the map.
                bool.TryParse(isValue.ToString(), out isMap);
            }
            return !isMap;
        }
    }
}
