/*
 * Gives callers an entry point for cluster messages built on cache notices. PublishHandleMessage
 * checks its arguments and hands a new DistributedMessageItem to a
 * CachedDistributedMessageNotifier. UpdateCacheObject takes an incoming notice, converts it with
 * CachedDistributedMessageNotifier.Convert, and passes it to ReceiveMessage.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.DistributedMessage;
using Kingdee.BOS.Core.DistributedMessage;
using Kingdee.BOS.Util;
using System;
using System.Text;

namespace Kingdee.BOS.App.Core.DistributedMessage
{
    /// <summary>
    /// 基于缓存通知的分布式消息服务的提供者（主要用于分布式缓存，如Cache Cookie）
    /// </summary>
    public class CachedDistributedMessageService: ICachedDistributedMessageService
    {
        /// <summary>
        /// 通过名称和执行参数集向集群发送消息
        /// </summary>
        /// <param name="name">分布式消息处理名称</param>
        /// <param name="strParas">分布式消息处理的参数集(json格式)</param>
        /// <returns></returns>
        public void PublishHandleMessage(Context ctx, string name, string strParas)
        {
            if (StringUtils.IsEmpty(name))
            {
                throw new ArgumentException("the action name parameter is empty or null.");
            }
            // Parameter strings longer than 200 characters are rejected before anything is sent;
            // strParas is not null-checked before Length is read.
            if (strParas.Length > 200)
            {
                throw new ArgumentException("the strParas name parameter string length is more then 200.");
            }
            // The notifier holds no state, so a new one is created for each call.
            CachedDistributedMessageNotifier messageNotifier = new CachedDistributedMessageNotifier();
            messageNotifier.PublishMessage(new DistributedMessageItem(){Context = ctx, Paras = strParas, HandlerName = name });
        }

        /// <summary>
        /// 更改缓存类型
        /// </summary>
        /// <param name="cacheItem"></param>
        public void UpdateCacheObject(Kingdee.BOS.Cache.UpdateCacheObject cacheItem)
        {
            // Convert returns null when the context lookup fails, and items with no Context come
            // from notices with an empty Area; both are dropped, so only notices that carry a data
            // center ID reach a handler.
            DistributedMessageItem dMessageItem = CachedDistributedMessageNotifier.Convert(cacheItem);
            if (dMessageItem != null)
            {
                if (dMessageItem.Context != null)
                {
                    CachedDistributedMessageNotifier messageNotifier = new CachedDistributedMessageNotifier();
                    messageNotifier.ReceiveMessage(dMessageItem);
                }
            }
        }
    }
}
