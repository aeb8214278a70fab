/*
 * Decides whether real-time warnings apply to an object type and operation, runs the warning
 * parser on business data, queues warning work and clears warning caches. Object-type and
 * operation-level enable checks go through WarnController. The plain two-argument check instead
 * reads an application setting. ExecuteWarn validates its arguments and confirms the code is
 * enabled. It then builds parse info with the local channel model, hands it to a parser from
 * WarnParserFactory and copies the parse outcome into a WarnResult. The list and batch variants
 * loop over operation codes and call the single-code overloads, the batch one on a background
 * worker.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    using System;
    using System.Collections.Generic;
    using Kingdee.BOS;
    using Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Contracts.RealTimeWarn;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.RealTimeWarn;
    using Kingdee.BOS.KDThread;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Util;

    /// <summary>
    /// 实时预警服务
    /// </summary>
    public class RealTimeWarnService : IRealTimeWarnService
    {
        #region 判断是否开启预警不会考虑操作事件前还是后的动作

        /// <summary>
        /// 判断是否开启实时预警
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <returns>true/false</returns>
        public bool IsEnabledWarn(Context ctx, string strObjectTypeId)
        {
            // Only the exact, case-sensitive string "false" turns warnings off; any other setting
            // value, e.g. "False" or "0", returns true. Neither ctx nor strObjectTypeId affects
            // the answer.
            string strIsEnabled = ObjectUtils.GetString(KDConfiguration.Current.GetAppSettingItemValue("_isEnabledRealTimeWarn"));

            //主动关闭
            if (strIsEnabled == "false")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 判断是否开启实时预警
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <param name="operationCodes">操作代码集合</param>
        /// <returns>true/false</returns>
        public bool IsEnabledWarn(Context ctx, string strObjectTypeId, List<string> operationCodes, WarnOperationEvent operationEvent = WarnOperationEvent.AfterOpearction)
        {
            // An empty code list returns false before any controller lookup.
            if (ListUtils.IsEmpty(operationCodes))
            {
                return false;
            }

            WarnController warnController = new WarnController();

            // The object type must be enabled as a whole before any single code is checked; if it
            // is not, the codes are never examined.
            bool isEnabledWarn = warnController.IsEnabledWarn(ctx, strObjectTypeId);


            if (!isEnabledWarn)
            {
                return false;
            }

            //只要集合中有一个规则符合就继续处理。
            foreach (string operationCode in operationCodes)
            {
                // Each code is checked against the after-operation event, and the first code with
                // an enabled rule ends the loop with true. For codes A and B where only B has a
                // rule, A gives false and B gives true, so the method returns true.
                bool isExistRule = IsEnabledWarn(ctx, strObjectTypeId, operationCode, WarnOperationEvent.AfterOpearction);
                if (isExistRule)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 判断是否开启实时预警
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <param name="operationCode">动作标识</param>
        /// <returns>true/false</returns>
        public bool IsEnabledWarn(Context ctx, string strObjectTypeId, string operationCode, WarnOperationEvent operationEvent = WarnOperationEvent.AfterOpearction)
        {
            WarnController warnController = new WarnController();
            WarnOperactionService warnOperactionService = new WarnOperactionService();

            // An empty code returns false without consulting the controller.
            if (StringUtils.IsEmpty(operationCode))
            {
                return false;
            }

            // The caller's operationEvent is passed on to the controller together with the code.
            bool isEnabledWarn = warnController.IsEnabledWarn(ctx, strObjectTypeId, operationCode, operationEvent);

            if (isEnabledWarn)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 执行实时预警入口
        /// <summary>
        /// 执行实时预警
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <param name="data">服务端表单业务数据，应该是完整的数据</param>
        /// <param name="operationCode">动作标识</param>
        /// <returns>预警结果</returns>
        public WarnResult ExecuteWarn(Context ctx, string strObjectTypeId, DynamicObject data, string operationCode, WarnOperationEvent operationEvent = WarnOperationEvent.AfterOpearction)
        {
            // The default result reports no warning and is what every early return hands back, so
            // callers can still read ObjectTypeId and OperationCode when nothing ran.
            WarnResult result = new WarnResult()
            {
                IsWarning = false,
                WarnData = null,
                ObjectTypeId = strObjectTypeId,
                OperationCode = operationCode
            };

            WarnOperactionService warnOperactionService = new WarnOperactionService();

            // An empty operation code returns the default result before validation, so it never
            // throws here even if ctx or data is null.
            if (StringUtils.IsEmpty(operationCode))
            {
                return result;
            }

            // With a non-empty code, a null context, empty object type or null data throws
            // ArgumentException.
            if (ctx == null || StringUtils.IsEmpty(strObjectTypeId) || data == null || StringUtils.IsEmpty(operationCode))
            {
                throw new ArgumentException("the parameter is empty or null.");
            }

            if (data == null)
            {
                throw new ArgumentException("the parameter data is not DynamicObject.");
            }

            // When the controller reports the code and event as not enabled, the default result is
            // returned and no parser is created.
            if (!IsEnabledWarn(ctx, strObjectTypeId, operationCode, operationEvent))
            {
                return result;
            }


            IWarnParser parser = new WarnParserFactory().Create();

            // The entity is wrapped in RLWarnDynamicObject and marked with the local channel
            // model; the parse result carries the warning flag and the message infos read below.
            WarnParseResult warnParseResult = parser.Parse(ctx, new WarnParseInfo()
            {
                ObjectTypeId = strObjectTypeId,
                WarnData = new RLWarnDynamicObject(data),
                Model = MessageChanelModel.Local,
                OperationCode = operationCode,
                OperationEvent = operationEvent
            });


            if (warnParseResult.IsWarning)
            {
                if (!ListUtils.IsEmpty(warnParseResult.WarnMessageInfo))
                {
                    // A channel factory is created for each message info and asked for the channel
                    // of that message's model.
                    foreach (WarnMessageInfo msg in warnParseResult.WarnMessageInfo)
                    {
                        MessageChanelFactory mcf = new MessageChanelFactory();
                        mcf.Create(msg.Model);
                    }

                }
                // IsWarning and WarnMessageInfo are copied only when the parser reports a warning;
                // otherwise WarnMessageInfo stays unset on the result.
                result.IsWarning = warnParseResult.IsWarning;
                result.WarnMessageInfo = warnParseResult.WarnMessageInfo;
            }

            return result;
        }

        /// <summary>
        /// 执行实时预警
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">操作来源服务端表单标识</param>
        /// <param name="data">服务端表单业务数据，应该是完整的数据</param>
        /// <param name="operationCodes">动作标识集合</param>
        /// <returns>预警结果集合</returns>
        public List<WarnResult> ExecuteWarn(Context ctx, string strObjectTypeId, DynamicObject data, List<string> operationCodes, WarnOperationEvent operationEvent = WarnOperationEvent.AfterOpearction)
        {
            List<WarnResult> results = new List<WarnResult>();
            WarnController warnController = new WarnController();

            // The object-type check runs once for the whole list. After that, each code goes
            // through the single-code overload, which does its own per-code check.
            bool isEnabledWarn = warnController.IsEnabledWarn(ctx, strObjectTypeId);

            if (!isEnabledWarn)
            {
                return results;
            }

            // One result is added per code in input order, including default results for codes
            // that did not run, so results[i] matches operationCodes[i]. A null operationCodes
            // list throws NullReferenceException here.
            foreach (string operationCode in operationCodes)
            {
                WarnResult result = ExecuteWarn(ctx, strObjectTypeId, data, operationCode, operationEvent);
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// 批量执行预警接口（异步调用）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <param name="datas">服务端表单业务数据，应该是完整的数据</param>
        /// <param name="operationCodes">动作标识集合</param>
        /// <param name="pkIds">主键标识集合，如果指定主键和删除后预警单据实体相同的不会触发预警方案。主键是DELETE方案取数的重要条件。</param>
        /// <param name="operationEvent">操作事件</param>
        /// <returns>预警结果集合</returns>
        public List<WarnResult> ExecuteWarnBatch(Context ctx, string strObjectTypeId, DynamicObject[] datas, List<string> operationCodes, string[] pkIds, WarnOperationEvent operationEvent = WarnOperationEvent.AfterOpearction)
        {
            List<WarnResult> results = new List<WarnResult>();
            WarnController warnController = new WarnController();

            // Only this object-type check runs on the caller's thread; everything else is queued.
            bool isEnabledWarn = warnController.IsEnabledWarn(ctx, strObjectTypeId);

            if (!isEnabledWarn)
            {
                return results;
            }

            // The queued task reloads the entities by pkIds using the form's metadata, so the warn
            // data is what is stored when the task runs.
            KDThread.MainWorker.QuequeTask(() =>
            {
                try
                {
                    FormMetadata meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, strObjectTypeId, true) as FormMetadata;
                    DynamicObject[] dys = ServiceFactory.GetViewService(ctx).Load(ctx, pkIds, meta.BusinessInfo.GetDynamicObjectType());
                    foreach (string operationCode in operationCodes)
                    {
                        WarnResult result = ExecuteWarn(ctx, strObjectTypeId, dys, operationCode, pkIds, operationEvent);
                        results.Add(result);
                    }
                }
                catch (Exception exc)
                {
                    // Any failure inside the task, such as metadata that does not load as
                    // FormMetadata or a failed entity load, is logged under the BAS category with
                    // its message and swallowed, so the caller is never told.
                    Logger.Error("BAS", string.Format("异步ExecuteWarnBatch异常:{0}", exc.Message), exc);
                }

            }, (a) =>
            {
            });



            // The list returned here is the same one the queued task appends to. Its content at
            // return time depends on whether the task has already run, so callers cannot rely on
            // it holding one result per code.
            return results;
        }

        /// <summary>
        /// 执行实时预警
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <param name="datas">服务端表单业务数据，应该是完整的数据</param>
        /// <param name="operationCode">动作标识</param>
        /// <returns>预警结果</returns>
        public WarnResult ExecuteWarn(Context ctx, string strObjectTypeId, DynamicObject[] datas, string operationCode, string[] pkIds, WarnOperationEvent operationEvent = WarnOperationEvent.AfterOpearction)
        {
            WarnResult result = new WarnResult()
            {
                IsWarning = false,
                WarnData = null,
                ObjectTypeId = strObjectTypeId,
                OperationCode = operationCode
            };

            WarnOperactionService warnOperactionService = new WarnOperactionService();

            // As in the single-entity overload, an empty code returns the default result before
            // validation.
            if (StringUtils.IsEmpty(operationCode))
            {
                return result;
            }

            // An empty array passes this check; the batch parser then receives warn data with no row.
            if (ctx == null || StringUtils.IsEmpty(strObjectTypeId) || datas == null || StringUtils.IsEmpty(operationCode))
            {
                throw new ArgumentException("the parameter is empty or null.");
            }

            if (!IsEnabledWarn(ctx, strObjectTypeId, operationCode, operationEvent))
            {
                return result;
            }


            // The batch parser type is requested, and the parse info carries the full entity array
            // and the primary keys alongside a single-entity WarnData.
            IWarnParser parser = new WarnParserFactory().Create(WarnParserType.Batch);

            // WarnData wraps only the first entity, or null when the array is empty. With three
            // entities, datas[0] becomes WarnData while all three go in DyObjDatas.
            WarnParseResult warnParseResult = parser.Parse(ctx, new BatchWarnParseInfo()
            {
                ObjectTypeId = strObjectTypeId,
                WarnData = new RLWarnDynamicObject(datas.Length > 0 ? datas[0] : null),
                Model = MessageChanelModel.Local,
                OperationCode = operationCode,
                OperationEvent = operationEvent,
                PkIds = pkIds,
                DyObjDatas = datas
            });


            if (warnParseResult.IsWarning)
            {
                if (!ListUtils.IsEmpty(warnParseResult.WarnMessageInfo))
                {
                    foreach (WarnMessageInfo msg in warnParseResult.WarnMessageInfo)
                    {
                        MessageChanelFactory mcf = new MessageChanelFactory();
                        mcf.Create(msg.Model);
                    }
                }
                // Same copy rule as the single-entity overload: the result changes only when the
                // parser reports a warning.
                result.IsWarning = warnParseResult.IsWarning;
                result.WarnMessageInfo = warnParseResult.WarnMessageInfo;
            }

            return result;
        }

        /// <summary>
        /// 添加到预警消息实时队列任务
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strObjectTypeId">服务端表单标识</param>
        /// <param name="data">服务端表单业务数据，应该是完整的数据</param>
        /// <param name="operationCode">动作标识</param>
        public void AddToWarn(Context ctx, string strObjectTypeId, DynamicObject data, string operationCode)
        {
            // Unlike ExecuteWarn, validation runs first, so an empty operation code throws
            // ArgumentException here instead of returning quietly.
            if (ctx == null || StringUtils.IsEmpty(strObjectTypeId) || data == null || StringUtils.IsEmpty(operationCode))
            {
                throw new ArgumentException("the parameter is empty or null.");
            }

            if (data == null)
            {
                throw new ArgumentException("the parameter data is not DynamicObject.");
            }

            // The enable check uses the default after-operation event; when it fails, nothing is
            // queued.
            if (!IsEnabledWarn(ctx, strObjectTypeId, operationCode))
            {
                return;
            }

            WarnOperactionService warnOperactionService = new WarnOperactionService();

            // The message item carries the context, object type, code and wrapped entity, typed as
            // a local item.
            WarnMQMessageItem warnMessageItem = new WarnMQMessageItem()
            {
                ObjeTypeId = strObjectTypeId,
                WarnData = new RLWarnDynamicObject(data),
                ItemType = WarnMQMessageItemType.Local,
                Context = ctx,
                OperactionCode = operationCode
            };

            // The factory picks the sender from the context, and Send hands the item off; nothing
            // is returned to the caller.
            App.Core.RealTimeWarn.MQ.IWarnMessageSender sender = new App.Core.RealTimeWarn.MQ.MessageSenderFactory().Create(ctx);
            sender.Send(warnMessageItem);
        }
        #endregion

        #region 预警设置变化时通知预警缓存的接口

        /// <summary>
        /// 根据服务端表单类型清除实时预警相关缓存
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="strObjectTypeId">服务端表单类型</param>
        public void ClearCache(Context ctx, string strObjectTypeId)
        {
            // Two caches are cleared for the one object type: the object-data cache built for it,
            // and its entries in the rule cache.
            new Cache.WarnObjectDataCache(ctx, strObjectTypeId).Clear();
            new Cache.RealTimeWarnRuleCache(ctx).ClearCache(strObjectTypeId);
        }


        /// <summary>
        /// 清除全部预警相关的缓存
        /// </summary>
        /// <param name="ctx"></param>
        public void ClearAllCache(Context ctx)
        {
            // The data cache is built with an empty object type and its ClearCache is called,
            // while the rule cache uses Clear, the reverse pairing of method names from ClearCache
            // above.
            new Cache.WarnObjectDataCache(ctx, string.Empty).ClearCache();
            new Cache.RealTimeWarnRuleCache(ctx).Clear();
        }

        #endregion

    }

}
