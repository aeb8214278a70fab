/*
 * Processes light-app alert messages for one monitoring scheme by running them through the
 * scheme's plug-in proxy. Process(ids) loads the messages and their processed flags from the
 * database and hands them to Process(messages). That method calls the plug-in's before hook and
 * the permission check once, then the process and after hooks for each message, and finally marks
 * unprocessed messages as processed. A failing step returns early, which skips the status update;
 * exceptions are logged and reported as a generic error result.
 */
using Kingdee.BOS.App.Core.Warn.Plugin;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 监控消息处理类
    /// </summary>
	public class WarnMessageProcessor 
	{
		/// <summary>
		/// 初始化 <see cref="WarnMessageProcessor"/> 类的新实例.
		/// </summary>
		/// <param name="ctx">当前上下文</param>
		/// <param name="warnSoultionData">数据包</param>
		public WarnMessageProcessor(Kingdee.BOS.Context ctx, Kingdee.BOS.Core.Warn.WarnSoultionData warnSoultionData)
		{
			this.Context = ctx;
			this.WarnSoultionData = warnSoultionData;
		}

		/// <summary>
		/// 当前上下文
		/// </summary>
		public Kingdee.BOS.Context Context { get; private set; }

		/// <summary>
		/// 数据包
		/// </summary>
		public Kingdee.BOS.Core.Warn.WarnSoultionData WarnSoultionData { get; private set; }

		/// <summary>
		/// 执行处理监控消息的Id列表
		/// </summary>
		/// <param name="ids">消息Id列表</param>
		/// <returns>处理结果</returns>
		public virtual ResultInfo Process(List<long> ids)
		{
			// The ids are light-app message ids; each is read with the alert message it points to.
			string sql = @"SELECT IM.FKeyValue,IM.FID,IM.FProcessStatus,IM.FTitle,IM.FContent
  FROM T_BAS_WARNUSERMESSAGE UM
  INNER JOIN T_BAS_WARNINSIDEMESSAGE IM ON UM.FWARNMSGID = IM.FID
 WHERE EXISTS(" + StringUtils.GetSqlWithCardinality(ids.Distinct().Count(), "@IDS", 1, false) + " WHERE b.FID= UM.FID)";
			// The distinct id count goes to GetSqlWithCardinality, while the ids travel as an
			// integer table parameter matched through alias b; each row pairs a user message with
			// the alert message it points to.
			DynamicObjectCollection objs = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, System.Data.CommandType.Text, new SqlParam("@IDS", KDDbType.udt_inttable, ids.ToArray()));
            List<WarnInsideMessage> messageList = GetMessageListFormDataCollection(objs);
			// Null means the query returned no rows, so none of the given ids was found.
			if (messageList == null)
			{
				return new ResultInfo(ResManager.LoadKDString("指定消息不存在或是消息内容不完整", "002002030033792", SubSystemType.BOS, new object[0]), false);
			}
			return this.Process(messageList);
		}

        /// <summary>
        /// 执行处理监控消息的列表
        /// </summary>
        /// <param name="messageList">消息列表</param>
        /// <returns>处理结果</returns>
        public virtual ResultInfo Process(List<WarnInsideMessage> messageList)
        {
            ResultInfo result = new ResultInfo();
            // If every message is already processed nothing runs and only an informational message
            // is set. An empty list also takes this path, since All is true for no elements.
            if (messageList.All(c => c.IsProcess))
            {
                result.Message = ResManager.LoadKDString("所选监控消息记录都已被处理，您无需再处理", "002014030024334", SubSystemType.PUB, new object[] { });
                return result;
            }
            try
            {
                // One plug-in proxy is built from the scheme data and reused for every hook in
                // this batch.
                WarnLightAppMessagePlugInProxy pluginProxy = WarnPlugInProxyBuilerFactory.DeaultBuiler.CreateWarnLightAppMessagePlugInProxy(this.Context, this.WarnSoultionData);
                BeforeProcessLightAppMessageEventArgs beforeArgs = new BeforeProcessLightAppMessageEventArgs(this.WarnSoultionData, this.Context);
                //处理消息前被拦截
                var beforePorcessRes = this.BeforeProcessWarnMessage(pluginProxy, beforeArgs);           
				// The before hook runs once for the whole batch. A failed permission check returns
				// its result, and a plug-in cancel returns the still-unset result without
				// processing anything.
				if (!beforePorcessRes.Successful)
                {
                    return beforePorcessRes;
                }
                if (beforeArgs.Cancel)
                {
                    return result;
                }
                IOperationResult ret = new OperationResult();
                if (ret.OperateResult == null)
                {
                    ret.OperateResult = new OperateResultCollection();
                }
                foreach (WarnInsideMessage message in messageList)
                {
                    List<WarnMessageDataKeyValueItem> messageItems = CreateWarnMessageDataKeyValueItems(message.KeyValue);
                    ProcessLightAppMessageEventArgs processArgs = new ProcessLightAppMessageEventArgs(this.WarnSoultionData, messageItems, message.Id, this.Context);
                    // Each message goes to the plug-in with its own id. A failure returns at once,
                    // so no status in the database is updated, not even for earlier messages.
                    ResultInfo processResult = OnProcessWarnMessage(pluginProxy, processArgs);
                    if (!processResult.Successful)
                    {
                        return processResult;
                    }
                    // A message cancelled by the plug-in gets no after hook, but it stays in the
                    // list passed to the status update.
                    if (processArgs.Cancel)
                    {                    
                    }                                                     
                    else
                    {
                        if (processArgs.IsProcessed)
                        {
                            ret.OperateResult.Add(new OperateResult { PKValue = message.Id });
                        }
                        AfterProcessLightAppMessageEventArgs afterArgs = new AfterProcessLightAppMessageEventArgs(this.WarnSoultionData, messageItems, message.Id, this.Context);
                            //AfterProcessLightAppWarnMessagePlugIn处理消息后
                        ResultInfo afterProcessResult=AfeterProcessWarnMessage(pluginProxy, afterArgs);
                        if (afterProcessResult.Successful == false)
                        {
                            return afterProcessResult;
                        }
                    }
                }
                //更新处理状态
                UpdateProcessWarnMessage(messageList);
                // Set only when the loop finishes without a failed hook.
                result.Successful = true; 
            }
            catch (Exception ex)
            {
                // Any exception from plug-in creation, the hooks or the status update ends here
                // with the fixed text "error" and a log entry.
                result.Message = "error";
                result.Successful = false;
                Logger.Error("BOS", "the light app message process is error.", ex);
            }
            return result;
        }
	    /// <summary>
		/// 触发插件处理监控消息
		/// </summary>
		/// <param name="warnMessagePlugInProxy">监控消息插件代理</param>
		/// <param name="args">处理消息参数</param>
		/// <returns>处理结果</returns>
		public virtual ResultInfo OnProcessWarnMessage(WarnLightAppMessagePlugInProxy warnMessagePlugInProxy,ProcessLightAppMessageEventArgs args)
		{
			ResultInfo result = new ResultInfo();
			result.Successful = false;
			result.Message = string.Empty;
			// A missing proxy is the only failure result this method returns; otherwise the
			// plug-in's outcome is read from args, not from this result.
			if (warnMessagePlugInProxy == null)
			{
				result.Message = ResManager.LoadKDString("创建处理插件失败", "002002030033796",SubSystemType.PUB);
				return result;
			}
            warnMessagePlugInProxy.OnProcessWarnMessage(args);
			result.Successful = true;
			return result;
		}
       
		/// <summary>
		/// 处理完成后测回调插件处理
		/// </summary>
		/// <param name="warnMessagePlugInProxy">监控消息插件代理</param>
		/// <param name="afterProcessArgs">处理消息后参数</param>
		/// <returns>处理结果</returns>
		public virtual ResultInfo AfeterProcessWarnMessage(WarnLightAppMessagePlugInProxy warnMessagePlugInProxy,AfterProcessLightAppMessageEventArgs afterProcessArgs)
		{
			ResultInfo ret = new ResultInfo();
			// Always reports success; an exception from the plug-in propagates to the caller's
			// catch.
			warnMessagePlugInProxy.AfterProcessLigthAppWarnMessage(afterProcessArgs);
			return new ResultInfo { Successful = true };
		}
		/// <summary>
		/// 更新消息处理状态
		/// </summary>
		/// <param name="messageList">消息实体列表</param>
		/// <returns>处理结果</returns>
		public virtual ResultInfo UpdateProcessWarnMessage(List<WarnInsideMessage> messageList)
		{
			ResultInfo result = new ResultInfo();
            // Only messages not yet marked processed are sent to WarnWriter; if none remain,
            // nothing is written.
            List<String> ids = messageList
                .Where(c => !c.IsProcess)
                .Select(c => c.Id).ToList();
            if (ids.Count > 0)
            {
                WarnWriter warnWriter = new WarnWriter(this.Context);
                warnWriter.UpdateProcessStatus(this.Context, ids); 
            }

			return new ResultInfo { Successful = true };
		}

		/// <summary>
		/// 处理消息前回调
		/// </summary>
		/// <param name="warnMessagePlugInProxy">监控消息插件代理</param>
		/// <param name="beforePWMArgs">处理消息前参数</param>
		/// <returns>处理结果</returns>
        public virtual ResultInfo BeforeProcessWarnMessage(WarnLightAppMessagePlugInProxy warnMessagePlugInProxy, BeforeProcessLightAppMessageEventArgs beforePWMArgs)
		{
			ResultInfo result = new ResultInfo();
            // The plug-in runs first so it can set PermissionItemId and PermissionFailedMessage,
            // which the check below reads.
            warnMessagePlugInProxy.BeforeProcessWarnMessage(beforePWMArgs);

            // 业务对象权限错误处理
            if (!CheckPermission(beforePWMArgs.PermissionItemId))
            {
                string errorMessagefromUser = beforePWMArgs.PermissionFailedMessage;
                // An empty custom message falls back to the default no-permission text.
                if (errorMessagefromUser == string.Empty)
                {
                    errorMessagefromUser = ResManager.LoadKDString("您无权限处理此监控消息!", "002014030024333", SubSystemType.PUB);
                }
                result.Message = errorMessagefromUser;
                return result;
            }
			
			result.Successful = true;
			return result;
		}
        /// <summary>
        /// 权限检测
        /// </summary>
        /// <param name="strPermissionItemId">权限项Id</param>
        /// <returns>是否有权限</returns>
        public virtual bool CheckPermission(string strPermissionItemId)
        {
            // No permission item means no check, so processing is allowed.
            if (strPermissionItemId == null || strPermissionItemId == string.Empty)
            {
                return true;
            }
            var dataSourceBusinessModel = this.WarnSoultionData.DataSourceBusinessInfo;
            // The check targets the form of the scheme's data source business info, for the
            // current user.
            BusinessObject obj = new BusinessObject()
            {
                Id = dataSourceBusinessModel.GetForm().Id,
                pkId = "",
                PermissionControl = dataSourceBusinessModel.GetForm().SupportPermissionControl,
                SubSystemId = "",
                UserId = this.Context.UserId
            };
            var result = ServiceHelper.GetService<IPermissionService>().FuncPermissionAuth(this.Context, obj, strPermissionItemId);
            // PermissionAuth false means the business object has no permission control, so access
            // is allowed; access is denied only when the check runs and fails.
            if (result.PermissionAuth == false)
            {
                return true;  //业务对象未启用权限控制则不进行权限控制
            }
            if (result.Passed == false)
            {
             return false;    //业务对象权限启用进行权限控制，当前用户无权限
            }
            return true;
        }
          
        protected List<WarnMessageDataKeyValueItem> CreateWarnMessageDataKeyValueItems(string jsoin)
        {
            List<WarnMessageDataKeyValueItem> result = new List<WarnMessageDataKeyValueItem>();
            return result;
        }

        /// <summary>
        /// Maps each query row to a WarnInsideMessage. Null or empty input returns null rather than
        /// an empty list, which Process(ids) reports as a missing message.
        /// </summary>
        private List<WarnInsideMessage> GetMessageListFormDataCollection(DynamicObjectCollection objs)
        {
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            List<WarnInsideMessage> result = new List<WarnInsideMessage>();
            foreach (DynamicObject obj in objs)
            {
                WarnInsideMessage message = new WarnInsideMessage();
                message.KeyValue = (string)obj["FKeyValue"];
                message.Id = (string)obj["FID"];
                // Any status other than the string "1", including null, counts as unprocessed.
                message.IsProcess = (string)obj["FProcessStatus"] == "1";
                message.Title = (string)obj["FTitle"];
                message.Content = (string)obj["FContent"];
                result.Add(message);
            }
            return result;
        }
	}
}
