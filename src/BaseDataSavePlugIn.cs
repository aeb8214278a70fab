/*
 * After a base-data save commits, decides whether the saved records need synchronous allocation
 * and, if so, starts it by one of several routes. AfterExecuteOperationTransaction goes on only if
 * the form has both create-org and use-org fields and at least one saved record has equal values
 * in them. The route is then chosen in this order: rows written by InsertDelayTable when the
 * platform parameter SyncAllocateDelay is on, an inline update when the Synchronous option is
 * true, a direct allocation call when ComputeSiteAvailable reports the compute site reachable, and
 * otherwise a queued background task.
 */
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceFacade.KDServiceClient.ScheduleService;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{

	/// <summary>
	/// 基础资料通用保存插件：保存后同步分配
	/// </summary>
	[Description("基础资料通用保存校验插件")]
	public class BaseDataSavePlugIn : AbstractOperationServicePlugIn
	{

		/// <summary>
		/// 结束操作事务后事件
		/// </summary>
		/// <param name="e">事件参数</param>
		public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
		{
			// Every exception on the allocation path is logged and swallowed, so a failed sync
			// does not fail the committed save, and the base handler still runs afterwards.
			try
			{
				Form form = this.BusinessInfo.GetForm();
				if (form == null)
				{
					return;
				}
				// Only forms that define both organisation fields are handled; any other form
				// returns at once.
				if (form.CreateOrgFieldKey == null || form.UseOrgFieldKey == null)
				{
					return;
				}
				var createOrg = form.CreateOrgFieldKey;
				var useOrg = form.UseOrgFieldKey;
				var createOrgProperty = this.BusinessInfo.GetField(createOrg).PropertyName;
				var useOrgProperty = this.BusinessInfo.GetField(useOrg).PropertyName;
				//分配或非分配
				Boolean handle = false;

				// One record whose create org equals its use org is enough, and the loop stops at
				// the first match; a record missing either property, or holding a null in it,
				// never matches.
				foreach (DynamicObject dataEntity in e.DataEntitys)
				{
					Boolean same = DynamicObjectUtils.Contains(dataEntity, createOrgProperty) && DynamicObjectUtils.Contains(dataEntity, useOrgProperty);
					if (same)
					{
						var createOrgValue = dataEntity[createOrgProperty];
						var useOrgValue = dataEntity[useOrgProperty];
						if (createOrgValue != null && useOrgValue != null && createOrgValue.Equals(useOrgValue))
						{
							handle = true;
							break;
						}
					}
				}
				if (!handle)
				{
					return;
				}
				Boolean selected = false;
				// A true SyncSelected option skips the whole sync; an absent or false value
				// continues.
				if (this.Option.TryGetVariableValue<Boolean>("SyncSelected", out selected))
				{
					if (selected)
					{
						return;
					}
				}
				var service = ServiceHelper.GetService<IOrganizationService>();
				var pks = e.DataEntitys.Select(t => t["Id"].ToString()).ToArray();
				SystemParameterService pfService = new SystemParameterService();
				DynamicObject result = pfService.Load(Context, 0L, 0L, "BOS_PlatformConfig", 0, true);
				if (DynamicObjectUtils.Contains(result, "SyncAllocateDelay") && ObjectUtils.Object2Bool(result["SyncAllocateDelay"]))
				{
					// Deferral writes every saved id, not only the records that matched, and skips
					// all later routes.
					this.InsertDelayTable(form.Id, pks);
					return;
				}

				//获取符合条件的基础资料内码，如果全都不符合条件，则不用发布了
				HashSet<string> delayIds = service.GetSyncAllocateData(Context, pks, this.BusinessInfo.GetForm().Id);
				//仅当需要同步分配时，调用同步分配；
				if (delayIds.Count == 0)
				{
					return;
				}
				string[] entityIds = delayIds.ToArray();
				Boolean isSync = false;
				// A true Synchronous option updates the allocation table inline on this thread,
				// stamped with the current time, and skips the compute-site check.
				if (this.Option.TryGetVariableValue<Boolean>("Synchronous", out isSync))
				{
					if (isSync)
					{
						SyncAllocateInfo sync=new SyncAllocateInfo();
						sync.UpdateAllocateTable(entityIds,this.BusinessInfo.	GetForm().Id,Context, System.DateTime.Now);
						return;
					}
				}
				//计算节点可用时直接同步分配；否则，后台更新待分配状态
				if (ComputeSiteAvailable())
				{
					// Destination ids are fetched so that cached copies of both the eligible
					// sources and their targets are cleared before SyncAllocateInfos runs.
					var targetSyncIds = service.GetSyncAllocateDestIds(Context, pks, this.BusinessInfo.GetForm().Id);
					//清除相关数据的缓存
					var dyType = this.BusinessInfo.GetDynamicObjectType();

					List<object> allObjs = new List<object>();
					foreach (string id in delayIds)
					{
						allObjs.Add(id);
					}
					foreach (string id in targetSyncIds)
					{
						allObjs.Add(id);
					}
					BusinessDataService businessDataService = new BusinessDataService();
					businessDataService.ClearCache(Context, dyType, allObjs);
					service.SyncAllocateInfos(Context, entityIds.ToArray(), ResManager.LoadKDString("同步分配状态", "002006000004389",SubSystemType.BD), this.BusinessInfo.GetForm().Id);
				}
				else
				{
					// With no reachable compute site, the same update as the Synchronous route is
					// queued to a worker; a failure there never reaches the caller and is only
					// logged.
					MainWorker.QuequeTask(this.Context, () =>
					{
						SyncAllocateInfo sync = new SyncAllocateInfo();
						sync.UpdateAllocateTable(entityIds, this.BusinessInfo.GetForm().Id, Context, System.DateTime.Now);
					}, taskResult =>
					{
						if (!taskResult.Success && taskResult.Exception!=null)
						{
							Logger.Error("BaseDataSave", ResManager.LoadKDString("基础资料同步异常", "002002030026749", SubSystemType.BD), taskResult.Exception);
						}

					});
				}

			}
			catch (System.Exception er)
			{
				Logger.Error("BAS", "同步分配数据", er);
			}
			base.AfterExecuteOperationTransaction(e);
		}

		/// <summary>
		/// 计算节点服务是否可用
		/// </summary>
		/// <returns></returns>
		private bool ComputeSiteAvailable()
		{
			// With no compute-site URL configured this returns false without a network call, and
			// any exception from the connectivity probe is logged and treated as unavailable.
			if (string.IsNullOrWhiteSpace(KDConfiguration.Current.ComputeSiteUrl))
			{
				return false;
			}
			PaaSScheduleServiceProxy proxy = new PaaSScheduleServiceProxy();
			proxy.HostURL = KDConfiguration.Current.ComputeSiteUrl;
			try
			{
				return proxy.IsRemoteServerConnect();
			}
			catch (System.Exception er)
			{
				Logger.Error("BAS", "同步分配数据", er);
				return false;

			}

		}

		//插入同步分配待同步表
		private void InsertDelayTable(string formId, string[] ids)
		{
			DBService service = new DBService();
			// One sequence value is reserved for each id, so index i pairs fids[i] with ids[i];
			// for example, three ids give three FIDs and three INSERTs, each with status "0".
			long[] fids = service.GetSequenceInt64(this.Context, "T_ORG_SYNCALLOCATEDELAY", ids.Count()).ToArray();
			List<SqlObject> sqls = new List<SqlObject>();

			for (int i = 0; i < fids.Count(); i++)
			{
				List<SqlParam> paras = new List<SqlParam>();
				paras.Add(new SqlParam("@FID", KDDbType.Int64, fids[i]));
				paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
				paras.Add(new SqlParam("@FBASEDATAID", KDDbType.AnsiString, ids[i]));
				paras.Add(new SqlParam("@FALLOCATORID", KDDbType.Int64, this.Context.UserId));
				paras.Add(new SqlParam("@FALLOCATEDATE", KDDbType.DateTime, System.DateTime.Now));
				paras.Add(new SqlParam("@FSTATUS", KDDbType.AnsiString, "0"));
				string sql = @"INSERT INTO T_ORG_SYNCALLOCATEDELAY(FID, FFORMID, FBASEDATAID, FALLOCATORID, FALLOCATEDATE,FSTATUS) 
                                    VALUES
                                    (@FID, @FFORMID, @FBASEDATAID, @FALLOCATORID, @FALLOCATEDATE, @FSTATUS);";
				sqls.Add(new SqlObject(sql, paras));
			}

			// All inserts run as a single batch inside one required transaction scope, so the rows
			// are written together.
			using (var scope = new KDTransactionScope(TransactionScopeOption.Required))
			{
				DBUtils.ExecuteBatch(this.Context, sqls);
				scope.Complete();
			}
		}


	}
}
