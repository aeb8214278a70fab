/*
 * Builds one configured provider for each database and provider entry, and keeps it under the key
 * DBId + "_" + CvpInfo.ID. CreateProvider returns a stored provider when there is one. Otherwise
 * it creates the class named in CvpInfo.ClassName, or KCvpProvider when that is blank, and
 * initialises it from a CvpConfig. It then stores the provider both here and in
 * CvpUtils.AllProviders. CreateProviderByKey only reads back what CreateProvider stored, and the
 * factory itself is a lazily built singleton.
 */
using System;
using System.Collections.Concurrent;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cvp;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.Cvp;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.CvpManage
{
    /// <summary>
    /// 云服务提供程序工厂
    /// </summary>
    public class CvpProviderFactory
    {
        /// <summary>
        /// 所有实例化提供程序
        /// </summary>
        private static readonly ConcurrentDictionary<string, AbstractCvpProvider> AllProviders = new ConcurrentDictionary<string, AbstractCvpProvider>();

        #region 单例

        /// <summary>
        /// This lock guards only the first creation of the singleton in Instance.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// 实例
        /// </summary>
        private static CvpProviderFactory _ins = null;

        /// <summary>
        /// 实例
        /// </summary>
        public static CvpProviderFactory Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both passed the outer one from building two instances.
                if (_ins == null)
                {
                    lock (lockObj)
                    {
                        if (_ins == null)
                        {
                            _ins = new CvpProviderFactory();
                        }
                    }
                }
                return _ins;
            }
        }

        #endregion

        /// <summary>
        /// 创建云服务提供程序
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cvpInfo"></param>
        /// <returns></returns>
        public AbstractCvpProvider CreateProvider(Context ctx, CvpInfo cvpInfo)
        {
            if (cvpInfo == null)
            {
                return null;
            }
            AbstractCvpProvider abstractCvpProvider = null;
            // For example, DBId "A" and ID "7" give the key "A_7", so the same provider entry in
            // two databases gets two separate providers.
            string key = ctx.DBId + "_" + cvpInfo.ID;
            // Two callers can each build a provider for the same key; only a configured one is
            // stored, and the first stored is the one both get.
            AllProviders.TryGetValue(key, out abstractCvpProvider);
            if (abstractCvpProvider != null)
            {
                return abstractCvpProvider;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(cvpInfo.ClassName))
            {
                abstractCvpProvider = new KCvpProvider();
            }
            else
            {
                try
                {
                    // A failure to resolve or create the type is logged, and an instance of a type
                    // that isn't an AbstractCvpProvider becomes null. In both cases the method
                    // returns null below and caches nothing, so the next call tries again.
                    var type = TypesContainer.GetOrRegister(cvpInfo.ClassName);
                    abstractCvpProvider = System.Activator.CreateInstance(type) as AbstractCvpProvider;
                }
                catch (Exception ex)
                {
                    Logger.Error("CvpProvider", "CvpProvider GetError", ex);
                }
            }
            if (abstractCvpProvider == null)
            {
                return null;
            }
            // 处理初始化配置信息
            CvpConfig cvpConfig = new CvpConfig();
            cvpConfig.DataInfo = cvpInfo.DataInfo;
            cvpConfig.RootInfo = cvpInfo.RootInfo;
            cvpConfig.EnType = cvpInfo.EnType;
            cvpConfig.IsEnableIV = cvpInfo.IsEnableIV;
            cvpConfig.CustomPara = cvpInfo.CustomPara;
            cvpConfig.LocationType = cvpInfo.LocationType;
            cvpConfig.Files = cvpInfo.Files;
            // The config is applied before the provider is stored, so a stored provider has always
            // been initialised.
            abstractCvpProvider.InitConfig(cvpConfig);
            abstractCvpProvider = AllProviders.GetOrAdd(key, abstractCvpProvider);
            // The second registry is set to whichever instance GetOrAdd returned, keeping it in
            // step with this factory's dictionary.
            CvpUtils.AllProviders[key] = abstractCvpProvider;
            return abstractCvpProvider;
        }

        /// <summary>
        /// 根据Key获取已经创建的提供程序
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public AbstractCvpProvider CreateProviderByKey(string key)
        {
            // A key without an underscore cannot have come from CreateProvider and returns null at
            // once. Otherwise the method only looks the key up and never creates a provider, so an
            // unknown key also returns null.
            int idx = key.IndexOf('_');
            if (idx < 0)
            {
                return null;
            }

            AbstractCvpProvider abstractCvpProvider;
            AllProviders.TryGetValue(key, out abstractCvpProvider);
            return abstractCvpProvider;
        }
    }
}
