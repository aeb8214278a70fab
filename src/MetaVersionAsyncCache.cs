/*
 * Keeps a process-wide cache of metadata version strings, keyed first by the context's DBId and
 * then by a model-type key built from form id and model type id. Lookups read the local dictionary
 * first and, on a miss, ask MetaDataService, storing only non-empty results. Updates push the
 * version to the management-center cache before writing it locally. A lookup made more than 180
 * seconds after the last refresh starts an asynchronous fetch from the management site for that
 * database, and management-site processes skip this fetch. All state is static, so every instance
 * shares one cache and one timer.
 */
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.ServiceFacade.KDServiceClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core {
    public class MetaVersionAsyncCache {
        /// <summary>
        /// Outer keys are database ids and inner keys are model-type cache keys, and both compare
        /// case-insensitively.
        /// </summary>
        static ConcurrentDictionary<string, ConcurrentDictionary<string, string>> _cache = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set from the clock when the type initializes and moved forward each time a refresh
        /// starts.
        /// </summary>
        static TimeSpan begintime = new TimeSpan(DateTime.Now.Ticks);

        readonly static ManagementCenterServiceProxy mProxy = new ManagementCenterServiceProxy();

        private static string GetMetaVersionArea(Context ctx) {
            return ctx.DBId;
        }

        //清理单账套的本地元数据版本
        public void ClearLocalAllMetaVersion(Context ctx) {
            // Clears the inner dictionary instead of removing it, so dictionaries already handed
            // to other code stay in use. An unknown database id does nothing.
            var cachearea = GetMetaVersionArea(ctx);
            if (_cache.ContainsKey(cachearea)) {
                _cache[cachearea].Clear();
            }
        }


        readonly static MetaDataService _metaDataService = new MetaDataService();

        public string GetMetaVersion(Context ctx, string formId, int modelTypeId) {
            string version = string.Empty;
            string cachearea = GetMetaVersionArea(ctx);
            var key = Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel.GetModelTypeCacheKey(formId, modelTypeId);
            ConcurrentDictionary<string, string> vers = null;
            if (!_cache.ContainsKey(cachearea)) {

                vers = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // If another thread inserted a dictionary for this area first, the update lambda
                // replaces it with the new one. The returned value is used either way.
                vers = _cache.AddOrUpdate(cachearea, vers, (k, v) => { return vers; });
            } else {
                vers = _cache[cachearea];
            }
            if (vers.ContainsKey(key)) {
                version = vers[key];
            } else {
                // An empty result is not stored, so the next lookup for the same key asks the
                // service again.
                version = _metaDataService.GetFormTypeVersionFromMCAppCache(cachearea, formId, modelTypeId);
                if (version.Length > 0) {
                    vers[key] = version;
                }
            }
            TimeSpan endtime = new TimeSpan(DateTime.Now.Ticks);
            // For example, if begintime is 200 seconds old, then 200 > 180, so begintime becomes
            // now and this database's dictionary is refreshed. Another refresh can only start
            // after a further 180 seconds, whichever database makes the call.
            if (endtime.Subtract(begintime).TotalSeconds > 180) {
                begintime = endtime;
                AsyncMetaCacheFromMC(cachearea, vers);
            }
            return version;
        }

        public void UpdateMetaVersion(Context ctx, string formId, int modelTypeId, string version) {

            UpdateMetaVersion(ctx, new string[] { formId }, modelTypeId, version);
        }

        public void UpdateMetaVersion(Context ctx, string[] formIds, int modelTypeId, string version) {
            MetaVersionCacheParam param = new MetaVersionCacheParam(formIds, modelTypeId, GetMetaVersionArea(ctx), version);

            this.UpdateMetaVersion(param, formIds, modelTypeId, version);
        }

        readonly static object lockobj = new object();
        private void UpdateMetaVersion(MetaVersionCacheParam param, string[] formIds, int modelTypeId, string version) {
            // The remote cache is written before the local one. After that, every form id in the
            // array gets the same version under its model-type key.
            _metaDataService.UpdateFormTypeVersion2MCAppCache(param);
            foreach (var formId in formIds) {
                var key = Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel.GetModelTypeCacheKey(formId, modelTypeId);
                ConcurrentDictionary<string, string> vers = null;
                if (!_cache.ContainsKey(param.CacheAraeKey)) {

                    vers = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    vers = _cache.AddOrUpdate(param.CacheAraeKey, vers, (k, v) => { return vers; });
                } else {
                    vers = _cache[param.CacheAraeKey];
                }
                vers.AddOrUpdate(key, version, (k, v) => { return version; });
            }
        }

        private void AsyncMetaCacheFromMC(string areaKey, ConcurrentDictionary<string, string> vers) {
            // Nothing is fetched for an area with no cached versions yet.
            if (vers == null || vers.Count == 0) {
                return;
            }
            if (KDConfiguration.Current.IsManagementSite) {
                return;
            }
            // Serializes changes to HostURL on the shared static proxy and the start of the
            // asynchronous call.
            lock (lockobj) {
                mProxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                // A snapshot of the current versions goes with the request as its last argument.
                Dictionary<string, string> dict = new Dictionary<string, string>(vers);
                mProxy.GetMetaCacheFromMCByAsync(areaKey, (asynResult) => {
                    try {
                        if (!asynResult.Successful)
                            return;
                        if (asynResult.ReturnValue == null)
                            return;
                        // Returned entries add to or overwrite local ones, and keys absent from
                        // the reply stay as they were. A failed or empty reply changes nothing,
                        // and exceptions are only logged.
                        dict = asynResult.ReturnValue;
                        foreach (var key in dict.Keys) {
                            vers[key] = dict[key];
                        }
                    }
                    catch (Exception ex) {
                        Logger.Error("MetaVersionAsyncCache.AsyncMetaCacheFromMC", ex.Message, ex);
                    }
                }, dict);
            }
        }

    }


}
