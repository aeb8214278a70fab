/*
 * Wraps an encryption tool built from the context. It encrypts and decrypts field values, marks a
 * metadata field as encrypted with the tool's secret key, and drops a form's cached model type and
 * table data. Encryption, decryption and the type stored on the field all use the value 1.
 */
using System;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Utils
{
    ///1.辅助类
    internal class FieldEncryptionHelper
    {
        private readonly Context Context;

        private readonly EncryptTool encryptTool;

        public FieldEncryptionHelper(Context ctx)
        {
            this.Context = ctx;

            // 工具类实例化
            this.encryptTool = new EncryptTool(ctx);
        }

        /// <summary>
        /// 对数据库字段里面的数据加密
        /// <param name="val">数据</param>
        /// <param name="isString">数据类型</param>
        /// </summary>
        public object Encryption(object val, bool isString = true)
        {
            // Type 1 is the same value SetFeildEncrpty stores in FieldEncryptionType.
            return this.encryptTool.Encrypt(val, 1, isString);
        }

        /// <summary>
        /// 对数据库加密的数据解密
        /// <param name="val">数据</param>
        /// <param name="isString">数据类型</param>
        /// </summary>
        public object Descryption(object val, bool isString = true)
        {
            return this.encryptTool.Descryption(val, 1, isString);
        }

        /// <summary>
        /// 将字段类型设置成加密
        /// <param name="field">字段信息</param>
        /// <param name="enableSha">是否加盐</param>
        /// </summary>
        public void SetFeildEncrpty(Field field, bool enableSha = false)
        {
            // The field takes the tool's secret key, so values are handled with the same key this
            // helper uses.
            field.SecretKey = this.encryptTool.SecretKey;
            field.FieldEncrty = true;
            field.FieldEncryptionType = 1;
            field.EnableSha = enableSha;
            // ConditionType is set to "400" only when enableSha is true; otherwise it keeps its
            // existing value.
            if (enableSha)
            {
                field.ConditionType = "400";
            }
        }

        /// <summary>
        /// 清空缓存
        /// <param name="formId">表单元数据</param>
        /// <param name="tableName">表名称</param>
        /// </summary>
        public static void ClearCacheByEncrypt(Context ctx, string formId, string tableName)
        {
            // 清空原型表缓存
            string keyOfCache = FormDBUtils.GetModelTypeCacheKey(formId, 0);
            var cacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(ctx);
            if (cacheManager != null)
            {
                // Storing null under the form's model type key (second argument 0) with a
                // 20-minute expiry replaces whatever was cached there.
                cacheManager.Put(keyOfCache, null, TimeSpan.FromMinutes(20.0), null);
            }

            // 清空原型表的数据缓存
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableName))
            {
                // Without a table name only the metadata cache entry is cleared.
                return;
            }

            // The data cache is keyed by the upper-case table name and the context's area key, so
            // any casing of the name reaches the same region.
            var tableNameUpperCase = tableName.ToUpperInvariant();
            var areaCode = ctx.GetAreaCacheKey();
            var tableCacheManager = KCacheManagerFactory.Instance.GetCacheManager(tableNameUpperCase, areaCode);
            if (tableCacheManager != null)
            {
                tableCacheManager.ClearRegion();
            }
        }
    }
}
