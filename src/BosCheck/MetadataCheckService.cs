/*
 * Runs metadata integrity checks as background tasks whose state lives in the T_BOS_CHECKTASK,
 * T_BOS_CHECKTASKENTRY and T_BOS_CHECKTASKDETAIL tables. BeginCheck writes a task header and one
 * entry row per matching check item, then hands DoCheck to the thread pool. DoCheck loads each
 * requested form's metadata, runs every instantiated check service over the forms that loaded, and
 * stores results and progress after each service. The static tasks dictionary maps task IDs to
 * cancellation sources so StopCheck can signal a running DoCheck, which removes its own entry when
 * it ends. GetTaskProgress and GetCheckResultDetail read the stored rows back, and AutoRepair
 * replays repairable detail rows through the same check classes and marks them repaired.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.BosCheck.MetadataCheck;
using Kingdee.BOS.App.Core.Validation;

using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Kingdee.BOS.Core.BosCheck.Dto;

namespace Kingdee.BOS.App.Core.BosCheck
{
	/// <summary>
	/// 元数据检测服务
	/// </summary>
	public class MetadataCheckService : IMetadataCheckService
	{
		/// <summary>
		/// 检测进行中的任务列表(key：任务ID，value：是否取消)
		/// </summary>
		private static readonly ConcurrentDictionary<string, CancellationTokenSource> tasks = new ConcurrentDictionary<string, CancellationTokenSource>();

		/// <summary>
		/// 开始检测元数据完整性和正确性
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="checkSettings">检测参数</param>
		/// <returns></returns>
		public ResponseDto BeginCheck(Context ctx, MetadataCheckSettings checkSettings)
		{
			// Declared outside the try so the ID can be filled in by CreateCheckTask; the catch
			// returns only the exception message, not this ID.
			var taskId = "";
			try
			{
				//创建检测任务
				taskId = this.CreateCheckTask(ctx, checkSettings);

				//启动检测任务
				var cts = new CancellationTokenSource();
				// The source is registered before the task is started, so a StopCheck issued right
				// after this call can already find it; the update delegate simply replaces any
				// existing value with the new source.
				tasks.AddOrUpdate(taskId, cts, (k, v) =>
				{
					return cts;
				});
				// Carries the caller's context, settings, ID and token into the worker; DoCheck
				// polls the token through IsCancellationRequested between objects and between
				// services.
				var checkTaskContext = new CheckTaskContext()
				{
					Context = ctx,
					CheckSettings = checkSettings,
					TaskId = taskId,
					Token = cts.Token,
				};
				// BeginCheck returns at once with the ID while the check runs on the thread pool;
				// because the token is also passed to StartNew, a cancel that lands before the
				// task is scheduled keeps DoCheck from running at all.
				Task.Factory.StartNew(() => {
					CultureInfoUtils.SetCurrentLanguage(ctx);//线程池执行上下文不能首先传递ctx，否则在后续操作中影响当前用户
					this.DoCheck(checkTaskContext);
				},cts.Token );
				//返回检测任务ID
				return new ResponseDto()
				{
					Msg = taskId
				};
			}
			catch (Exception ex)
			{

				// Any failure while creating or starting the task, including the
				// no-matching-check-items exception from CreateCheckTask, comes back as Code 1
				// with the exception text.
				return new ResponseDto()
				{
					Code = 1,
					Msg = ex.Message
				};

			}
		}

		/// <summary>
		/// 停止元数据检测
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="taskId">元数据检测任务ID</param>
		/// <returns></returns>
		public ResponseDto StopCheck(Context ctx, string taskId)
		{
			// Each early return sets its own Code: 1 for an empty ID, 2 for an unknown task, 3 for
			// an already cancelled task, 5 for a task no longer tracked in memory.
			var response = new ResponseDto();
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(taskId))
			{
				response.Code = 1;
				response.Msg = ResManager.LoadKDString("检测任务内码为空", "00215132030032159", SubSystemType.BOSBASE);
				return response;
			}
			// FSTATUS holds the enum's integer as a string, which is why the comparison below uses
			// the ToString of the cast value.
			var sql = "SELECT FSTATUS FROM T_BOS_CHECKTASK WHERE FID=@FID";
			var status = DBUtils.ExecuteScalar<string>(ctx, sql, "", new SqlParam[] { new SqlParam("@FID", KDDbType.String, taskId) });
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(status))
			{
				response.Code = 2;
				response.Msg = ResManager.LoadKDString("检测任务不存在", "00215132030032160", SubSystemType.BOSBASE);
				return response;
			}
			if (status == ((int)BosCheckInfo.BosCheckTaskStatus.Cancel).ToString())
			{
				response.Code = 3;
				response.Msg = ResManager.LoadKDString("检测任务已取消", "00215132030032161", SubSystemType.BOSBASE);
				return response;
			}

			// A task absent from the dictionary has either finished, since DoCheck removes its
			// entry in finally, or was started in another process, as the dictionary is static and
			// in-memory only.
			if (!tasks.ContainsKey(taskId))
			{
				response.Code = 5;
				response.Msg = ResManager.LoadKDString("检测任务已失效", "00215132030032162", SubSystemType.BOSBASE);
				return response;
			}

			CancellationTokenSource token;
			if (!tasks.TryRemove(taskId, out token))
			{
				response.Code = 5;
				response.Msg = ResManager.LoadKDString("检测任务已失效", "00215132030032162", SubSystemType.BOSBASE);
			}
			// Cancelling makes DoCheck stop at its next cancellation check; the status is also
			// written here so readers see Cancel right away, and DoCheck's finally writes Cancel
			// again when it exits.
			token.Cancel();
			this.UpdateCheckTaskStatus(ctx, taskId, BosCheckInfo.BosCheckTaskStatus.Cancel);
			return response;
		}

		/// <summary>
		/// 获取检测任务进度
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="taskId"></param>
		/// <param name="checkResultTypes">检测结果类型过滤</param>
		/// <returns></returns>
		public BosCheckResultResponseDto GetTaskProgress(Context ctx, string taskId, string[] checkResultTypes = null)
		{
			// Builds the response from two queries: the task header for status and progress, then
			// one row per task entry with its error count.
			var response = new BosCheckResultResponseDto();
			try
			{
				//检测任务状态、进度
				var sql = "SELECT FSTATUS,FPROGRESS FROM T_BOS_CHECKTASK WHERE FID=@FID";
				var sqlParams = new List<SqlParam>();
				sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
				var dataSet = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sql, sqlParams);
				if (dataSet != null && dataSet.Tables.Count > 0)
				{
					// Status and progress come from the first header row; only when the status is
					// Error is the stored FLOG text fetched as well.
					response.Status = (BosCheckInfo.BosCheckTaskStatus)Convert.ToInt32(dataSet.Tables[0].Rows[0]["FSTATUS"].ToString());
					response.Progress = Convert.ToInt32(dataSet.Tables[0].Rows[0]["FPROGRESS"].ToString());
					if(response.Status == BosCheckInfo.BosCheckTaskStatus.Error){
						sql = "SELECT FLOG FROM T_BOS_CHECKTASK WHERE FID=@FID";
						var log = DBUtils.ExecuteScalar<string>(ctx, sql, "", new SqlParam[] { new SqlParam("@FID", KDDbType.String, taskId) });
						// Long logs are cut to their first 10000 characters, e.g. a
						// 25000-character log returns characters 0 to 9999.
						if(log != null && log.Length > 10000){
							log = log.Substring(0, 10000);
						}
						response.Msg = log;
					}
				}

				//检测任务列表
				var sqlBuilder = new StringBuilder();
				// ERRORCOUNT is a correlated count of detail rows whose result type is above 1;
				// the LEFT JOIN keeps an item listed with an empty name when it has no translation
				// for the user's locale.
				sqlBuilder.Append(@"SELECT a.FID AS TASKID,a.FENTRYID,a.FCHECKRESULTTYPE,b.FID,b.FCHECKTYPE,b.FPRIORITY,c.FNAME,c.FDESC
                        ,(SELECT COUNT(*) FROM T_BOS_CHECKTASKDETAIL WHERE FENTRYID=a.FENTRYID AND FCHECKRESULTTYPE>1) AS ERRORCOUNT
                        FROM T_BOS_CHECKTASKENTRY a
                        JOIN T_BOS_CHECKITEM b ON a.FCHECKITEMID=b.FID
                        LEFT JOIN T_BOS_CHECKITEM_L c ON b.FID=c.FID AND c.FLOCALEID=@FLOCALEID
                        WHERE a.FID=@FID");
				if (!ListUtils.IsEmpty(checkResultTypes))
				{
					// Filter values are inlined in quotes with single quotes doubled and null
					// turned into an empty string, e.g. O'x becomes 'O''x'.
					sqlBuilder.Append($" AND a.FCHECKRESULTTYPE IN ({string.Join(",", checkResultTypes.Select(o => "'" + (o ?? "").Replace("'", "''") + "'"))})");
				}
				// FSEQ is the order assigned in CreateCheckTask, so entries come back in the order
				// the check items were selected.
				sqlBuilder.Append(" ORDER BY a.FSEQ");
				sqlParams = new List<SqlParam>();
				sqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));
				sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
				dataSet = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sqlBuilder.ToString(), sqlParams);
				if (dataSet != null && dataSet.Tables.Count > 0)
				{
					foreach (DataRow dr in dataSet.Tables[0].Rows)
					{
						response.TaskEntrys.Add(new BosCheckResultResponseDto.BosCheckTaskEntry()
						{
							Id = dr["FID"].ToString(),
							Name = dr["FNAME"].ToString(),
							Desc = dr["FDESC"].ToString(),
							CheckType = (BosCheckInfo.BosCheckType)Convert.ToInt32(dr["FCHECKTYPE"].ToString()),
							Priority = (BosCheckInfo.BosCheckPriority)Convert.ToInt32(dr["FPRIORITY"].ToString()),
							CheckResultType = (BosCheckInfo.BosCheckResultType)Convert.ToInt32(dr["FCHECKRESULTTYPE"].ToString()),
							ErrorCount = Convert.ToInt32(dr["ERRORCOUNT"].ToString()),
							TaskId = dr["TASKID"].ToString(),
							TaskEntryId = dr["FENTRYID"].ToString(),
						});
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception becomes Code 1 with its message; entries already added before the
				// failure stay in the response.
				response.Code = 1;
				response.Msg = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// 获取检测结果详细的集合列表
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="taskId">检测任务ID</param>
		/// <param name="taskEntryId">检测任务分录ID（为空则列出所有的检测结果）</param>
		/// <param name="checkResultTypes">检测结果过滤（为空则列出所有的检测结果）</param>
		/// <returns></returns>
		public BosCheckResultDetailResponseDto GetCheckResultDetail(Context ctx, string taskId, string taskEntryId = "", string[] checkResultTypes = null)
		{
			// Returns one row per detail result of the task, optionally narrowed to one entry and
			// to given result types.
			var response = new BosCheckResultDetailResponseDto();
			try
			{
				var sqlBuilder = new StringBuilder();
				// Check item names come from the localized item table and object names from the
				// localized object type table, both keyed by the user's LCID; LEFT JOINs keep rows
				// whose names are missing.
				sqlBuilder.Append(@"SELECT a.FENTRYID,c.FCHECKTYPE,d.FNAME AS FCHECKITEMNAME,d.FDESC AS FCHECKITEMDESC
,b.FDETAILID,b.FCHECKOBJECT,b.FCHECKSUBITEMCODE,b.FCHECKSUBITEMNAME,b.FCHECKRESULTTYPE,b.FSUPPORTREPAIR,b.FISREPAIRED,b.FMESSAGE,b.FSEQ
,e.FNAME AS FCHECKOBJECTNAME
FROM T_BOS_CHECKTASKENTRY a
JOIN T_BOS_CHECKTASKDETAIL b ON a.FENTRYID=b.FENTRYID
JOIN T_BOS_CHECKITEM c ON a.FCHECKITEMID=c.FID
LEFT JOIN T_BOS_CHECKITEM_L d ON a.FCHECKITEMID=d.FID AND d.FLOCALEID=@FLOCALEID
LEFT JOIN T_META_OBJECTTYPE_L e ON b.FCHECKOBJECT=e.FID AND e.FLOCALEID=@FLOCALEID
WHERE a.FID=@FID");
				var sqlParams = new List<SqlParam>();
				sqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));
				sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
				// A blank taskEntryId leaves the entry filter off, so details of all entries are
				// listed.
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(taskEntryId))
				{
					sqlBuilder.Append(" AND a.FENTRYID=@FENTRYID");
					sqlParams.Add(new SqlParam("@FENTRYID", KDDbType.String, taskEntryId));
				}
				if (!ListUtils.IsEmpty(checkResultTypes))
				{
					// Same quoting as in GetTaskProgress: each value is wrapped in quotes with
					// single quotes doubled.
					sqlBuilder.Append($" AND b.FCHECKRESULTTYPE IN ({string.Join(",", checkResultTypes.Select(o => "'" + (o ?? "").Replace("'", "''") + "'"))})");
				}
				// Sorted by entry order and then by the detail sequence written in
				// SaveCheckResult.
				sqlBuilder.Append(" ORDER BY a.FSEQ,b.FSEQ");

				var dataSet = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sqlBuilder.ToString(), sqlParams);
				if (dataSet != null && dataSet.Tables.Count > 0)
				{
					foreach (DataRow dr in dataSet.Tables[0].Rows)
					{
						response.TaskDetails.Add(new BosCheckResultDetailResponseDto.BosCheckTaskDetail()
						{
							EntryId = dr["FENTRYID"].ToString(),
							CheckType = (BosCheckInfo.BosCheckType)Convert.ToInt32(dr["FCHECKTYPE"].ToString()),
							CheckItemName = dr["FCHECKITEMNAME"].ToString(),
							CheckItemDesc = dr["FCHECKITEMDESC"].ToString(),
							DetailId = dr["FDETAILID"].ToString(),
							CheckObject = dr["FCHECKOBJECT"].ToString(),
							CheckSubItemCode = dr["FCHECKSUBITEMCODE"].ToString(),
							CheckSubItemName = dr["FCHECKSUBITEMNAME"].ToString(),
							CheckResultType = (BosCheckInfo.BosCheckResultType)Convert.ToInt32(dr["FCHECKRESULTTYPE"].ToString()),
							SupportRepair = Convert.ToBoolean(Convert.ToInt32(dr["FSUPPORTREPAIR"])) && !Convert.ToBoolean(Convert.ToInt32(dr["FISREPAIRED"])),
							Message = dr["FMESSAGE"].ToString(),
							Seq = Convert.ToInt32(dr["FSEQ"].ToString()),
							CheckObjectName = $"{dr["FCHECKOBJECTNAME"]}({dr["FCHECKOBJECT"]})"
						});
					}
				}

			}
			catch (Exception ex)
			{
				response.Code = 1;
				response.Msg = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// 自动修复检测结果
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="taskId">检测任务ID</param>
		/// <param name="taskDetailIds"></param>
		/// <returns></returns>
		public AutoRepairResponseDto AutoRepair(Context ctx, string taskId, string[] taskDetailIds = null)
		{
			// ExecuteScalar falls back to 0 when no row matches, so any value other than 1 means
			// the task ID is unknown.
			var response = new AutoRepairResponseDto();
			//验证检测任务ID是否有效
			if (DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM T_BOS_CHECKTASK WHERE FID=@FID", 0, new SqlParam[] { new SqlParam("@FID", KDDbType.String, taskId) }) != 1)
			{
				response.Code = 1;
				response.Msg = ResManager.LoadKDString("检测任务不存在，请尝试重新启动检测！", "00215132030032163", SubSystemType.BOSBASE);
				return response;
			}

			//获取所有需自动修复的检测结果集合
			var needReapirItemList = this.GetToBeReapirItemList(ctx, taskId, taskDetailIds);
			// Code 2 tells the caller nothing repairable was found, either for the whole task or
			// for the given detail IDs.
			if (needReapirItemList.Count == 0)
			{
				response.Code = 2;
				response.Msg = ResManager.LoadKDString("检测结果中不包含可修复项，无需修复。", "00215132030032164", SubSystemType.BOSBASE);
				return response;
			}
			// Only Context and TaskId are set here; a repair has no check settings and no
			// cancellation token.
			var taskCtx = new CheckTaskContext()
			{
				Context = ctx,
				TaskId = taskId,
			};
			var checkItemList = this.GetCheckServices(taskCtx);


			//更新结果集状态
			var metaXmlReader = new MetadataXmlReader(ctx);
			var errorMsg = new StringBuilder();
			// The list is consumed from its head and every pass removes at least that head in
			// finally, so the loop ends. Example: three rows for item A on object X and one for A
			// on Y take two passes for a non-plugin service, the first repairing the three X rows
			// together.
			while (needReapirItemList.Count > 0)
			{
				var needReapirItem = needReapirItemList[0];

				try
				{
					// A continue inside the try still runs the finally, so a skipped row is
					// removed and not retried.
					var checkService = checkItemList.FirstOrDefault(o => o.CheckItem.Id == needReapirItem.CheckItemId);
					if (checkService == null)
						continue;
					// Rows whose object cannot be loaded are skipped and not counted in
					// RepairedCount.
					var formMetadata = (FormMetadata)metaXmlReader.Load(needReapirItem.CheckObject, false, true, false, 0, false);
					if (formMetadata == null)
						continue;
					// Plugin-style rows each name their own plugin class, so every row is repaired
					// on its own with a fresh plugin instance.
					if (checkService is MetadataCheckPlugInBosCheck)
					{
						//功能检测插件类型
						if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(needReapirItem.CheckPlugInName))
							continue;
						var type = TypesContainer.GetOrRegister(needReapirItem.CheckPlugInName);
						if (type == null)
							continue;
						var checkPlugInInstance = Activator.CreateInstance(type) as AbstractMetadataBosCheckPlugIn;
						if (checkPlugInInstance == null)
							continue;
						checkPlugInInstance.CheckedObjects = new List<FormMetadata>() { formMetadata };
						checkPlugInInstance.ToBeRepairedCheckResults = new List<BosCheckResult>() { new BosCheckResult()
						{
							CheckSubItemCode=needReapirItem.CheckSubItemCode,
							RepairParameters=needReapirItem.RepairParameters
						}};
						checkPlugInInstance.Repair();
						// A non-empty ErrorLog leaves the row unmarked, so it stays repairable in
						// a later call; the log text is gathered for the final error entry.
						if (checkPlugInInstance.ErrorLog != null && checkPlugInInstance.ErrorLog.Length > 0)
						{
							errorMsg.Append(checkPlugInInstance.ErrorLog);
						}
						else
						{
							this.UpdateCheckItemRepairStatus(ctx, new string[] { needReapirItem.DetailId });
						}
						
					}
					else
					{
						//非功能检测插件类型
						var sameTaskdetails = needReapirItemList.FindAll(o => o.CheckItemId == needReapirItem.CheckItemId && o.CheckObject == needReapirItem.CheckObject);
						// Rows of the same item and object are taken off the list before Repair
						// runs, so a failing repair does not retry them in later passes.
						needReapirItemList.RemoveAll(o => o.CheckItemId == needReapirItem.CheckItemId && o.CheckObject == needReapirItem.CheckObject);
						checkService.CheckedObjects = new List<FormMetadata>() { formMetadata };
						checkService.ToBeRepairedCheckResults = sameTaskdetails.Select(o => new BosCheckResult()
						{
							CheckSubItemCode = o.CheckSubItemCode,
							RepairParameters = o.RepairParameters
						}).ToList();
						checkService.Repair();
						if (checkService.ErrorLog != null && checkService.ErrorLog.Length > 0)
						{
							errorMsg.Append(checkService.ErrorLog);
						}
						else
						{
							this.UpdateCheckItemRepairStatus(ctx, sameTaskdetails.Select(o => o.DetailId).ToArray());
						}
					}
					// Counts one per pass that reaches here, so a grouped non-plugin repair adds 1
					// whatever its row count, and a pass with a non-empty ErrorLog is counted too.
					response.RepairedCount += 1;
				}
				catch (Exception ex)
				{
					// An exception ends only this pass; its message is gathered and the loop goes
					// on with the next row.
					errorMsg.Append(ex.Message).AppendLine();
				}
				finally
				{
					if (needReapirItemList.Contains(needReapirItem))
					{
						needReapirItemList.Remove(needReapirItem);
					}
				}
			}
			if (errorMsg.Length > 0)
			{
				// Gathered errors go only to the log; the response carries no message about them.
				Logger.Error("MetadataCheckService.AutoRepair", errorMsg.ToString(), null);
			}
			return response;
		}

		/// <summary>
		/// 执行检测
		/// </summary>
		/// <param name="ctx">任务上下文信息</param>
		private void DoCheck(CheckTaskContext ctx)
		{
			// Error text from every stage collects here; in finally, any text at all turns the
			// final status into Error.
			var errorMsg = new StringBuilder();
			try
			{
				//更新任务状态为进行中
				this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Doing);

				//加载所有可用的检测实例
				var checkItemList = this.GetCheckServices(ctx);
				// Metadata is loaded first so the check services work on the same loaded forms.
				var metaXmlReader = new MetadataXmlReader(ctx.Context);
				var loadedFormMetadataList = new List<FormMetadata>();
				//首先执行元数据加载检测
				var loadCheckItem = checkItemList.FirstOrDefault(o => o.CheckItem.Id == "MetadataLoadCheck");
				// Keys are the form IDs passed to Load; values appear only in the messages.
				foreach (var item in ctx.CheckSettings.ObjectList)
				{
					try
					{
						//检查是否已取消
						if (ctx.IsCancellationRequested())
						{
							// Returning here still runs finally, which writes Cancel again and
							// drops the dictionary entry.
							this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Cancel);
							return;
						}
						var formMetadata = (FormMetadata)metaXmlReader.Load(item.Key, true, true, false, 0, false);
						if (formMetadata == null)
						{
							// A null load is turned into an exception so it takes the same failure
							// path as a throwing load.
							throw new Exception(ResManager.LoadKDString("未知异常", "00215132030032552", SubSystemType.BOSBASE));
						}
						loadedFormMetadataList.Add(formMetadata);
					}
					catch (Exception ex)
					{
						if (loadCheckItem != null)
						{
							var loadCheckResult = new BosCheckResult()
							{
								CheckObject = item.Key,
								CheckSubItemName = ResManager.LoadKDString("检查元数据是否可以正常加载", "00215132030032553", SubSystemType.BOSBASE)
							};
							loadCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
							// The message embeds the form's name and ID, the exception message and
							// the serialized exception.
							loadCheckResult.CheckResult = string.Format(ResManager.LoadKDString("业务对象【{0}({1})】无法正常加载元数据，与该业务对象相关的所有功能都将无法正常使用，请及时修复，错误消息：\r\n{2}\r\n堆栈：{3}", "00215132030032555", SubSystemType.BOSBASE), item.Value, item.Key, ex.Message, JsonConvert.SerializeObject(ex));
							loadCheckItem.AddCheckResult(loadCheckResult);
						}
						else
						{
							errorMsg.Append(string.Format("业务对象【{0}({1})】无法正常加载元数据:{2}", item.Value, item.Key, JsonConvert.SerializeObject(ex)));
						}
					}
				}
				// Marks the move from loading to running the check services.
				this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Checking);


				//非加载类检测实例均使用所有可正常加载的业务对象进行检测
				var doCheckCount = 0;
				// Every service, the load check included, receives the same list, so forms that
				// failed to load are left out of all checks.
				foreach (var checkService in checkItemList)
				{
					try
					{
						//检查是否已取消
						if (ctx.IsCancellationRequested())
						{
							this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Cancel);
							return;
						}
						doCheckCount++;
						checkService.CheckedObjects = loadedFormMetadataList;
						checkService.Check();
						// Progress uses integer division, e.g. with three services it goes 33, 66,
						// then 100.
						this.SaveCheckResult(ctx, checkService, checkService.CheckResults, doCheckCount * 100 / checkItemList.Count);
						if (checkService.ErrorLog != null)
						{
							errorMsg.Append(checkService.ErrorLog);
						}
					}
					catch (Exception ex)
					{
						// A failing service is recorded by its item ID and the remaining services
						// still run.
						errorMsg.Append(string.Format("[{0}]检测异常:{1}", checkService.CheckItem.Id, JsonConvert.SerializeObject(ex)));
					}
				}
			}
			catch (Exception ex)
			{
				errorMsg.Append(string.Format("检测异常:{0}", JsonConvert.SerializeObject(ex)));
			}
			finally
			{
				// A cancelled task stays Cancel; otherwise the final status depends only on whether any error text was gathered.
				if (ctx.IsCancellationRequested())
				{
					this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Cancel);
				}
				else if (errorMsg.Length == 0)
				{
					this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Done);
				}
				else
				{
					this.UpdateCheckTaskStatus(ctx.Context, ctx.TaskId, BosCheckInfo.BosCheckTaskStatus.Error, errorMsg.ToString());
				}
				CancellationTokenSource token;
				// Frees the in-memory entry, so a later StopCheck for this ID answers Code 5.
				tasks.TryRemove(ctx.TaskId, out token);
			}

		}

		/// <summary>
		/// 创建检测任务
		/// </summary>
		/// <param name="checkSettings">检测参数</param>
		/// <returns></returns>
		private string CreateCheckTask(Context ctx, MetadataCheckSettings checkSettings)
		{

			//获取符合条件的元数据检测项
			var sql = $"SELECT FID FROM T_BOS_CHECKITEM WHERE FCHECKDOMAIN='{(int)BosCheckInfo.BosCheckDomain.Metadata}'";
			// Empty type or priority lists add no filter; otherwise the enum integers are inlined,
			// e.g. types 1 and 3 give FCHECKTYPE IN ('1','3').
			if (!ListUtils.IsEmpty(checkSettings.CheckTypeList))
			{
				sql += $" AND FCHECKTYPE IN ({string.Join(",", checkSettings.CheckTypeList.Select(o => $"'{(int)o}'"))})";
			}
			if (!ListUtils.IsEmpty(checkSettings.PriorityList))
			{

				sql += $" AND FPRIORITY IN ({string.Join(",", checkSettings.PriorityList.Select(o => $"'{(int)o}'"))})";
			}
			var checkItemIdList = new List<string>();
			using (var reader = DBUtils.ExecuteReader(ctx, sql))
			{
				while (reader.Read())
				{
					checkItemIdList.Add(DBReaderUtils.GetValue<string>(reader, "FID"));
				}
			}
			// The KDException reaches BeginCheck's catch and is returned as Code 1 with this
			// message.
			if (ListUtils.IsEmpty(checkItemIdList))
			{
				//找不到合适的检测项
				throw new KDException("######", ResManager.LoadKDString("找不到合适的检测项", "00215132030032012", SubSystemType.BOSBASE));
			}
			var sqlList = new List<SqlObject>();
			// Each task gets a new GUID, starts in Waiting, and stores its settings as JSON for
			// later reading.
			var taskId = Guid.NewGuid().ToString();
			var checkSettingStr = JsonConvert.SerializeObject(checkSettings);
			sql = "INSERT INTO T_BOS_CHECKTASK (FID,FCHECKDOMAIN,FSTATUS,FCHECKSETTINGS,FCREATORID) VALUES (@FID,@FCHECKDOMAIN,@FSTATUS,@FCHECKSETTINGS,@FCREATORID)";
			var sqlParams = new List<SqlParam>();
			sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
			sqlParams.Add(new SqlParam("@FCHECKDOMAIN", KDDbType.String, ((int)BosCheckInfo.BosCheckDomain.Metadata).ToString()));
			sqlParams.Add(new SqlParam("@FSTATUS", KDDbType.String, ((int)BosCheckInfo.BosCheckTaskStatus.Waiting).ToString()));
			sqlParams.Add(new SqlParam("@FCHECKSETTINGS", KDDbType.StringUnicode, checkSettingStr));
			sqlParams.Add(new SqlParam("@FCREATORID", KDDbType.Int64, ctx.UserId));
			sqlList.Add(new SqlObject(sql, sqlParams));
			sql = "INSERT INTO T_BOS_CHECKTASKENTRY (FID,FCHECKITEMID,FSEQ) VALUES (@FID,@FCHECKITEMID,@FSEQ)";

			// FSEQ starts at 1 and follows the row order of the query above; readers sort entries
			// by it.
			int seq = 0;
			foreach (var checkItemId in checkItemIdList)
			{
				sqlParams = new List<SqlParam>();
				sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
				sqlParams.Add(new SqlParam("@FCHECKITEMID", KDDbType.String, checkItemId));
				sqlParams.Add(new SqlParam("@FSEQ", KDDbType.Int32, ++seq));

				sqlList.Add(new SqlObject(sql, sqlParams));
			}
			// The header and all entry rows are written in one transaction, so a failure leaves
			// none of them.
			using (var tran=new KDTransactionScope(TransactionScopeOption.Required))
			{
				DBUtils.ExecuteBatch(ctx, sqlList);
				tran.Complete();
			}
			return taskId;
		}


		/// <summary>
		/// 截取字符串
		/// </summary>
		/// <param name="str"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		private string SubStr(string str, int len)
		{
			// Null or whitespace input is returned as is; otherwise the string is cut to len, e.g.
			// 80 characters with len 50 keep the first 50.
			if (string.IsNullOrWhiteSpace(str))
			{
				return str;
			}
			if (str.Length <= len)
			{
				return str;
			}
			return str.Substring(0, len);
		}

		/// <summary>
		/// 获取待执行的检测服务
		/// </summary>
		/// <param name="ctx">任务上下文信息</param>
		/// <returns></returns>
		private List<AbstractMetadataBosCheck> GetCheckServices(CheckTaskContext ctx)
		{

			// Builds one check instance per task entry, in entry order; rows whose class cannot be
			// resolved or created are skipped, so the list may be shorter than the entries.
			var services = new List<AbstractMetadataBosCheck>();
			// This JOIN to the localized table is inner, so a check item with no row for the
			// user's locale gets no instance, unlike the LEFT JOIN used in GetTaskProgress.
			var sql = $@"SELECT a.FID AS TASKID,a.FENTRYID,b.FID,b.FCLASSNAME,b.FPARAMETERS,b.FCHECKTYPE,b.FPRIORITY,c.FNAME,c.FDESC
                        FROM T_BOS_CHECKTASKENTRY a
                        JOIN T_BOS_CHECKITEM b ON a.FCHECKITEMID=b.FID
                        JOIN T_BOS_CHECKITEM_L c ON b.FID=c.FID AND c.FLOCALEID=@FLOCALEID
                        WHERE a.FID=@FID
                        ORDER BY a.FSEQ";
			var sqlParams = new List<SqlParam>();
			sqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.Context.UserLocale.LCID));
			sqlParams.Add(new SqlParam("@FID", KDDbType.String, ctx.TaskId));
			var dataSet = DBUtils.ExecuteDataSet(ctx.Context, CommandType.Text, sql, sqlParams);
			// Reads the first table directly without a null or count check.
			foreach (DataRow dr in dataSet.Tables[0].Rows)
			{
				var className = dr["FCLASSNAME"].ToString();
				try
				{
					// A missing type is logged and skipped; a type that is not an
					// AbstractMetadataBosCheck is skipped without a log entry.
					var type = TypesContainer.GetOrRegister(className);
					if (type == null)
					{
						Logger.Error("MetadataCheckService.GetCheckServices", $"类型[{className}]不存在", null);
						continue;
					}
					var instance = Activator.CreateInstance(type) as AbstractMetadataBosCheck;
					if (instance == null)
						continue;
					// TaskEntryId set here is what SaveCheckResult later uses to key the entry and
					// detail rows.
					instance.CheckItem = new BosCheckInfo()
					{
						Id = dr["FID"].ToString(),
						ClassName = dr["FCLASSNAME"].ToString(),
						Parameters = dr["FPARAMETERS"].ToString(),
						Name = dr["FNAME"].ToString(),
						Desc = dr["FDESC"].ToString(),
						CheckType = (BosCheckInfo.BosCheckType)Convert.ToInt32(dr["FCHECKTYPE"]),
						Priority = (BosCheckInfo.BosCheckPriority)Convert.ToInt32(dr["FPRIORITY"].ToString()),
						TaskId = dr["TASKID"].ToString(),
						TaskEntryId = dr["FENTRYID"].ToString(),
					};
					instance.SetContext(ctx);
					services.Add(instance);
				}
				catch (Exception ex)
				{
					// One failing class is logged with its exception and the remaining classes are
					// still created.
					Kingdee.BOS.Log.Logger.Error("MetadataCheckService.GetCheckServices", $"类型[{className}]实例创建异常:{ex.Message}", ex);
				}
			}
			return services;
		}
		#region 数据库操作

		/// <summary>
		/// 更新检测任务状态
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="taskId">任务ID</param>
		/// <param name="status">任务状态</param>
		/// <param name="log"></param>
		/// <returns></returns>
		private bool UpdateCheckTaskStatus(Context ctx, string taskId, BosCheckInfo.BosCheckTaskStatus status, string log = "")
		{
			// The status is stored as the enum's integer in string form, the same form StopCheck
			// and GetTaskProgress read back.
			var sql = "UPDATE T_BOS_CHECKTASK SET FSTATUS=@FSTATUS WHERE FID=@FID";
			var sqlParams = new List<SqlParam>();
			sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
			sqlParams.Add(new SqlParam("@FSTATUS", KDDbType.String, ((int)status).ToString()));
			// True only when a header row with this ID was updated.
			var result = DBUtils.Execute(ctx, sql, sqlParams) > 0;
			// The log is written only after a successful status update and only when it is not
			// blank; a failure writing it is logged and does not change the returned result.
			if (result && !string.IsNullOrWhiteSpace(log))
			{
				try
				{
					sql = "UPDATE T_BOS_CHECKTASK SET FLOG=@FLOG WHERE FID=@FID";
					sqlParams = new List<SqlParam>();
					sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));
					sqlParams.Add(new SqlParam("@FLOG", KDDbType.StringUnicode, log));
					DBUtils.Execute(ctx, sql, sqlParams);
				}
				catch (Exception ex)
				{
					Logger.Error("MetadataCheckService.UpdateCheckTaskStatus", $"更新任务状态异常:{ex.Message}\r\n{log}", ex);
				}

			}
			return result;
		}

		/// <summary>
		/// 保存元数据检测结果
		/// </summary>
		/// <param name="ctx">任务上下文</param>
		/// <param name="checkService">检查项实例</param>
		/// <param name="checkResults">检测结果</param>
		/// <param name="progress">总进度（所有检测项均已执行完成时，进度为100%）</param>
		/// <returns></returns>
		private bool SaveCheckResult(CheckTaskContext ctx, AbstractMetadataBosCheck checkService, List<BosCheckResult> checkResults, int progress = 0)
		{
			// Gathers the progress update, the entry result update and the detail inserts into one
			// batch.
			var sqlList = new List<SqlObject>();
			// A progress of 0 leaves FPROGRESS untouched.
			if (progress > 0)
			{
				//修改任务进度
				var sql = "UPDATE T_BOS_CHECKTASK SET FPROGRESS=@FPROGRESS WHERE FID=@FID";
				var sqlParams = new List<SqlParam>();
				sqlParams.Add(new SqlParam("@FID", KDDbType.String, ctx.TaskId));
				sqlParams.Add(new SqlParam("@FPROGRESS", KDDbType.Int32, progress));
				sqlList.Add(new SqlObject(sql, sqlParams));
			}


			BosCheckInfo.BosCheckResultType checkEntryResultType;
			// The entry's result is the highest non-zero result type among the results, e.g. types
			// 0, 2 and 1 give 2; no results, or none above 0, give Success.
			if (checkResults.Count <= 0 || !checkResults.Any(x => x.CheckResultType > 0))
			{
				checkEntryResultType = BosCheckInfo.BosCheckResultType.Success;
			}
			else
			{
				checkEntryResultType = checkResults.Where(x => x.CheckResultType > 0).Max(o => o.CheckResultType);
			}
			var checkResultType = checkEntryResultType;

			//更新检测任务分录项的检测结果
			string sqlStr = "UPDATE T_BOS_CHECKTASKENTRY SET FCHECKRESULTTYPE=@FCHECKRESULTTYPE WHERE FENTRYID=@FENTRYID";
			var sqlPars = new List<SqlParam>();
			sqlPars.Add(new SqlParam("@FENTRYID", KDDbType.String, checkService.CheckItem.TaskEntryId));
			sqlPars.Add(new SqlParam("@FCHECKRESULTTYPE", KDDbType.String, ((int)checkResultType).ToString()));
			sqlList.Add(new SqlObject(sqlStr, sqlPars));


			int seq = 0;
			//保存检测结果
			foreach (var checkResult in checkResults)
			{
				sqlStr = @"INSERT INTO T_BOS_CHECKTASKDETAIL (FENTRYID,FSEQ,FCHECKOBJECT,FCHECKPLUGINNAME,FCHECKSUBITEMCODE,FCHECKSUBITEMNAME,FCHECKRESULTTYPE,FSUPPORTREPAIR,FREPAIRPARAMETERS,FMESSAGE) VALUES (@FENTRYID,@FSEQ,@FCHECKOBJECT,@FCHECKPLUGINNAME,@FCHECKSUBITEMCODE,@FCHECKSUBITEMNAME,@FCHECKRESULTTYPE,@FSUPPORTREPAIR,@FREPAIRPARAMETERS,@FMESSAGE)";
				sqlPars = new List<SqlParam>();
				sqlPars.Add(new SqlParam("@FENTRYID", KDDbType.String, checkService.CheckItem.TaskEntryId));
				sqlPars.Add(new SqlParam("@FSEQ", KDDbType.Int32, ++seq));
				// Text fields are cut to 50, 200 or 2000 characters before insert; FMESSAGE is
				// stored untruncated.
				sqlPars.Add(new SqlParam("@FCHECKOBJECT", KDDbType.StringUnicode, SubStr(checkResult.CheckObject, 50)));
				sqlPars.Add(new SqlParam("@FCHECKPLUGINNAME", KDDbType.StringUnicode, SubStr(checkResult.CheckPlugInName, 200)));
				sqlPars.Add(new SqlParam("@FCHECKSUBITEMCODE", KDDbType.String, SubStr(checkResult.CheckSubItemCode, 50)));
				sqlPars.Add(new SqlParam("@FCHECKSUBITEMNAME", KDDbType.StringUnicode, SubStr(checkResult.CheckSubItemName, 200)));
				sqlPars.Add(new SqlParam("@FCHECKRESULTTYPE", KDDbType.String, ((int)checkResult.CheckResultType).ToString()));
				sqlPars.Add(new SqlParam("@FSUPPORTREPAIR", KDDbType.String, checkResult.SupportRepair ? "1" : "0"));
				sqlPars.Add(new SqlParam("@FREPAIRPARAMETERS", KDDbType.StringUnicode, SubStr(checkResult.RepairParameters, 2000)));
				sqlPars.Add(new SqlParam("@FMESSAGE", KDDbType.StringUnicode, checkResult.CheckResult));
				sqlList.Add(new SqlObject(sqlStr, sqlPars));
			}

			// All statements go in a single ExecuteBatch call; the method returns true whenever
			// that call does not throw.
			DBUtils.ExecuteBatch(ctx.Context, sqlList);

			return true;
		}


		/// <summary>
		/// 获取待修复的检测结果集合
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="taskId"></param>
		/// <param name="taskDetailIds"></param>
		/// <returns></returns>
		private List<BosCheckResultDetailResponseDto.BosCheckTaskDetail> GetToBeReapirItemList(Context ctx, string taskId, string[] taskDetailIds = null)
		{
			var toBeReapirList = new List<BosCheckResultDetailResponseDto.BosCheckTaskDetail>();
			var sqlBuilder = new StringBuilder();
			// Only details flagged FSUPPORTREPAIR '1' are read; FISREPAIRED is not filtered here,
			// so rows already repaired are included.
			sqlBuilder.Append(@"SELECT a.FCHECKITEMID
,b.FDETAILID,b.FCHECKOBJECT,b.FCHECKSUBITEMCODE,b.FCHECKPLUGINNAME,b.FREPAIRPARAMETERS
FROM T_BOS_CHECKTASKENTRY a
JOIN T_BOS_CHECKTASKDETAIL b ON a.FENTRYID=b.FENTRYID AND b.FSUPPORTREPAIR='1'");
			var sqlParams = new List<SqlParam>();
			sqlParams.Add(new SqlParam("@FID", KDDbType.String, taskId));

			if (!ListUtils.IsEmpty(taskDetailIds))
			{
				// One ID uses a parameter, 2 to 99 IDs are inlined as a quoted list, and 100 or
				// more are passed as a table-valued parameter joined on FID, e.g. 150 IDs take the
				// join path.
				if (taskDetailIds.Length == 1)
				{
					sqlBuilder.Append(" WHERE a.FID=@FID AND b.FDETAILID=@FDETAILID");
					sqlParams.Add(new SqlParam("@FDETAILID", KDDbType.String, taskDetailIds[0]));
				}
				else if (taskDetailIds.Length < 100)
				{
					sqlBuilder.Append($" WHERE a.FID=@FID AND b.FDETAILID IN ({string.Join(",", taskDetailIds.Select(o => "'" + (o ?? "").Replace("'", "''") + "'"))})");
				}
				else
				{
					sqlBuilder.Append($" JOIN {StringUtils.GetSqlWithCardinality(taskDetailIds.Length, "@FDETAILIDS", 2, true)} x ON b.FDETAILID=x.FID ");
					sqlBuilder.Append(" WHERE a.FID=@FID");
					sqlParams.Add(new SqlParam("@FDETAILIDS", KDDbType.udt_varchartable, taskDetailIds));
				}
			}
			else
			{
				sqlBuilder.Append(" WHERE a.FID=@FID");
			}
			// Repairs then run in entry order and, within an entry, in detail order.
			sqlBuilder.Append(" ORDER BY a.FSEQ,b.FSEQ");
			var dataSet = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sqlBuilder.ToString(), sqlParams);
			if (dataSet != null && dataSet.Tables.Count > 0)
			{
				foreach (DataRow dr in dataSet.Tables[0].Rows)
				{
					toBeReapirList.Add(new BosCheckResultDetailResponseDto.BosCheckTaskDetail
					{
						CheckItemId = dr["FCHECKITEMID"].ToString(),
						DetailId = dr["FDETAILID"].ToString(),
						CheckObject = dr["FCHECKOBJECT"].ToString(),
						CheckPlugInName = dr["FCHECKPLUGINNAME"].ToString(),
						CheckSubItemCode = dr["FCHECKSUBITEMCODE"].ToString(),
						RepairParameters = dr["FREPAIRPARAMETERS"].ToString(),
					});
				}
			}
			return toBeReapirList;
		}

		/// <summary>
		/// 更新检测项明细为【已修复】
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="detailIds"></param>
		/// <returns></returns>
		private bool UpdateCheckItemRepairStatus(Context ctx, string[] detailIds)
		{
			// One ID is updated through a parameter and several through an inlined quoted list; an
			// empty array runs no statement and returns false.
			if (detailIds.Length == 1)
			{
				var sqlStr = "UPDATE T_BOS_CHECKTASKDETAIL SET FISREPAIRED='1' WHERE FDETAILID=@FDETAILID";
				var sqlPars = new List<SqlParam>();
				sqlPars.Add(new SqlParam("@FDETAILID", KDDbType.String, detailIds[0]));
				return DBUtils.Execute(ctx, sqlStr, sqlPars) > 0;
			}
			else if (detailIds.Length > 1)
			{
				var sqlStr = $"UPDATE T_BOS_CHECKTASKDETAIL SET FISREPAIRED='1' WHERE FDETAILID IN ({string.Join(",", detailIds.Select(o => "'" + (o ?? "").Replace("'", "''") + "'"))})";
				return DBUtils.Execute(ctx, sqlStr) > 0;
			}
			return false;
		}
		#endregion
	}

}
