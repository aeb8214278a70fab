/*
 * Process-wide singleton that maps provider keys to provider type strings and creates and caches
 * one IMetadataProvider per key. The constructor fills the map from the metadata providers in
 * KDConfiguration, and AddOrUpdateProvider adds or overwrites entries. GetProvider returns a
 * cached instance or creates one from the map with Activator. It throws KDException when the key
 * is unregistered, the entry is malformed or creation fails. Static helpers split a form Id at
 * '@': the part before is the base form Id, and the part after is the provider key that
 * GetProviderById uses to pick the provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;


namespace Kingdee.BOS.App.Core.MetadataProvider
{
   
    /// <summary>
    /// 表单元数据提供者的工厂
    /// </summary>
    public class MetadataProviderFactory : IDisposable
    {
        /// <summary>
        /// One lock guards singleton creation, dictionary creation, the first load from
        /// configuration and every write to the map.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// 扩展点实例
        /// </summary>
        private static MetadataProviderFactory _ins = null;
        /// <summary>
        /// Maps a provider key to a "TypeName,AssemblyName" string that GetProvider splits and
        /// instantiates.
        /// </summary>
        private Dictionary<string, string> _mapProvider;
        /// <summary>
        /// 缓存
        /// </summary>
        private ConcurrentDictionary<string, IMetadataProvider> _providerCache;

        /// <summary>
        /// 单例
        /// </summary>
        public static MetadataProviderFactory Instance
        {
            get
            {
                // Double-checked: the outer test avoids locking once the instance exists, and the
                // inner one stops two threads that both saw null from each building an instance.
                if (_ins == null)
                {
                    lock (lockObj)
                    {
                        if (_ins == null)
                        {
                            _ins = new MetadataProviderFactory();
                        }
                    }
                }
                return _ins;
            }
        }

        /// <summary>
        /// 是否从Provider获取元数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool FromProvider(string id)
        {
            return FormMetadata.IsDynamicFromId(id);
        }

        public static string GetProviderKeyById(string id)
        {
            // For "Form@Key" this returns "Key"; with no '@' it returns an empty string, and for
            // "A@B@C" only "B".
            string[] spl = id.Split('@');
            if (spl.Length <= 1)
            {
                return "";
            }
            return spl[1];
        }

        /// <summary>
        /// 根据Id获取原始的Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetFromIdById(string id)
        {
            // For "Form@Key" this returns "Form"; an Id without '@' gives an empty string rather
            // than the Id itself.
            string[] spl = id.Split('@');
            if (spl.Length <= 1)
            {
                return "";
            }
            return spl[0];
        }

        protected MetadataProviderFactory()
        {
            //调用注册的方法
            RegisterProvider();
        }

        protected void RegisterProvider()
        {
            #region 构建映射表

            // When the map is null, it is created under the lock, together with the cache if that
            // is also missing.
            if (this._mapProvider == null)
            {
                lock (lockObj)
                {
                    if (this._mapProvider == null)
                    {
                        this._mapProvider = new Dictionary<string, string>();
                    }

                    if (this._providerCache == null)
                    {
                        this._providerCache = new ConcurrentDictionary<string, IMetadataProvider>();
                    }
                }
            }

            // Configuration is read only while the map is empty, so a populated map is never
            // reloaded; if configuration lists no providers, every call reads it again.
            if (this._mapProvider != null && this._mapProvider.Count < 1)
            {
                lock (lockObj)
                {
                    if (this._mapProvider != null && this._mapProvider.Count < 1)
                    {

                        GetMetadataProviders(_mapProvider);
                    }
                }
            }
            #endregion

        }

        private static void GetMetadataProviders(Dictionary<string, string> mapProvider)
        {
            IEnumerable<KeyValuePairElement> items = KDConfiguration.Current.GetAllMetadataProviders();
            foreach (KeyValuePairElement item in items)
            {
                // Indexer assignment lets a later entry with the same key overwrite an earlier
                // one.
                mapProvider[item.Key] = item.Value;
            }
        }

        #region IDisposable 成员
        /// <summary>
        /// Clears and drops both dictionaries. AddOrUpdateProvider rebuilds the map from
        /// configuration when it finds it null, and GetProvider recreates an empty cache.
        /// </summary>
        public void Dispose()
        {
            if (_providerCache != null)
            {
                _providerCache.Clear();
                _providerCache = null;
            }

            if (_mapProvider != null)
            {
                this._mapProvider.Clear();
                this._mapProvider = null;
            }
        }

        #endregion

        /// <summary>
        /// 添加或者更新提供者映射关系
        /// </summary>
        /// <param name="providerType"></param>
        /// <param name="providerClrTypeString"></param>
        public void AddOrUpdateProvider(string providerType, string providerClrTypeString)
        {
            // An entry set here replaces any configured mapping for the key, but an instance
            // already cached under that key is still what GetProvider returns.
            if (this._mapProvider == null)
            {
                RegisterProvider();
            }

            lock (lockObj)
            {
                this._mapProvider[providerType] = providerClrTypeString;
            }

        }

        /// <summary>
        /// 关闭提供者
        /// </summary>
        /// <param name="provider"></param>
        public void CloseProvider(object provider)
        {

            // Only providers implementing IDisposable are disposed, and the instance is not
            // removed from the provider cache.
            if (provider is IDisposable)
            {
                (provider as IDisposable).Dispose();

            }

        }

        /// <summary>
        /// 获取元数据提供者
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IMetadataProvider GetProvider(string key)
        {
            if (this._providerCache == null)
            {
                lock (lockObj)
                {
                    if (this._providerCache == null)
                    {
                        this._providerCache = new ConcurrentDictionary<string, IMetadataProvider>();
                    }
                }
            }
            IMetadataProvider provider = null;
            //已经创建对象了，直接使用,不存在创建
            if (!this._providerCache.TryGetValue(key, out provider))
            {
                string providerString = "";
                if (this._mapProvider.TryGetValue(key, out providerString))
                {
                    // For "Ns.MyProvider,MyAssembly" the type is "Ns.MyProvider" and the assembly
                    // is "MyAssembly"; a string with no comma or with a blank part throws the
                    // registration-error exception below.
                    string[] spl = providerString.Split(',');
                    string typeString = spl[0];
                    string dllName = spl.Length > 1 ? spl[1] : "";
                    if (!string.IsNullOrWhiteSpace(dllName) && !string.IsNullOrWhiteSpace(typeString))
                    {
                        try
                        {
                            ObjectHandle oh = Activator.CreateInstance(dllName, typeString);
                            if (oh != null)
                            {
                                // Activator loads the assembly by name and creates the type;
                                // Unwrap gives the object, and the as cast yields null if it does
                                // not implement IMetadataProvider.
                                provider = Activator.CreateInstance(dllName, typeString).Unwrap() as IMetadataProvider;

                            }
                        }
                        catch (Exception)
                        {

                        }
                        // Any load or creation error is swallowed by the catch above. A missing
                        // assembly, a missing type and a type of the wrong kind therefore all end
                        // in the creation-failed exception, and only successfully created
                        // providers are cached.
                        if (provider != null)
                        {
                            this._providerCache[key] = provider;
                        }
                        else
                        {
                            throw new KDException(
                       "MetadataProviderFactory.GetProvider(key)",
                       ResManager.LoadKDString(
                               "元数据提供者创建失败，请检查是否存在该提供者组件！",
                               "002002030001951",
                               SubSystemType.BOS));
                        }
                    }
                    else
                    {
                        throw new KDException(
                        "MetadataProviderFactory.GetProvider(key)",
                        ResManager.LoadKDString(
                                "元数据提供者注册信息错误！",
                                "002002030001954",
                                SubSystemType.BOS));
                    }
                }//没有对应注册的情况
                else
                {
                    // Raised for keys with no registration, including the empty key that
                    // GetProviderById passes for an Id without '@'.
                    throw new KDException(
                   "MetadataProviderFactory.GetProvider(key)",
                   ResManager.LoadKDString(
                           "元数据提供者没有对应注册信息！",
                           "002002030001957",
                           SubSystemType.BOS));
                }
            }
            return provider;
        }

        public IMetadataProvider GetProviderById(string frmId)
        {
            // For "Form@Key" the provider registered as "Key" is returned.
            string key = GetProviderKeyById(frmId);
            return GetProvider(key);
        }

    }



}
