/*
 * Sends distributed messages across the cluster by wrapping each one in an UpdateCacheObject,
 * adding it to UpdateCacheObjectPool and passing it to the management center service. On the
 * receiving side, Convert rebuilds a DistributedMessageItem from an UpdateCacheObject, using its
 * Area as the data center ID to load a context. ReceiveMessage then looks up a handler by name and
 * runs it. Errors in sending and in handling are logged and not rethrown, so callers are never
 * told that a message failed.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DistributedMessage;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Core.DistributedMessage
{
    /// <summary>
    /// 表于通过缓存更改信息发送集群更改信息的发送实体（此实体未使用MsgNotify机制实现，主要用于分布式缓存，Cache，Cookie）
    /// </summary>
    public class  CachedDistributedMessageNotifier: IDistributedMessageNotifier
    {
        /// <summary>
        /// 发送实现
        /// </summary>
        /// <param name="dMessageItem"></param>
        public void PublishMessage(DistributedMessageItem dMessageItem)
        {
            // Publishing always takes the non-validating notice path.
            NoticeMcToUpdateCacheNoValidate(dMessageItem);
        }

        /// <summary>
        /// 远程机器接到通通知验证后调用此方法（此方法无特殊情况请勿应用）
        /// </summary>
        /// <param name="dMessageItem"></param>
        public void ReceiveMessage(DistributedMessageItem dMessageItem)
        {
            try
            {
                // The handler is found by HandlerName through the shared
                // DefaultDistributedMessageHandlerProvider; an unknown name is logged at Info
                // level and the message is dropped.
                IDistributedMessageHandler handle = DefaultDistributedMessageHandlerProvider.Instance.GetHandler(dMessageItem.HandlerName);
                if (handle != null)
                {
                    handle.Execute(dMessageItem);
                }
                else
                {
                    Logger.Info("DistdMsg", string.Format("can not get distributed message hanlder.name:{0}", dMessageItem.HandlerName), true);
                }
            }
            catch (Exception ep)
            {
                Logger.Error("DistdMsg", string.Format("the distributed message receive handle is error.hanlder name:{0}",dMessageItem.HandlerName), ep);
            }
        }

        /// <summary>
        /// 向中控发送更改缓存的通知（非验证）
        /// </summary>
        protected void NoticeMcToUpdateCacheNoValidate(DistributedMessageItem dMessageItem)
        {
            try
            {
                UpdateCacheObject updateCacheObject = new UpdateCacheObject();

                // HandlerName and Paras travel as ActionName and ActionParas, and Convert reads
                // them back from the same fields.
                updateCacheObject.ActionName = dMessageItem.HandlerName;
                updateCacheObject.ActionParas = dMessageItem.Paras;

                // Area carries the sender's DBId so the receiver can rebuild the context; it is
                // empty when there is no context, and Convert then yields an item with a null
                // Context.
                updateCacheObject.Area = dMessageItem.Context != null ? dMessageItem.Context.DBId : string.Empty;
                updateCacheObject.UpdateType = UpdateCacheType.DistributedMessage;
                // Each notice gets a new GUID in "N" form (32 hex digits, no hyphens) as its check
                // code, plus the current time.
                updateCacheObject.CheckCode = Guid.NewGuid().ToString("N");
                updateCacheObject.CheckTime = DateTime.Now;
                updateCacheObject.CurrentVersion = "1";
                updateCacheObject.CurrentSiteId = Kingdee.BOS.App.Core.Utils.WebConfigHelper.CurrentSiteId;
                updateCacheObject.MachineName = System.Environment.MachineName;
                // The object is put in the pool before the service call, so it is already there if
                // that call fails.
                UpdateCacheObjectPool.AddOrUpdate(updateCacheObject);
                ManagementCenterServiceProxy ws = new ManagementCenterServiceProxy();
                ws.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                ws.NoticeMcToUpdateCache(updateCacheObject);
                Logger.Info("DistributedMessage", string.Format("cache item json string:{0}", Kingdee.BOS.JSON.KDObjectConverter.SerializeObject(updateCacheObject)));
            }
            catch (Exception ep)
            {
                // A failed notice is logged at Info level with only the exception message.
                Logger.Info("DistdMsg", "NoticeMcToUpdateCache is error.msg:" + ep.Message);
            }
        }

        /// <summary>
        /// 通过接收的缓存执行对象转换分布式消息执行对象
        /// </summary>
        /// <param name="cacheItem"></param>
        /// <returns></returns>
        internal static DistributedMessageItem Convert(UpdateCacheObject cacheItem)
        {
            string strArea = cacheItem.Area;
            Context ctx = null;
            if (!ObjectUtils.IsNullOrEmpty(strArea))
            {
                try
                {
                    // A failed lookup logs the error and makes Convert return null instead of an
                    // item with no context.
                    ctx = ServiceFactory.GetDataCenterService(string.Empty).GetDataCenterContextByID(strArea);
                }
                catch (Exception ep)
                {
                    Logger.Error("DITMSG", "can not get DistributedMessageItem context.", ep);
                    return null;
                }
            }
            // When Area is empty, the lookup is skipped and Context stays null.
            DistributedMessageItem dMessageItem = new DistributedMessageItem(){ Context = ctx, HandlerName = cacheItem.ActionName, Paras = cacheItem.ActionParas };
            return dMessageItem;
        }
    }
}
