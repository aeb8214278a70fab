/*
 * Runs one business-monitoring schedule through a fixed pipeline. It builds a ParsingContext from
 * the monitored object's metadata, message setting, receivers and service plugins. It then
 * resolves message variables, builds the data filter, loads the monitored rows, turns them into
 * per-receiver message items and pushes them through several message channels, firing plugin
 * events between the stages. ParseExecute runs every stage, and ParseExecuteTest stops before
 * sending and only reports whether the per-user and total message counts fit the send rule's
 * limits. Failures travel as KDException whose code is usually an ExecuteStatus name, and both
 * entry points turn them into a WarnParseRunResult instead of rethrowing them. The WarnHelper
 * field is rebuilt inside context creation and read by later stages, so that step must always run
 * first.
 */
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Warn
{
	/// <summary>
	/// Every On* stage is virtual and receives the same ParsingContext, so an override can read
	/// whatever the earlier stages stored there; the two entry points call the stages in the same
	/// order up to the after-parse stage.
	/// </summary>
	public class WarnParserV3 : IWarnScheduleParser
	{
		/// <summary>
		/// Written by both SetTestUserIds and SetMessageSendUserIds, so the later call wins. When
		/// non-null, even if empty, OnCreateWarnMessage stops reporting a missing receiver setting,
		/// and GetAllWanrMessageReceviers adds one UserMember per id.
		/// </summary>
		private List<long> TestUserids;

		/// <summary>
		/// Replaced on every OnCreateParsingContext call with a helper for the current schedule. It
		/// is handed to each plugin, prepares the mobile message in OnBeforeParse, and its
		/// WarnDataKeyValueFieldNames seed the context's key-field list.
		/// </summary>
		protected WarnHelper WarnHelper;

		/// <summary>
		/// Copied into each WarnParseRunResult at the start of a run; it does not change how the
		/// stages behave.
		/// </summary>
		public WarnEnums.ExecuteType ExecuteType
		{
			get;
			private set;
		}

		public WarnParserV3(Kingdee.BOS.Context ctx)
		{
			this.Context = ctx;
		}

		/// <summary>
		/// Same field as SetMessageSendUserIds; pass null to go back to using only the configured
		/// receivers.
		/// </summary>
		public void SetTestUserIds(List<long> testUserids)
		{
			this.TestUserids = testUserids;
		}

		public Kingdee.BOS.Context Context
		{
			get;
			private set;
		}

		public void SetMessageSendUserIds(List<long> userids)
		{
			this.TestUserids = userids;
		}

		public void SetWarnExecuteType(WarnEnums.ExecuteType executeType)
		{
			this.ExecuteType = executeType;
		}

		/// <summary>
		/// Each stage runs only if the previous one returned, and IsSuccessful turns true only
		/// after the last one. A KDException from any stage is translated through
		/// ExceptionProcessor when a message exists; other exceptions get a generic status and
		/// text. The result is recorded in the finally block.
		/// </summary>
		public WarnParseRunResult ParseExecute(WarnSchedule warnSchedule)
		{
			WarnParseRunResult warnParseRunResult = new WarnParseRunResult();
			warnParseRunResult.IsSuccessful = false;
			warnParseRunResult.ExecuteType = this.ExecuteType;
			// Started before the context is built, so the measured time includes metadata and
			// setting loads; it is stopped in the finally block whatever happens.
			warnParseRunResult.TimeSpan.Start();
			// Set before anything can fail, so the name parameter is present on the result even
			// when context creation throws.
			warnParseRunResult.MessageParameters["W.FWARNNAME"] = warnSchedule.WarnName;
			WarnParserHelper.Debug("the warn id '{0}' is being parse.", new object[]
			{
				warnSchedule.WarnId
			});
			// Declared outside the try so the catch and finally blocks can tell how far the run
			// got: still null means OnCreateParsingContext threw, and in that case nothing is
			// recorded.
			ParsingContext parsingContext = null;
			try
			{
				parsingContext = this.OnCreateParsingContext(this.Context, warnSchedule);
				WarnParserHelper.Debug("the warn id '{0}'  CreateParsingContext.", new object[]
				{
					warnSchedule.WarnId
				});
				// The solution row was loaded during context creation; the as-cast leaves WarnName
				// null if the stored Name is not a LocaleValue.
				if (parsingContext.WarnSolutionDynamicData != null && parsingContext.WarnSolutionDynamicData.Contains("Name"))
				{
					warnParseRunResult.WarnName = (parsingContext.WarnSolutionDynamicData["Name"] as LocaleValue);
				}
				// Must precede the condition stage: it fills AllVariableFieldCollection, from
				// which InitializeWarnCondition picks the columns to select, and it reloads the
				// solution data.
				this.OnBeforeParse(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' BeforeParseWarnSchedule.", new object[]
				{
					warnSchedule.WarnId
				});
				// Builds the filter and the query or report parameters that LoadData consumes in
				// the next stage.
				this.OnParseWarnCondition(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' ParseWarnCondition.", new object[]
				{
					warnSchedule.WarnId
				});
				// Loads the monitored rows into the WarnMessage and lets plugins see them through
				// the ExcuteWarnParse event.
				this.OnPraseWarnMessage(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' WarnParseEvent.", new object[]
				{
					warnSchedule.WarnId
				});
				// Builds the message items. ParseCreateMessage can throw OutOfWarnNumber, NoData
				// or OutOfWarnMsgTotalNumber, and this stage itself throws NoReceiver or Cancel;
				// all of them end in the KDException branch.
				this.OnAfterParseWarn(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' AfterParseWarnSchedule.", new object[]
				{
					warnSchedule.WarnId
				});
				this.OnBeforeSendWarnMessage(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' BeforeSendWarnMessage.", new object[]
				{
					warnSchedule.WarnId
				});
				// Sends through the channels; an SMS failure or the disabled-sending check is
				// thrown only after the base channels have already sent.
				this.OnSendWarnMessage(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' SendWarnMessage.", new object[]
				{
					warnSchedule.WarnId
				});
				this.OnAfterSendWarnMessage(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' AfterSendWarnMessage.", new object[]
				{
					warnSchedule.WarnId
				});
				warnParseRunResult.IsSuccessful = true;
			}
			catch (KDException ex)
			{
				ExceptionProcessor exceptionProcessor = new ExceptionProcessor();
				if (parsingContext != null && parsingContext.WarnMessage != null)
				{
					// Only the total-count overflow gets an explanation built here. Example: 3
					// receivers with 5000 results each give 15000, which exceeds a limit of 10000,
					// and all four numbers appear in the text. The text is set on the result
					// before it is passed to ParseKDExceptionMutil, which returns the result that
					// is kept.
					if (StringUtils.EqualsIgnoreCase(ex.Code, "OutOfWarnMsgTotalNumber"))
					{
						WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
						UserMemberReceiverCollection userMemberReceiverCollection = warnMessageReceiverService.GeUserMemberReceiverCollection(parsingContext.Context, parsingContext.ReceiverMembers);
						// Receivers are resolved again into user members, so the count is the
						// number of users after expansion, not the number of configured receiver
						// entries.
						int receiverCount = userMemberReceiverCollection.UserMembers.Count;
						// The fallback limit applies only when the message has no setting or send
						// rule.
						int totalResultMaxNum = 10000;
						if (parsingContext.WarnMessage.MessageSetting != null && parsingContext.WarnMessage.MessageSetting.SendMessageRule != null)
						{
							totalResultMaxNum = parsingContext.WarnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum;
						}
						warnParseRunResult.Message = ResManager.LoadKDString("方案执行失败！", "002002030033050", SubSystemType.BASE, new object[0]);
						warnParseRunResult.Message += string.Format(ResManager.LoadKDString("\n原因：监控消息总条数超出了上限{0}（当前接收人有{1}个，每人有{2}条监控消息，消息总数{3}条）", "002002030033051", SubSystemType.BASE, new object[0]), new object[]
						{
							totalResultMaxNum,
							receiverCount,
							parsingContext.WarnMessage.WarnResulCount,
							receiverCount * parsingContext.WarnMessage.WarnResulCount
						});
						warnParseRunResult.Message += ResManager.LoadKDString("\n建议：调整监控方案的监控条件缩减监控的数据范围或减少接收人", "002002030033052", SubSystemType.BASE, new object[0]);
					}
					warnParseRunResult = exceptionProcessor.ParseKDExceptionMutil(this.Context, ex, parsingContext.WarnMessage, warnParseRunResult);
				}
				else
				{
					// Reached when the message or context was never built, for example when
					// OnCreateWarnMessage throws for missing settings; such errors are classed as
					// schedule-data errors and carry the exception text.
					warnParseRunResult.ExecuteStatus = WarnEnums.ExecuteStatus.SchduleDataError;
					warnParseRunResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_ERROR";
					warnParseRunResult.Message = (ex.Message ?? string.Empty);
				}
				// The KDException path logs at Info level with the bill number and code, while
				// unexpected exceptions below are logged as errors.
				Logger.Info("BAS", string.Format("excuting warn:{0} parse is kd KDException.msg:{1},stack:{2}, errcode:{3}", new object[]
				{
					warnSchedule.WarnBillNo,
					ex.Message,
					ex.StackTrace,
					ex.Code
				}));
				WarnParserHelper.Debug("the warn schedule warnid '{0}' is business error .stack:msg:{1};stack:{2}", new object[]
				{
					warnSchedule.WarnId,
					ex.Message,
					ex.StackTrace
				});
			}
			catch (Exception ex)
			{
				// The status is set before TryParseException so it stays a schedule-data error
				// unless that call changes it. When the exception is not recognised, a generic
				// text is set in the current language, and Message_L carries it in every language.
				warnParseRunResult.ExecuteStatus = WarnEnums.ExecuteStatus.SchduleDataError;
				if (!new ExceptionProcessor().TryParseException(ex, warnParseRunResult))
				{
					warnParseRunResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_ERROR";
					warnParseRunResult.Message = ResManager.LoadKDString("业务监控执行失败：方案执行未知异常", "002002030031893", SubSystemType.BASE, new object[0]);
					warnParseRunResult.Message_L = WarnParserHelper.LoadAllLanguageValue(this.Context, "业务监控执行失败：方案执行未知异常", "002002030031893");
				}
				Logger.Error("BAS", string.Format("excuting warn id '{0}' parse is error.", warnSchedule.WarnId), ex);
			}
			finally
			{
				warnParseRunResult.TimeSpan.Stop();
				// Results are persisted only when a message exists, so a run that failed while
				// creating the context leaves no record through this path.
				if (parsingContext != null && parsingContext.WarnMessage != null)
				{
					new ExcuteWarnParseResultRecord().RecordParserResult(this.Context, parsingContext.WarnMessage, warnSchedule, warnParseRunResult);
				}
				WarnParserHelper.Debug("the warn  id '{0}' is end parse.execute status:{1},msg:{2}", new object[]
				{
					warnSchedule.WarnId,
					warnParseRunResult.ExecuteStatus.ToString(),
					warnParseRunResult.Message
				});
				// History solutions do not throw when the total count exceeds the limit, so they
				// can finish successfully. For them the success message is replaced with one that
				// keeps success but adds the overflow reminder. Example: a limit of 10000 with 200
				// results and 60 receivers gives 12000, which triggers the reminder.
				if (parsingContext != null && parsingContext.WarnMessage != null && parsingContext.WarnMessage.MessageSetting != null && parsingContext.WarnMessage.MessageSetting.SendMessageRule != null)
				{
					int totalResultMaxNum = parsingContext.WarnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum;
					int warnResulCount = parsingContext.WarnMessage.WarnResulCount;
					WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
					UserMemberReceiverCollection userMemberReceiverCollection = warnMessageReceiverService.GeUserMemberReceiverCollection(parsingContext.Context, parsingContext.ReceiverMembers);
					int receiverCount = userMemberReceiverCollection.UserMembers.Count;
					int totalMessageCount = warnResulCount * receiverCount;
					if (warnParseRunResult.IsSuccessful && totalResultMaxNum < totalMessageCount && parsingContext.IsHistorySolution)
					{
						warnParseRunResult.Message = ResManager.LoadKDString("方案执行成功!", "002002030033053", SubSystemType.BASE, new object[0]);
						warnParseRunResult.Message += string.Format(ResManager.LoadKDString("\n提醒：监控消息总条数超出了上限{0}（当前接收人有{1}个，每人有{2}条监控消息，消息总数{3}条）", "002002030033054", SubSystemType.BASE, new object[0]), new object[]
						{
							totalResultMaxNum,
							receiverCount,
							warnResulCount,
							totalMessageCount
						});
						warnParseRunResult.Message += ResManager.LoadKDString("\n建议：监控方案设置不合理，建议调整监控方案的监控条件或接收人", "002002030033055", SubSystemType.BASE, new object[0]);
					}
				}
			}
			return warnParseRunResult;
		}

		/// <summary>
		/// Runs the same stages as ParseExecute up to the after-parse stage, with no sending and no
		/// result record, and then judges only the message counts. Note that ParseCreateMessage
		/// still saves an execution-remind row when a limit is exceeded, even in this test run.
		/// </summary>
		public WarnParseRunResult ParseExecuteTest(WarnSchedule warnSchedule)
		{
			WarnParseRunResult warnParseRunResult = new WarnParseRunResult();
			warnParseRunResult.IsSuccessful = false;
			warnParseRunResult.ExecuteType = this.ExecuteType;
			warnParseRunResult.TimeSpan.Start();
			warnParseRunResult.MessageParameters["W.FWARNNAME"] = warnSchedule.WarnName;
			WarnParserHelper.Debug("the warn id '{0}' is being parse.", new object[]
			{
				warnSchedule.WarnId
			});
			ParsingContext parsingContext = null;
			try
			{
				parsingContext = this.OnCreateParsingContext(this.Context, warnSchedule);
				WarnParserHelper.Debug("the warn id '{0}'  CreateParsingContext.", new object[]
				{
					warnSchedule.WarnId
				});
				if (parsingContext.WarnSolutionDynamicData != null && parsingContext.WarnSolutionDynamicData.Contains("Name"))
				{
					warnParseRunResult.WarnName = (parsingContext.WarnSolutionDynamicData["Name"] as LocaleValue);
				}
				this.OnBeforeParse(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' BeforeParseWarnSchedule.", new object[]
				{
					warnSchedule.WarnId
				});
				this.OnParseWarnCondition(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' ParseWarnCondition.", new object[]
				{
					warnSchedule.WarnId
				});
				this.OnPraseWarnMessage(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' WarnParseEvent.", new object[]
				{
					warnSchedule.WarnId
				});
				this.OnAfterParseWarn(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' AfterParseWarnSchedule.", new object[]
				{
					warnSchedule.WarnId
				});
				// Only reached when every stage passed; SetParseExecuteTestResult decides
				// IsSuccessful from the thresholds and replaces the message.
				this.SetParseExecuteTestResult(warnParseRunResult, parsingContext);
			}
			catch (KDException ex)
			{
				ExceptionProcessor exceptionProcessor = new ExceptionProcessor();
				if (parsingContext != null && parsingContext.WarnMessage != null)
				{
					warnParseRunResult = exceptionProcessor.ParseKDExceptionMutil(this.Context, ex, parsingContext.WarnMessage, warnParseRunResult);
				}
				else
				{
					warnParseRunResult.ExecuteStatus = WarnEnums.ExecuteStatus.SchduleDataError;
					warnParseRunResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_ERROR";
					warnParseRunResult.Message = (ex.Message ?? string.Empty);
				}
				// An empty result set does not fail the test; only the status translated by
				// ExceptionProcessor is checked.
				if (warnParseRunResult.ExecuteStatus == WarnEnums.ExecuteStatus.NoData)
				{
					warnParseRunResult.IsSuccessful = true;
				}
				// For the two overflow codes the pipeline stopped before items were built, but the
				// counts are already known, so the same threshold report is produced.
				// OutOfWarnNumber always lands in its per-user branch because the per-user count
				// is over ResultMaxNum.
				if (StringUtils.EqualsIgnoreCase(ex.Code, "OutOfWarnMsgTotalNumber") || StringUtils.EqualsIgnoreCase(ex.Code, "OutOfWarnNumber"))
				{
					this.SetParseExecuteTestResult(warnParseRunResult, parsingContext);
				}
				Logger.Info("BAS", string.Format("excuting warn:{0}  parse is kd KDException.msg:{1},stack:{2}", warnSchedule.WarnBillNo, ex.Message, ex.StackTrace));
				WarnParserHelper.Debug("the warn schedule warnid '{0}' is business error .stack:msg:{1};stack:{2}", new object[]
				{
					warnSchedule.WarnId,
					ex.Message,
					ex.StackTrace
				});
			}
			catch (Exception ex)
			{
				warnParseRunResult.ExecuteStatus = WarnEnums.ExecuteStatus.SchduleDataError;
				if (!new ExceptionProcessor().TryParseException(ex, warnParseRunResult))
				{
					warnParseRunResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_ERROR";
					// Uses its own unknown-error text and resource key, distinct from the ones
					// ParseExecute uses.
					warnParseRunResult.Message = ResManager.LoadKDString("业务监控启用失败：方案启用未知异常", "002002030033157", SubSystemType.BASE, new object[0]);
					warnParseRunResult.Message_L = WarnParserHelper.LoadAllLanguageValue(this.Context, "业务监控启用失败：方案启用未知异常", "002002030033157");
				}
				Logger.Error("BAS", string.Format("excuting warn id '{0}' parse is error.", warnSchedule.WarnId), ex);
			}
			finally
			{
				// Unlike ParseExecute, nothing is recorded here; only the timer stops and a debug
				// line is written.
				warnParseRunResult.TimeSpan.Stop();
				WarnParserHelper.Debug("the warn  id '{0}' is end parse.execute status:{1},msg:{2}", new object[]
				{
					warnSchedule.WarnId,
					warnParseRunResult.ExecuteStatus.ToString(),
					warnParseRunResult.Message
				});
			}
			return warnParseRunResult;
		}

		/// <summary>
		/// Checks the per-user limit first, then the total, and otherwise reports success. It needs
		/// MessageSetting and SendMessageRule to be present because it dereferences them directly.
		/// Example: ResultMaxNum 100, TotalResultMaxNum 10000, 80 results and 150 receivers; 80
		/// passes the per-user limit, but 80 × 150 = 12000 fails the total, so the second branch
		/// runs.
		/// </summary>
		private void SetParseExecuteTestResult(WarnParseRunResult runResult, ParsingContext parsingContext)
		{
			WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
			UserMemberReceiverCollection userMemberReceiverCollection = warnMessageReceiverService.GeUserMemberReceiverCollection(parsingContext.Context, parsingContext.ReceiverMembers);
			// Receivers are resolved again so the count reflects expanded user members, the same
			// count that ParseCreateMessage used when it decided to throw.
			int receiverCount = userMemberReceiverCollection.UserMembers.Count;
			int warnResulCount = parsingContext.WarnMessage.WarnResulCount;
			int totalMessageCount = warnResulCount * receiverCount;
			int totalResultMaxNum = parsingContext.WarnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum;
			int resultMaxNum = parsingContext.WarnMessage.MessageSetting.SendMessageRule.ResultMaxNum;
			if (resultMaxNum < warnResulCount)
			{
				runResult.IsSuccessful = false;
				runResult.Message = string.Format(ResManager.LoadKDString("启用失败：当前监控方案设置不合理，发现按此设置每人接收监控明细消息{0}条，超过阀值{1}，将会导致消息量庞大影响系统性能。\n", "002002030033155", SubSystemType.BASE, new object[0]), warnResulCount, resultMaxNum);
				runResult.Message += ResManager.LoadKDString("处理建议：\n1、调整监控方案的监控条件，缩减监控方案产生的消息量；\n", "002002030033147", SubSystemType.BASE, new object[0]);
				runResult.Message += ResManager.LoadKDString("2、若确实需要接收大量监控消息，可以适当调整阀值（路径：消息设置-高级设置），但不能超过1W", "002002030033156", SubSystemType.BASE, new object[0]);
			}
			else if (totalResultMaxNum < totalMessageCount)
			{
				runResult.IsSuccessful = false;
				runResult.Message = string.Format(ResManager.LoadKDString("启用失败：当前监控方案设置不合理，发现按此设置共产生监控明细消息条{0}条，超过阀值{1}，将会导致消息量庞大影响系统性能。\n", "002002030033146", SubSystemType.BASE, new object[0]), totalMessageCount, totalResultMaxNum);
				runResult.Message += ResManager.LoadKDString("处理建议：\n1、调整监控方案的监控条件，缩减监控方案产生的消息量；\n", "002002030033147", SubSystemType.BASE, new object[0]);
				runResult.Message += string.Format(ResManager.LoadKDString("2、在消息设置中，减少接收人数量（当前方案消息接收人有{0}个，建议不超过100人）\n", "002002030033148", SubSystemType.BASE, new object[0]), receiverCount);
				runResult.Message += ResManager.LoadKDString("3、若确实需要接收大量监控消息，可以适当调整阀值（路径：消息设置-高级设置），但不能超过10W", "002002030033149", SubSystemType.BASE, new object[0]);
			}
			else
			{
				// The success text takes its receiver count from UserWarnMessageCollection.Count,
				// not from receiverCount, and multiplies that count by WarnResulCount for the
				// total.
				runResult.IsSuccessful = true;
				runResult.Message = string.Format(ResManager.LoadKDString("【检测正常】\n接收人：{0}个 （建议值：不超过100人），\n每个用户消息{1}条（建议值：不超过100条），\n共产生消息{2}条 （建议值：不超过1w条）\n", "002002030033024", SubSystemType.BASE, new object[0]), parsingContext.WarnMessage.UserWarnMessageCollection.Count, parsingContext.WarnMessage.WarnResulCount, parsingContext.WarnMessage.WarnResulCount * parsingContext.WarnMessage.UserWarnMessageCollection.Count);
				runResult.Message += ResManager.LoadKDString("处理建议说明：监控方案设置合理，可以正常执行方案", "002002030032998", SubSystemType.BASE, new object[0]);
			}
		}

		/// <summary>
		/// Loads three metadata sets: the monitored object, its data source and the warn solution
		/// form. It then builds the helper and plugins, creates the message, and wraps everything
		/// in a ParsingContext. Receivers, key fields, merge title, light-app setting, variable
		/// reader and solution row are added afterwards. Plugins get their context before the
		/// message is created, so they are ready before any event fires.
		/// </summary>
		protected virtual ParsingContext OnCreateParsingContext(Kingdee.BOS.Context ctx, WarnSchedule warnSchedule)
		{
			string warnId = warnSchedule.WarnId;
			FormMetadata warnObjectMetadata = WarnParserHelper.GetFormMetadata(ctx, warnSchedule.WarnObject);
			BusinessInfo warnObjectBusinessInfo = (warnObjectMetadata == null) ? null : warnObjectMetadata.BusinessInfo;
			// warnObjectBusinessInfo is null when the watched object's metadata is missing, and this
			// dereference then throws. That lands in the generic error path.
			WarnForm warnForm = warnObjectBusinessInfo.GetForm() as WarnForm;
			// The as-cast yields null when the monitored form is not a WarnForm, and DataSourceId
			// is then read from that null.
			FormMetadata dataSourceMetadata = WarnParserHelper.GetFormMetadata(ctx, warnForm.DataSourceId);
			FormMetadata solutionMetadata = WarnParserHelper.GetFormMetadata(ctx, "BAS_WarnSolution");
			BusinessInfo solutionBusinessInfo = solutionMetadata.BusinessInfo;
			this.WarnHelper = new WarnHelper(this.Context, warnObjectBusinessInfo, dataSourceMetadata, solutionBusinessInfo);
			// Each plugin receives the context and the shared helper here, before any event is
			// fired.
			List<AbstractWarnServicePlugIn> plugIns = this.CreateWarnServicePlugIns(warnObjectBusinessInfo);
			foreach (AbstractWarnServicePlugIn plugIn in plugIns)
			{
				plugIn.SetContext(this.Context, this.WarnHelper);
			}
			WarnParserHelper.Debug("the warn service plugnin list count:{0}.the first type:{1}", new object[]
			{
				plugIns.Count,
				(plugIns.Count > 0) ? plugIns.FirstOrDefault<AbstractWarnServicePlugIn>().GetType().FullName : string.Empty
			});
			WarnParserHelper.Debug("the warn schedule warnid '{0}' CreateWarnMessage.", new object[]
			{
				warnSchedule.WarnId
			});
			// May throw for a missing message setting or missing receivers, title or content.
			// Because this happens before parsingContext exists, ParseExecute reports it through
			// its no-message branch.
			WarnMessage warnMessage = this.OnCreateWarnMessage(warnSchedule);
			WarnSoultionData warnSoultionData = new WarnSoultionData(warnSchedule.ScheduleId, solutionMetadata, warnObjectMetadata, dataSourceMetadata);
			ParsingContext parsingContext = new ParsingContext(ctx, warnSoultionData, warnMessage, warnSchedule);
			parsingContext.PlugInProxy = new WarnServicePlugInProxy(plugIns);
			// Report data sources have no default org field. A non-null org field is later added
			// to the selected columns and decides filter option 3 in ParseCreateMessage.
			if (!parsingContext.IsReportDataSource)
			{
				parsingContext.DataSourceOrgField = MetadataHelper.GetBusinessDefaultOrgField(parsingContext.WarnDataSourceBusinessInfo);
			}
			// Collected once here, and later every count check resolves these members again
			// through WarnMessageReceiverService.
			parsingContext.ReceiverMembers = this.GetAllWanrMessageReceviers(warnMessage);
			parsingContext.WarnDataFiledKeyValues = this.WarnHelper.WarnDataKeyValueFieldNames;
			if (!parsingContext.IsReportDataSource)
			{
				// The data source's primary key is added to the key-field list if it is not
				// already there, so every loaded row carries its key even when no variable asks
				// for it.
				string pkFieldName = dataSourceMetadata.BusinessInfo.GetForm().PkFieldName;
				if (!parsingContext.WarnDataFiledKeyValues.Contains(pkFieldName))
				{
					parsingContext.WarnDataFiledKeyValues.Add(pkFieldName);
				}
			}
			// SetMergeTitleInfo fills MergeTitleInfo on the context and returns the setting
			// string, which is written back to both the send rule and the message so later stages
			// see the same value.
			string mergeTitleSetting = warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
			mergeTitleSetting = MergeTitleUtil.SetMergeTitleInfo(parsingContext.MergeTitleInfo, mergeTitleSetting);
			warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting = mergeTitleSetting;
			warnMessage.MergeTileValue = mergeTitleSetting;
			LocaleValue localeValue = MergeTitleUtil.GetParseFormatMergeTitle(warnMessage.FormatMergeTitle);
			warnMessage.FormatMergeTitle = localeValue;
			ILightAppSettingProvider lightAppSettingProvider = LightAppSettingProviderFactory.Create();
			// May be null; later stages check for null before using light-app fields, and
			// OnBeforeParse clears it when its title or content format is blank.
			parsingContext.WarnLightAppSetting = lightAppSettingProvider.GetWarnLightAppSetting(ctx, warnSchedule.WarnId);
			int lcid = WarnParserHelper.GetLCID(ctx);
			parsingContext.VariableValueReader = VariableValueReaderFactrory.Create();
			parsingContext.VariableValueReader.SetLCID(lcid);
			DynamicObject warnSolutionData = WarnParserHelper.GetWarnSolutionData(this.Context, solutionMetadata.BusinessInfo, warnId);
			parsingContext.WarnSolutionDynamicData = warnSolutionData;
			bool isHistorySolution = false;
			// A null value becomes an empty string, and bool.TryParse then leaves false. Only text
			// such as "True" or "true" turns the flag on; a value like "1" stays false.
			bool.TryParse((warnSolutionData["FIsHistorySolution"] ?? "").ToString(), out isHistorySolution);
			parsingContext.IsHistorySolution = isHistorySolution;
			return parsingContext;
		}

		/// <summary>
		/// Returns a bare message when the schedule has no message id. Otherwise it loads the
		/// setting and throws a KDException coded Finished when the setting is missing or when
		/// receivers, title or content are absent.
		/// </summary>
		protected virtual WarnMessage OnCreateWarnMessage(WarnSchedule warnSchedule)
		{
			WarnMessage warnMessage = new WarnMessage();
			if (StringUtils.IsEmpty(warnSchedule.WARNMSGID))
			{
				return warnMessage;
			}
			WarnService warnService = new WarnService();
			WarnMessageSetting warnMessageSetting = warnService.GetWarnMessageSetting(this.Context, warnSchedule.WARNMSGID);
			warnMessage.MessageSetting = warnMessageSetting;
			if (warnMessageSetting == null)
			{
				// The code is the Finished status with empty text. It is thrown before the context
				// exists, so ParseExecute still marks the run as a schedule-data error.
				throw new KDException(WarnEnums.ExecuteStatus.Finished.ToString(), "");
			}
			warnMessage.FormatMergeTitle = warnMessageSetting.SendMessageRule.MergeTitleSetting_L;
			warnMessage.MergeTileValue = warnMessageSetting.SendMessageRule.MergeTitleSetting;
			// Each format call puts the text gathered so far in front of the new entry, so the
			// missing items accumulate in the order receivers, title, content.
			string missingSettings = string.Empty;
			if (warnMessageSetting.Receivers == null || warnMessageSetting.Receivers.Receivers == null || warnMessageSetting.Receivers.Receivers.Count == 0)
			{
				// Receivers count as present whenever test user ids were supplied, even an empty
				// list, because only null is checked.
				if (this.TestUserids == null)
				{
					missingSettings = string.Format(ResManager.LoadKDString("{0}缺失接收人设置;", "002002030021241", SubSystemType.BASE, new object[0]), missingSettings);
				}
			}
			if (StringUtils.IsEmpty(warnMessageSetting.TitleSetting))
			{
				missingSettings = string.Format(ResManager.LoadKDString("{0}缺失主题设置;", "002002030013342", SubSystemType.BASE, new object[0]), missingSettings);
			}
			if (StringUtils.IsEmpty(warnMessageSetting.ContentSetting))
			{
				missingSettings = string.Format(ResManager.LoadKDString("{0}缺失正文设置。", "002002030013345", SubSystemType.BASE, new object[0]), missingSettings);
			}
			if (!StringUtils.IsEmpty(missingSettings))
			{
				throw new KDException(WarnEnums.ExecuteStatus.Finished.ToString(), missingSettings);
			}
			return warnMessage;
		}

		/// <summary>
		/// Collects every variable the run needs from the title, content, merge title and
		/// receivers, from plugin key fields, and from the detail, card and light-app settings. It
		/// binds each variable to a form field, then reloads the solution row and resolves
		/// solution-level variable values. Plugins may cancel here, which aborts the run with a
		/// Cancel code.
		/// </summary>
		protected virtual void OnBeforeParse(ParsingContext parsingContext)
		{
			WarnSoultionData warnSoultionData = parsingContext.WarnSoultionData;
			VariableFieldCollection allVariableFieldCollection = parsingContext.AllVariableFieldCollection;
			WarnMessage warnMessage = parsingContext.WarnMessage;
			List<WarnMessageVeriable> warnMessageVariablies = this.GetWarnMessageVariablies(parsingContext, warnMessage);
			// The mobile title and content start as the raw setting text, so the helper and
			// plugins can change them before parsing.
			warnMessage.MobileContent = warnMessage.MessageSetting.ContentSetting;
			warnMessage.MobileTitle = warnMessage.MessageSetting.TitleSetting;
			BeforeParseWarnMessageEventArgs beforeParseWarnMessageEventArgs = new BeforeParseWarnMessageEventArgs(parsingContext.WarnSchedule, warnMessage, parsingContext.WarnDataFiledKeyValues, warnSoultionData, this.Context);
			this.WarnHelper.SetBeforeParseWarnMessageForMobile(this.Context, beforeParseWarnMessageEventArgs);
			// Plugins may add KeyValueFieldNames or set Cancel here; the names they add are
			// resolved into variables right after the cancel check.
			parsingContext.PlugInProxy.FireBeforeParseWarnMessage(beforeParseWarnMessageEventArgs);
			if (beforeParseWarnMessageEventArgs.Cancel)
			{
				throw new KDException(WarnEnums.ExecuteStatus.Cancel.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
			}
			// Throws Cancel when a plugin-supplied key field cannot be found in the data source.
			List<WarnMessageVeriable> keyFieldVariables = this.ParseBeforeEventWarnMessageVeriableList(parsingContext, beforeParseWarnMessageEventArgs);
			warnMessageVariablies.AddRange(keyFieldVariables);
			IWarnVeriableService service = ServiceHelper.GetService<IWarnVeriableService>();
			// The variable service resolves the parsed variables against the solution and data
			// source forms. Its result becomes the message's variable list, to which the detail
			// and card variables are appended below.
			List<WarnMessageVeriable> veriables = service.GetVeriables(this.Context, parsingContext.WarnSolutionBusinessInfo, parsingContext.WarnDataSourceBusinessInfo, warnMessageVariablies, new string[0]);
			warnMessage.MessageVariablies = veriables;
			List<WarnVariableField> messageVariableFields = WarnParserHelper.ConvertToWarnVariableField(veriables);
			// Message variables are merged through AddRangeMegerFieldName, while detail and card
			// display variables use the ForDetailDisplay variant.
			allVariableFieldCollection.AddRangeMegerFieldName(messageVariableFields);
			List<WarnMessageVeriable> warnDetailSetVariablies = this.GetWarnDetailSetVariablies(parsingContext);
			List<WarnVariableField> detailVariableFields = WarnParserHelper.ConvertToWarnVariableField(warnDetailSetVariablies);
			allVariableFieldCollection.AddRangeMegerFieldNameForDetailDisplay(detailVariableFields);
			// Appends only those detail variables whose key, compared without case, is not already
			// in the resolved list; card variables are appended the same way below.
			this.AddOtherMsgVariablies(veriables, warnDetailSetVariablies);
			List<WarnMessageVeriable> warnCardSetVariablies = this.GetWarnCardSetVariablies(parsingContext);
			List<WarnVariableField> cardVariableFields = WarnParserHelper.ConvertToWarnVariableField(warnCardSetVariablies);
			allVariableFieldCollection.AddRangeMegerFieldNameForDetailDisplay(cardVariableFields);
			this.AddOtherMsgVariablies(veriables, warnCardSetVariablies);
			WarnLightAppSetting warnLightAppSetting = parsingContext.WarnLightAppSetting;
			if (warnLightAppSetting != null)
			{
				// A blank title or content format removes the light-app setting from the context,
				// but its summary fields are still bound and merged below through the local
				// reference.
				if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnLightAppSetting.Title) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnLightAppSetting.ContentFormat))
				{
					parsingContext.WarnLightAppSetting = null;
				}
				if (!ListUtils.IsEmpty<WarnNameVariableField>(warnLightAppSetting.AllSummaryVariableFields))
				{
					List<WarnVariableField> fileds = (from c in warnLightAppSetting.AllSummaryVariableFields
					select c).ToList<WarnVariableField>();
					this.SetWarnVariaFormFiled(warnSoultionData, fileds);
					allVariableFieldCollection.AddRangeMegerFieldName(fileds);
				}
			}
			// Binds every variable to a data source field first; the next call then rebinds
			// solution-side variables to solution fields, so this order decides which binding
			// wins.
			this.SetWarnVariaFormFiled(warnSoultionData, allVariableFieldCollection);
			this.SetVariaFormWarnSolutionFiled(warnSoultionData, allVariableFieldCollection);
			// The merge-title variable fields can be picked only after all variable fields are
			// collected and bound.
			if (parsingContext.MergeTitleInfo != null)
			{
				parsingContext.MegerTitleVariableFieldCollection = MergeTitleUtil.GetMergeTitleVariableFieldCollection(parsingContext.MergeTitleInfo, allVariableFieldCollection);
			}
			// Replaces the solution row loaded during context creation with one that selects only
			// the solution fields these variables need; it can be null when no row matches.
			parsingContext.WarnSolutionDynamicData = this.GetWarnSolutionDynamicData(parsingContext);
			DynamicObject warnSolutionDynamicData = parsingContext.WarnSolutionDynamicData;
			VariableValueDictionary variableValueDictionary = new VariableValueDictionary(this.Context.SysLanguages, parsingContext.LCID);
			// The reader container is built from the final field collection, so any variable added
			// after this point would not be read.
			parsingContext.VariableReaderContianer = VariableReaderManager.Instance.CreateContianer(parsingContext.AllVariableFieldCollection, parsingContext.IsReportDataSource);
			MessageVariableReaderContianer messageVariableReaderContianer = new MessageVariableReaderContianer(variableValueDictionary, allVariableFieldCollection, parsingContext.WarnSolutionMetadata, parsingContext.WarnDataSourceMetadata, warnSolutionDynamicData);
			messageVariableReaderContianer.VariableValueReader = parsingContext.VariableValueReader;
			messageVariableReaderContianer.VariableReaderContianer = parsingContext.VariableReaderContianer;
			parsingContext.SolutionVariableValues = messageVariableReaderContianer.WarnSolutionVariables;
			warnMessage.WarnSolutionVariableValues = messageVariableReaderContianer.GetWarnSolutionVariables();
		}

		/// <summary>
		/// Builds the base condition and the query or report parameters, then lets plugins add a
		/// Filter. The runtime type of the args object picks the branch, and a non-empty plugin
		/// filter is joined to the existing one with AND and pushed into the parameters LoadData
		/// will use.
		/// </summary>
		protected virtual void OnParseWarnCondition(ParsingContext parsingContext)
		{
			parsingContext.WarnCondition = this.CreateWarnCondition(parsingContext);
			this.InitializeWarnCondition(parsingContext);
			parsingContext.PlugInProxy.FireAfterWarnConditionParse(parsingContext.WcParseArgs);
			AfterWarnConditionParseArgs wcParseArgs = parsingContext.WcParseArgs;
			WarnCondition warnCondition = parsingContext.WarnCondition;
			QueryInfo queryInfo = parsingContext.WarnDataSourceQueryInfo.QueryInfo;
			if (wcParseArgs is AfterRptWarnConditionParseArgs)
			{
				AfterRptWarnConditionParseArgs afterRptWarnConditionParseArgs = wcParseArgs as AfterRptWarnConditionParseArgs;
				if (!string.IsNullOrEmpty(afterRptWarnConditionParseArgs.Filter))
				{
					warnCondition.FilterString = StringUtils.JoinFilterString(warnCondition.FilterString, afterRptWarnConditionParseArgs.Filter, "AND");
					// For system reports the joined filter also overwrites the report parameter's
					// filter string, because report loading reads it from there.
					afterRptWarnConditionParseArgs.Para.FilterParameter.FilterString = warnCondition.FilterString;
				}
			}
			else if (wcParseArgs is AfterInvoiceWarnConditionParseArgs)
			{
				AfterInvoiceWarnConditionParseArgs afterInvoiceWarnConditionParseArgs = wcParseArgs as AfterInvoiceWarnConditionParseArgs;
				if (!string.IsNullOrEmpty(afterInvoiceWarnConditionParseArgs.Filter))
				{
					// For query sources the plugin filter is first formatted against the query
					// info and parameters, and the joined result goes into FilterClauseWihtKey.
					afterInvoiceWarnConditionParseArgs.Filter = ParameterFilterBuilder.FormatFilterString(afterInvoiceWarnConditionParseArgs.Filter, queryInfo, afterInvoiceWarnConditionParseArgs.Para);
					warnCondition.FilterString = StringUtils.JoinFilterString(warnCondition.FilterString, afterInvoiceWarnConditionParseArgs.Filter, "AND");
					afterInvoiceWarnConditionParseArgs.Para.FilterClauseWihtKey = warnCondition.FilterString;
				}
			}
		}

		/// <summary>
		/// The data must be loaded before the light-app summary fields can be matched to real
		/// column names, and both happen before plugins see the data.
		/// </summary>
		protected virtual void OnPraseWarnMessage(ParsingContext parsingContext)
		{
			ExcuteWarnParseEventArgs excuteWarnParseEventArgs = new ExcuteWarnParseEventArgs(parsingContext.WarnSchedule, parsingContext.WarnCondition, parsingContext.WarnMessage, parsingContext.WarnSoultionData, parsingContext.Context);
			this.LoadData(parsingContext, excuteWarnParseEventArgs);
			this.SetLightAppSettingVariableSelectFields(parsingContext, excuteWarnParseEventArgs.WarnMessage.WarnObjectDataCollection, parsingContext.WarnLightAppSetting);
			parsingContext.PlugInProxy.FireExcuteWarnParse(excuteWarnParseEventArgs);
		}

		/// <summary>
		/// Builds the items, lets plugins adjust them, drops user messages left without an item,
		/// and then requires at least one item. An empty list throws NoReceiver with a Note
		/// explaining why.
		/// </summary>
		protected virtual void OnAfterParseWarn(ParsingContext parsingContext)
		{
			AfterParseWarnMessageEventArgs afterParseWMsgEvnentArgs = new AfterParseWarnMessageEventArgs(parsingContext.WarnSoultionData, parsingContext.WarnSchedule, parsingContext.WarnMessage, parsingContext.Context);
			this.ParseCreateMessage(parsingContext, afterParseWMsgEvnentArgs);
			parsingContext.PlugInProxy.FireAfterParseWarnMessage(afterParseWMsgEvnentArgs);
			// Must run after the plugin event, so that items removed by a plugin also remove the
			// user messages that referenced them.
			this.AfterPaserResetWarnMessage(parsingContext.WarnMessage);
			if (parsingContext.WarnMessage.MessageEntityList == null || parsingContext.WarnMessage.MessageEntityList.Cast<object>().Count<object>() == 0)
			{
				WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
				UserMemberReceiverCollection userMemberReceiverCollection = warnMessageReceiverService.GeUserMemberReceiverCollection(parsingContext.Context, parsingContext.ReceiverMembers);
				// When both conditions hold, the authorization note below replaces this one.
				if (userMemberReceiverCollection.UserVariableMembers.Count > 0)
				{
					parsingContext.WarnMessage.Note = ResManager.LoadKDString("没有有效的接收用户，请检查以下内容：\n", "002002000023869", SubSystemType.BASE, new object[0]);
					parsingContext.WarnMessage.Note += ResManager.LoadKDString("1、员工是否关联了用户；\n2、用户关联的员工是否被禁用；\n3、员工关联的用户是否被禁用；\n4、员工关联的用户是否有权限；\n5、是否只选择了手机号码或邮箱地址作为接收人。", "002002000023870", SubSystemType.BASE, new object[0]);
				}
				if (userMemberReceiverCollection.UserMembers.Count > 0 && parsingContext.IsAuthorizationControl)
				{
					parsingContext.WarnMessage.Note = ResManager.LoadKDString("接收用户没有权限，请根据需要设置用户的业务数据查看权限", "002002030039673", SubSystemType.BASE, new object[0]);
				}
				throw new KDException(WarnEnums.ExecuteStatus.NoReceiver.ToString(), "");
			}
			// Checked only after the empty-item check, so a plugin that cancels while leaving no
			// items gets NoReceiver rather than Cancel.
			if (afterParseWMsgEvnentArgs.Cancel)
			{
				throw new KDException(WarnEnums.ExecuteStatus.Cancel.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
			}
		}

		/// <summary>
		/// Public, unlike most stages; a plugin that sets Cancel stops the run before any channel
		/// sends.
		/// </summary>
		public virtual void OnBeforeSendWarnMessage(ParsingContext parsingContext)
		{
			BeforeSendWarnMessageEventArgs beforeSendWarnMessageEventArgs = new BeforeSendWarnMessageEventArgs(parsingContext.WarnSchedule, parsingContext.WarnMessage, parsingContext.WarnSoultionData, parsingContext.Context);
			parsingContext.PlugInProxy.FireBeforeSendWarnMessage(beforeSendWarnMessageEventArgs);
			if (beforeSendWarnMessageEventArgs.Cancel)
			{
				throw new KDException(WarnEnums.ExecuteStatus.Cancel.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
			}
		}

		/// <summary>
		/// The KDMessage, XunTongChannel and NormalMessageBus channels always send. Mail, Link100,
		/// ShortMessage, WeiXin and QyWeiXinAndDingtalks send only when SetIsSendEmailDxYzj returns
		/// true and their own flag allows. Failures are collected and thrown only after all
		/// channels have run.
		/// </summary>
		protected virtual void OnSendWarnMessage(ParsingContext parsingContext)
		{
			SendWarnMessageHanlder sendWarnMessageHanlder = new SendWarnMessageHanlder(parsingContext);
			// The send collection is built before any channel runs. Its converted form is stored
			// on the context after the KDMessage channel, so later channels and
			// OnAfterSendWarnMessage can read it.
			SendWarnMessageCollection sendWarnMessageCollection = sendWarnMessageHanlder.CreateSendMessage();
			// Evaluated once per send. It may also save the warn parameter configuration as a side
			// effect.
			bool isSendEnabled = this.SetIsSendEmailDxYzj();
			Channel.IWarnMessageChannel kdMessageChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.KDMessage, parsingContext);
			kdMessageChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			parsingContext.WarnSendMessageCollection = new MessageConvertor().Convert(sendWarnMessageCollection);
			Channel.IWarnMessageChannel xunTongChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.XunTongChannel, parsingContext);
			xunTongChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			Channel.IWarnMessageChannel messageBusChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.NormalMessageBus, parsingContext);
			messageBusChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			if (parsingContext.IsSendEMailMsg && isSendEnabled)
			{
				Channel.IWarnMessageChannel mailChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.Mail, parsingContext);
				mailChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			}
			if (parsingContext.WarnLightAppSetting != null && isSendEnabled)
			{
				Channel.IWarnMessageChannel lightAppChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.Link100, parsingContext);
				lightAppChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			}
			ResultInfo<WarnEnums.ExecuteStatus> resultInfo = null;
			// SMS goes out only when the configured number is at least the number of send
			// messages. Example: 50 allowed and 60 messages gives no SMS; a failed
			// NoMobileMessageSendConfig result is kept and thrown after the WeiXin and
			// QyWeiXinAndDingtalks channels have sent.
			if (parsingContext.IsSSendMobileMsg && parsingContext.MobileMsgNumber >= sendWarnMessageCollection.Count && isSendEnabled)
			{
				Channel.IWarnMessageChannel shortMessageChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.ShortMessage, parsingContext);
				resultInfo = shortMessageChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			}
			else if (parsingContext.IsSSendMobileMsg && parsingContext.MobileMsgNumber < sendWarnMessageCollection.Count && isSendEnabled)
			{
				resultInfo = new ResultInfo<WarnEnums.ExecuteStatus>
				{
					Successful = false,
					Result = WarnEnums.ExecuteStatus.NoMobileMessageSendConfig
				};
			}
			if (isSendEnabled)
			{
				Channel.IWarnMessageChannel weiXinChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.WeiXin, parsingContext);
				weiXinChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			}
			if (parsingContext.IsSendQywxddMsg && isSendEnabled)
			{
				Channel.IWarnMessageChannel qyWeiXinDingTalkChannel = Channel.WarnMessageChannelFactory.Instance.Create(WarnMessageChannel.QyWeiXinAndDingtalks, parsingContext);
				qyWeiXinDingTalkChannel.Send(parsingContext.Context, parsingContext.WarnMessage);
			}
			if (resultInfo != null && !resultInfo.Successful)
			{
				throw new KDException(resultInfo.Result.ToString(), "");
			}
			// When extra channels were requested but sending is disabled, the run fails with this
			// code even though the base channels have already delivered.
			if (!isSendEnabled && (parsingContext.IsSSendMobileMsg || parsingContext.IsSendEMailMsg || parsingContext.IsSendQywxddMsg))
			{
				throw new KDException("IsDisableSendEmailDxYzj", "");
			}
		}

		/// <summary>
		/// Sends one XunTong message per send message that has items when mobile sending is on. The
		/// merge title is all its language values concatenated, or only the 2052 value when the app
		/// setting equals "2052"; without a LocaleValue it falls back to the plain FMergeTitle
		/// string.
		/// </summary>
		[Obsolete("replace with Kingdee.BOS.App.Core.Warn.Channel.XunTongMessageChannel.Send")]
		protected void SendXunTongMessage(ParsingContext parsingContext)
		{
			WarnMessage warnMessage = parsingContext.WarnMessage;
			SendWarnMessageCollection sendWarnMessageCollection = warnMessage.SendWarnMessageCollection;
			XunTongMessageHanlder xunTongMessageHanlder = XunTongMessageHanlder.Create(parsingContext.Context, warnMessage);
			// No handler means nothing is sent; the skip is logged and no error is raised.
			if (xunTongMessageHanlder == null)
			{
				Logger.Info("BOSWARN", "can not create xuntong messasge hanlder.skip send message xuntong.");
				return;
			}
			foreach (SendWarnMessage sendWarnMessage in sendWarnMessageCollection)
			{
				if (sendWarnMessage.WarnMessageItems.Count > 0 && warnMessage.IsSendMobileMessage)
				{
					string name = parsingContext.WarnSchedule.WarnName;
					LocaleValue localeValue = sendWarnMessage["FMergeTitle_L"] as LocaleValue;
					string mergeTitle = string.Empty;
					if (localeValue != null)
					{
						mergeTitle = string.Concat(localeValue.Values);
						if (KDConfiguration.Current.GetAppSettingItemValue("_warnXunTongMsLCID") == "2052")
						{
							mergeTitle = localeValue[2052];
						}
					}
					else
					{
						mergeTitle = (sendWarnMessage["FMergeTitle"] as string);
					}
					string appFormId = XunTongMessageHanlder.CreateMessageLinkUrl(xunTongMessageHanlder.MobileCustomLightAppUrl, sendWarnMessage.Id, parsingContext.WarnSchedule.WarnObject);
					xunTongMessageHanlder.SendXuntongMessage(this.Context, sendWarnMessage.UserId, name, mergeTitle, appFormId);
				}
			}
		}

		/// <summary>
		/// Plugins see the converted send collection stored during OnSendWarnMessage.
		/// </summary>
		public virtual void OnAfterSendWarnMessage(ParsingContext parsingContext)
		{
			AfterSendWarnMessageEventArgs afterSendWarnMessageEventArgs = new AfterSendWarnMessageEventArgs(parsingContext.WarnSoultionData, parsingContext.WarnMessage, parsingContext.WarnSendMessageCollection, parsingContext.Context);
			parsingContext.PlugInProxy.FireAfterSendWarnMessage(afterSendWarnMessageEventArgs);
		}

		/// <summary>
		/// Non-SQL reports get report parameters built from the condition filter and then return.
		/// SQL reports need nothing here because LoadSQLRptData reads its own saved condition. For
		/// query data sources, sequence columns and the common filter are added, the SQL parameter
		/// is built from the non-JSON variable fields, and the key and org columns are added to the
		/// selection.
		/// </summary>
		protected virtual void InitializeWarnCondition(ParsingContext parsingContext)
		{
			AfterInvoiceWarnConditionParseArgs afterInvoiceWarnConditionParseArgs = null;
			FormMetadata warnDataSourceMetadata = parsingContext.WarnDataSourceMetadata;
			QueryInfo queryInfo = parsingContext.WarnDataSourceQueryInfo.QueryInfo;
			WarnCondition warnCondition = parsingContext.WarnCondition;
			BusinessInfo warnDataSourceBusinessInfo = parsingContext.WarnDataSourceBusinessInfo;
			if (parsingContext.IsReportDataSource && !parsingContext.IsSQLReportDataSource)
			{
				AfterRptWarnConditionParseArgs afterRptWarnConditionParseArgs = parsingContext.WcParseArgs as AfterRptWarnConditionParseArgs;
				RptParams rptParams = new ParameterFilterBuilder().CreateReportFilterParam(parsingContext.Context, warnDataSourceBusinessInfo, warnCondition.FilterString);
				afterRptWarnConditionParseArgs.Para = rptParams;
				parsingContext.WarnDataFilterParameter = new WarnDataFilterParameter(rptParams);
				return;
			}
			if (parsingContext.IsReportDataSource && parsingContext.IsSQLReportDataSource)
			{
				return;
			}
			afterInvoiceWarnConditionParseArgs = (parsingContext.WcParseArgs as AfterInvoiceWarnConditionParseArgs);
			// Sequence columns for FSeq variables are added to the query so row numbers can be
			// selected; light-app summary fields get the same treatment when a setting exists.
			this.AddFSeqToQyryInofo(parsingContext, parsingContext.WarnMessage, queryInfo);
			if (parsingContext.WarnLightAppSetting != null)
			{
				this.AddFSeqToQyryInofo(parsingContext, parsingContext.WarnLightAppSetting.AllSummaryVariableFields, queryInfo);
			}
			AnalyzeCommonFilter analyzeCommonFilter = new AnalyzeCommonFilter();
			string formFilterString = analyzeCommonFilter.GetFormFilterString(this.Context, warnDataSourceMetadata, warnCondition, queryInfo);
			warnCondition.FilterString = formFilterString;
			BusinessQueryInfo warnDataSourceQueryInfo = parsingContext.WarnDataSourceQueryInfo;
			// JSON-type variables are left out of the SQL selection because they are not plain
			// columns of the query.
			List<WarnVariableField> fieldNames = (from c in parsingContext.AllVariableFieldCollection
			where !(c.WarnVariableType == WarnVariableType.JsonField)
			select c).ToList<WarnVariableField>();
			SqlBuilderParameter sqlBuilderParameter = warnDataSourceQueryInfo.BuildParameter(fieldNames, warnCondition.FilterString);
			if (parsingContext.WarnDataFiledKeyValues != null)
			{
				// Key fields and the org field are added as select keys after the parameter is
				// built; null lists are skipped.
				warnDataSourceQueryInfo.AddSelectKey(parsingContext.WarnDataFiledKeyValues);
			}
			if (parsingContext.DataSourceOrgField != null)
			{
				warnDataSourceQueryInfo.AddSelectKey(new List<Field>
				{
					parsingContext.DataSourceOrgField
				});
			}
			afterInvoiceWarnConditionParseArgs.Para = warnDataSourceQueryInfo.SqlBuilderParameter;
			parsingContext.WarnDataFilterParameter = new WarnDataFilterParameter(sqlBuilderParameter);
		}

		/// <summary>
		/// Checks happen in this order: the per-user count over ResultMaxNum saves a remind row and
		/// throws OutOfWarnNumber; empty data throws NoData; the total count over TotalResultMaxNum
		/// saves a remind row and throws OutOfWarnMsgTotalNumber unless this is a history solution.
		/// Only then are the items built.
		/// </summary>
		protected virtual void ParseCreateMessage(ParsingContext parsingContext, AfterParseWarnMessageEventArgs afterParseWMsgEvnentArgs)
		{
			if (parsingContext.WarnMessage.MessageSetting.SendMessageRule.ResultMaxNum < parsingContext.WarnMessage.WarnResulCount)
			{
				WarnMessageReceiverService warnMessageReceiverService = new WarnMessageReceiverService();
				UserMemberReceiverCollection userMemberReceiverCollection = warnMessageReceiverService.GeUserMemberReceiverCollection(parsingContext.Context, parsingContext.ReceiverMembers);
				int count = userMemberReceiverCollection.UserMembers.Count;
				this.SaveExecuteRemind(parsingContext, count);
				throw new KDException(WarnEnums.ExecuteStatus.OutOfWarnNumber.ToString(), "");
			}
			if (parsingContext.WarnMessage.IsWarnDataEmpty)
			{
				throw new KDException(WarnEnums.ExecuteStatus.NoData.ToString(), "");
			}
			// The filter option is 1 without authorization control, 2 with control on a report
			// source or when there is no org field, and 3 with control and an org field. The
			// builder factory uses it to choose how items are filtered per receiver.
			int dataFilterOption = 1;
			if (parsingContext.IsAuthorizationControl)
			{
				if (parsingContext.IsReportDataSource || parsingContext.DataSourceOrgField == null)
				{
					dataFilterOption = 2;
				}
				else
				{
					dataFilterOption = 3;
				}
			}
			WarnMessageReceiverService receiverService = new WarnMessageReceiverService();
			UserMemberReceiverCollection receiverCollection = receiverService.GeUserMemberReceiverCollection(parsingContext.Context, parsingContext.ReceiverMembers);
			int receiverCount = receiverCollection.UserMembers.Count;
			// Example: a limit of 10000 with 120 results and 100 receivers gives 12000. A remind
			// row is saved in either case; a non-history solution stops here, while a history
			// solution goes on to build items.
			if (parsingContext.WarnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum < parsingContext.WarnMessage.WarnResulCount * receiverCount)
			{
				this.SaveExecuteRemind(parsingContext, receiverCount);
				if (!parsingContext.IsHistorySolution)
				{
					throw new KDException(WarnEnums.ExecuteStatus.OutOfWarnMsgTotalNumber.ToString(), "");
				}
			}
			IWarnMessageItemBuilder warnMessageItemBuilder = Builder.WarnMessageBuilderFactory.Instance.Create(dataFilterOption, parsingContext);
			parsingContext.WarnMessage.MessageEntityList = warnMessageItemBuilder.CreateMessageItemList();
		}

		/// <summary>
		/// The source kind picks one of three loaders: system report data through report
		/// parameters, SQL report data through LoadSQLRptData, or query rows through the SQL
		/// parameters. Each stores the rows on the message as a WarnObjectDataCollection, which is
		/// also returned.
		/// </summary>
		protected virtual WarnObjectDataCollection LoadData(ParsingContext parsingContext, ExcuteWarnParseEventArgs args)
		{
			if (parsingContext.IsReportDataSource && !parsingContext.IsSQLReportDataSource)
			{
				DataTable dataTable = Data.DBServiceHelper.LoadReportData(parsingContext.Context, parsingContext.WarnDataSourceBusinessInfo, (parsingContext.WcParseArgs as AfterRptWarnConditionParseArgs).Para);
				args.WarnMessage.WarnObjectSysReportData = dataTable;
				Dictionary<string, string> mapFields = parsingContext.WarnMessage.MapFields;
				// MapFields, when present, is passed along with the report table to the
				// WarnDataTable; otherwise the raw table is used.
				if (mapFields != null && mapFields.Count > 0)
				{
					args.WarnMessage.WarnObjectDataCollection = new WarnDataTable(dataTable, mapFields);
				}
				else
				{
					args.WarnMessage.WarnObjectDataCollection = new WarnDataTable(dataTable);
				}
			}
			else if (parsingContext.IsReportDataSource && parsingContext.IsSQLReportDataSource)
			{
				this.LoadSQLRptData(parsingContext, args);
			}
			else
			{
				DynamicObject[] dynamicObjectData = Data.DBServiceHelper.LoadDynamicObjectData(parsingContext.Context, parsingContext.WarnDataSourceQueryInfo.QueryInfo, (parsingContext.WcParseArgs as AfterInvoiceWarnConditionParseArgs).Para);
				args.WarnMessage.WarnObjectDynamicObjects = dynamicObjectData;
				args.WarnMessage.WarnObjectDataCollection = new WarnDynamicObjectCollection(dynamicObjectData);
				// The bill count is filled only for query sources, from the distinct bill numbers
				// in the loaded rows.
				args.WarnMessage.WarnResulBillCount = this.GetWarnBillCount(dynamicObjectData);
				// Multi-language primary-key data is loaded only when the row count does not
				// exceed ResultMaxNum.
				if (dynamicObjectData.Length <= parsingContext.WarnMessage.MessageSetting.SendMessageRule.ResultMaxNum)
				{
					this.LoadWarnSourcePKData(parsingContext);
				}
			}
			return args.WarnMessage.WarnObjectDataCollection;
		}

		/// <summary>
		/// Counts distinct FBILLNO strings among the rows; rows without that property are skipped,
		/// and a null array gives 0. Example: rows with bill numbers A, A and B give 2.
		/// </summary>
		private int GetWarnBillCount(DynamicObject[] warnObjectDynamicObjects)
		{
			int result = 0;
			if (warnObjectDynamicObjects != null)
			{
				List<string> billNos = new List<string>();
				foreach (DynamicObject row in warnObjectDynamicObjects)
				{
					if (row.Contains("FBILLNO") && !billNos.Contains(ObjectUtils.GetString(row["FBILLNO"])))
					{
						billNos.Add(ObjectUtils.GetString(row["FBILLNO"]));
					}
				}
				result = billNos.Count;
			}
			return result;
		}

		/// <summary>
		/// Applies only to non-report sources with multi-language enabled and at least one non-JSON
		/// MultiLangTextField variable. It gathers the distinct root entity key values from the
		/// loaded rows and loads the full objects in batches of 1000. The result is stored in
		/// WarnSourcePKData, and any load failure is logged and leaves that property null.
		/// </summary>
		public void LoadWarnSourcePKData(ParsingContext parsingContext)
		{
			if (parsingContext.IsReportDataSource)
			{
				return;
			}
			if (!parsingContext.IsEnableMultiLang)
			{
				return;
			}
			List<WarnVariableField> multiLangFields = (from c in parsingContext.AllVariableFieldCollection
			where c.FormField is MultiLangTextField && c.WarnVariableType != WarnVariableType.JsonField
			select c).ToList<WarnVariableField>();
			BusinessInfo warnDataSourceBusinessInfo = parsingContext.WarnDataSourceBusinessInfo;
			if (multiLangFields.Count < 1 || warnDataSourceBusinessInfo.RootTable == null || warnDataSourceBusinessInfo.RootTable.Entity == null)
			{
				return;
			}
			// An empty root primary key yields an empty name, which ends the method.
			string entryPkFieldName = ObjectUtils.IsEmptyPrimaryKey(warnDataSourceBusinessInfo.RootTable) ? string.Empty : warnDataSourceBusinessInfo.RootTable.Entity.EntryPkFieldName;
			if (StringUtils.IsEmpty(entryPkFieldName))
			{
				return;
			}
			HashSet<object> pkValueSet = new HashSet<object>();
			using (IEnumerator<WarnRowData> enumerator = parsingContext.WarnMessage.WarnObjectDataCollection.Rows.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					WarnRowData row = enumerator.Current;
					object pkValue = null;
					// Rows without the key column are skipped, and the set keeps each key value
					// once.
					if (row.TryGetValue(entryPkFieldName, out pkValue) && !pkValueSet.Contains(pkValue))
					{
						pkValueSet.Add(pkValue);
					}
				}
			}
			if (ListUtils.IsEmpty<object>(pkValueSet))
			{
				return;
			}
			try
			{
				DynamicObjectType dynamicObjectType = warnDataSourceBusinessInfo.GetDynamicObjectType();
				DynamicDataDictionary dynamicDataDictionary = new DynamicDataDictionary(entryPkFieldName, dynamicObjectType.PrimaryKey.Name);
				List<object> pkValueList = pkValueSet.ToList<object>();
				int start = 0;
				int batchSize = 1000;
				int count = pkValueList.Count;
				// Example: 2500 keys load as 1000, 1000 and 500. The last batch length is cut to
				// what remains, and start then passes count, which ends the loop.
				while (start < count)
				{
					int batchLength = batchSize;
					if (start + batchLength > count)
					{
						batchLength = count - start;
					}
					object[] pkValues = pkValueList.GetRange(start, batchLength).ToArray();
					DynamicObject[] srcList = ServiceFactory.GetViewService(parsingContext.Context).Load(parsingContext.Context, pkValues, dynamicObjectType);
					dynamicDataDictionary.AddRange(from c in srcList
					select new WarnRowDynamicObject(c));
					start += batchSize;
				}
				parsingContext.WarnSourcePKData = dynamicDataDictionary;
			}
			catch (Exception ex)
			{
				Logger.Info("BAS", string.Format("get the warn source pk data is error.formid:{0},messsage:{1}", warnDataSourceBusinessInfo.GetForm().Id, ex.Message));
				// The full stack is logged only when the "_warnparsedebug" app setting is "on";
				// the short message is always logged.
				if (KDConfiguration.Current.GetAppSettingItemValue("_warnparsedebug") == "on")
				{
					Logger.Debug("BAS", string.Format("get the warn source pk data is error.formid:{0},stack:{1}", warnDataSourceBusinessInfo.GetForm().Id, ex.ToString()));
				}
				parsingContext.WarnSourcePKData = null;
			}
		}

		/// <summary>
		/// Report sources ignore plugin key fields and get an empty list. For other sources each
		/// name is turned into a braced variable reference by GetSelectField and parsed into
		/// variables. An unknown name throws Cancel naming the field.
		/// </summary>
		protected virtual List<WarnMessageVeriable> ParseBeforeEventWarnMessageVeriableList(ParsingContext parsingContext, BeforeParseWarnMessageEventArgs beforeParseWarnArgs)
		{
			List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();
			if (!parsingContext.IsReportDataSource)
			{
				using (List<string>.Enumerator enumerator = beforeParseWarnArgs.KeyValueFieldNames.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string keyFieldName = enumerator.Current;
						string selectField = this.GetSelectField(parsingContext.WarnDataSourceBusinessInfo, keyFieldName);
						if (StringUtils.IsEmpty(selectField))
						{
							throw new KDException(WarnEnums.ExecuteStatus.Cancel.ToString(), string.Format(ResManager.LoadKDString("传入的关键字段{0}不存在", "002002030021243", SubSystemType.BASE, new object[0]), keyFieldName));
						}
						List<WarnMessageVeriable> veriablesListFromString = WarnMessageVeriableHelper.GetVeriablesListFromString(selectField, parsingContext.IsReportDataSource);
						variables.AddRange(veriablesListFromString);
					}
				}
			}
			return variables;
		}

		/// <summary>
		/// Asks the variable service for the variables of every entry entity, keeps the FSeq ones
		/// whose key matches a summary field without regard to case, and adds that entity's
		/// sequence column unless the query already selects it.
		/// </summary>
		private void AddFSeqToQyryInofo(ParsingContext parsingContext, List<WarnNameVariableField> warnVariableFields, QueryInfo queryInfo)
		{
			List<WarnMessageVeriable> veriables = ServiceFactory.GetService<IWarnVeriableService>(parsingContext.Context).GetVeriables(parsingContext.Context, parsingContext.WarnSolutionBusinessInfo, parsingContext.WarnDataSourceBusinessInfo, null, (from c in parsingContext.WarnDataSourceBusinessInfo.Entrys
			select c.Key).ToArray<string>());
			List<WarnMessageVeriable> seqVariables = (from o in veriables
			where o.IsFSeq && warnVariableFields.Any((WarnNameVariableField ws) => StringUtils.EqualsIgnoreCase(ws.Key, o.Key))
			select o).ToList<WarnMessageVeriable>();
			foreach (WarnMessageVeriable seqVariable in seqVariables)
			{
				Entity entity = parsingContext.WarnDataSourceMetadata.BusinessInfo.GetEntity(seqVariable.EntityKey);
				if (queryInfo.GetSelectField(entity.SeqFieldKey) == null)
				{
					SelectField selectField = new SelectField();
					// The column path is the entity's table alias and sequence key joined with a
					// dot, selected as char data and typed as string.
					selectField.FullFieldName = string.Format("{0}.{1}", entity.TableAlias, entity.SeqFieldKey);
					selectField.FieldType = SqlStorageType.Sqlchar;
					selectField.Key = entity.SeqFieldKey;
					selectField.FieldName = entity.SeqFieldKey;
					selectField.PropertyType = typeof(string);
					// First throws when the query has no entity table with this entity's key.
					selectField.EntityTable = (from o in queryInfo.EntityTables
					where o.Key == entity.Key
					select o).ToList<EntityTable>().First<EntityTable>();
					queryInfo.AddSelectedField(selectField);
				}
			}
		}

		/// <summary>
		/// Unlike the list overload, this one adds a sequence column for every FSeq message
		/// variable without first looking it up in the query.
		/// </summary>
		private void AddFSeqToQyryInofo(ParsingContext parsingContext, WarnMessage warnMessage, QueryInfo queryInfo)
		{
			List<WarnMessageVeriable> seqVariables = (from o in warnMessage.MessageVariablies
			where o.IsFSeq
			select o).ToList<WarnMessageVeriable>();
			foreach (WarnMessageVeriable seqVariable in seqVariables)
			{
				Entity entity = parsingContext.WarnDataSourceMetadata.BusinessInfo.GetEntity(seqVariable.EntityKey);
				SelectField selectField = new SelectField();
				selectField.FullFieldName = string.Format("{0}.{1}", entity.TableAlias, entity.SeqFieldKey);
				selectField.FieldType = SqlStorageType.Sqlchar;
				selectField.Key = entity.SeqFieldKey;
				selectField.FieldName = entity.SeqFieldKey;
				selectField.PropertyType = typeof(string);
				selectField.EntityTable = (from o in queryInfo.EntityTables
				where o.Key == entity.Key
				select o).ToList<EntityTable>().First<EntityTable>();
				queryInfo.AddSelectedField(selectField);
			}
		}

		/// <summary>
		/// Uses the WarnForm's condition form, or "BAS_WarnCondition" when none is set, to fill the
		/// table and key of a condition. Without a WCPKId the empty condition is returned;
		/// otherwise the permission service loads the stored rule, and the as-cast yields null if
		/// it is not a WarnCondition.
		/// </summary>
		private WarnCondition CreateWarnCondition(ParsingContext parsingContext)
		{
			WarnForm warnForm = (WarnForm)parsingContext.WarnObjectBusinessInfo.GetForm();
			string conditionFormId = warnForm.ConditionForm;
			if (StringUtils.IsEmpty(conditionFormId))
			{
				conditionFormId = "BAS_WarnCondition";
			}
			FormMetadata formMetadata = WarnParserHelper.GetFormMetadata(parsingContext.Context, conditionFormId);
			WarnCondition warnCondition = new WarnCondition
			{
				Id = (parsingContext.WarnSchedule.WCPKId ?? ""),
				DataRuleFormId = conditionFormId,
				DataRuleTable = formMetadata.BusinessInfo.GetEntity(0).TableName,
				PrimaryKey = formMetadata.BusinessInfo.GetForm().PkFieldName
			};
			if (StringUtils.IsEmpty(parsingContext.WarnSchedule.WCPKId))
			{
				return warnCondition;
			}
			IPermissionService service = ServiceHelper.GetService<IPermissionService>();
			return service.GetDataRule(this.Context, warnCondition) as WarnCondition;
		}

		/// <summary>
		/// The merge title falls back to the send rule's localized setting when the message has
		/// none. Title and content variables are merged without repeats, while receiver variables
		/// are appended as they are, so they may repeat earlier keys.
		/// </summary>
		private List<WarnMessageVeriable> GetWarnMessageVariablies(ParsingContext parsingContext, WarnMessage warnMessage)
		{
			LocaleValue formatMergeTitle = warnMessage.FormatMergeTitle;
			if (formatMergeTitle == null)
			{
				formatMergeTitle = warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting_L;
			}
			LocaleValue formatTitle = warnMessage.MessageSetting.FormatTitle;
			LocaleValue formatConent = warnMessage.MessageSetting.FormatConent;
			List<WarnMessageVeriable> variables = WarnMessageVeriableHelper.GetVeriablesListFromString(formatMergeTitle, parsingContext.IsReportDataSource);
			List<WarnMessageVeriable> titleVariables = WarnMessageVeriableHelper.GetVeriablesListFromString(formatTitle, parsingContext.IsReportDataSource);
			List<WarnMessageVeriable> contentVariables = WarnMessageVeriableHelper.GetVeriablesListFromString(formatConent, parsingContext.IsReportDataSource);
			List<WarnMessageVeriable> receiverVariables = new WarnMessageReceiverService().CreateWarnMessageVeriableList(parsingContext.ReceiverMembers, parsingContext.IsReportDataSource);
			variables = WarnMessageVeriableHelper.MegerVeriableListNotRepeat(variables, titleVariables);
			variables = WarnMessageVeriableHelper.MegerVeriableListNotRepeat(variables, contentVariables);
			variables.AddRange(receiverVariables);
			return variables;
		}

		/// <summary>
		/// Builds a braced variable reference for a key field name. A name containing a dot is
		/// wrapped as it is, "FID" in any case is prefixed with the upper-cased first entity key,
		/// and otherwise an entry primary-key name or a field key is matched without case and
		/// prefixed with its upper-cased entity key. The name keeps its original case, and no match
		/// gives an empty string.
		/// </summary>
		private string GetSelectField(BusinessInfo warnDataSourceBusinessInfo, string filed)
		{
			if (filed.Contains("."))
			{
				return string.Format("{{{0}}}", filed);
			}
			if (filed.ToUpperInvariant() == "FID")
			{
				return string.Format("{{{0}.{1}}}", warnDataSourceBusinessInfo.GetEntity(0).Key.ToUpperInvariant(), filed);
			}
			Entity entity = (from x in warnDataSourceBusinessInfo.Entrys
			where x.EntryPkFieldName.ToUpperInvariant() == filed.ToUpperInvariant()
			select x).FirstOrDefault<Entity>();
			if (entity != null)
			{
				return string.Format("{{{0}.{1}}}", entity.Key.ToUpperInvariant(), filed);
			}
			Field field = (from x in warnDataSourceBusinessInfo.GetFieldList()
			where x.Key.ToUpperInvariant() == filed.ToUpperInvariant()
			select x).FirstOrDefault<Field>();
			if (field != null)
			{
				return string.Format("{{{0}.{1}}}", field.EntityKey.ToUpperInvariant(), filed);
			}
			return string.Empty;
		}

		/// <summary>
		/// Plugins are created from the WarnForm's WarnAppPlugins list in that list's order.
		/// </summary>
		private List<AbstractWarnServicePlugIn> CreateWarnServicePlugIns(BusinessInfo billBusinessInfo)
		{
			WarnForm warnForm = billBusinessInfo.GetForm() as WarnForm;
			return WarnPlugInHelper.CreateWarnPlugIns<AbstractWarnServicePlugIn>(warnForm.WarnAppPlugins);
		}

		/// <summary>
		/// Collects message receivers and mail receivers. The test user ids are used only when
		/// the receiver list is missing or empty.
		/// </summary>
		private List<IMember> GetAllWanrMessageReceviers(WarnMessage warnMessage)
		{
			WarnMessageSetting messageSetting = warnMessage.MessageSetting;
			List<IMember> receivers = new List<IMember>();
			if (messageSetting.Receivers != null && messageSetting.Receivers.Receivers != null)
			{
				receivers.AddRange(messageSetting.Receivers.Receivers);
			}
			if (messageSetting.MailAddReceivers != null && messageSetting.MailAddReceivers.Receivers != null)
			{
				receivers.AddRange(messageSetting.MailAddReceivers.Receivers);
			}
			// Mail receivers are kept even when the test users are added; example: no message
			// receivers, two mail receivers and test ids 7 and 8 give four members.
			if (messageSetting.Receivers == null || messageSetting.Receivers.Receivers == null || messageSetting.Receivers.Receivers.Count == 0)
			{
				if (this.TestUserids != null)
				{
					List<IMember> testUsers = new List<IMember>();
					foreach (long testUserId in this.TestUserids)
					{
						testUsers.Add(new UserMember
						{
							Id = testUserId.ToString()
						});
					}
					receivers.AddRange(testUsers);
				}
			}
			return receivers;
		}

		/// <summary>
		/// Applies only to a light-app setting on a non-report source with loaded columns. For each
		/// summary field it finds the first column that matches the form field's key without case,
		/// the form field's PropertyName against the upper-cased column, or the FieldName against
		/// the upper-cased column. It stores the column's actual name, and the break leaves only
		/// the inner loop.
		/// </summary>
		private void SetLightAppSettingVariableSelectFields(ParsingContext parsingContext, WarnObjectDataCollection warnObjectDataCollection, WarnLightAppSetting warnLightAppSetting)
		{
			if (warnLightAppSetting == null)
			{
				return;
			}
			if (parsingContext.IsReportDataSource)
			{
				return;
			}
			List<string> fields = warnObjectDataCollection.GetFields();
			if (fields == null || fields.Count < 1)
			{
				return;
			}
			foreach (WarnNameVariableField summaryField in parsingContext.WarnLightAppSetting.AllSummaryVariableFields)
			{
				foreach (string fieldName in fields)
				{
					if (summaryField.FormField != null)
					{
						if (summaryField.FormField.Key.ToUpperInvariant() == fieldName.ToUpperInvariant() || summaryField.FormField.PropertyName == fieldName.ToUpperInvariant())
						{
							summaryField.SelectFieldName = fieldName;
							break;
						}
					}
					if (summaryField.FieldName == fieldName.ToUpperInvariant())
					{
						summaryField.SelectFieldName = fieldName;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Drops user messages whose id matches no remaining item Guid. Example: ids a, b and c
		/// with items a and c remove b.
		/// </summary>
		private void AfterPaserResetWarnMessage(WarnMessage warnMessage)
		{
			List<WarnMessageItem> messageEntityList = warnMessage.MessageEntityList;
			UserWarnMessageCollection userWarnMessageCollection = warnMessage.UserWarnMessageCollection;
			if (messageEntityList != null && userWarnMessageCollection != null)
			{
				List<string> messageIdList = userWarnMessageCollection.GetMessageIdList();
				foreach (WarnMessageItem messageItem in messageEntityList)
				{
					if (messageIdList.Contains(messageItem.Guid))
					{
						messageIdList.Remove(messageItem.Guid);
					}
				}
				foreach (string messageId in messageIdList)
				{
					userWarnMessageCollection.TryRemoveMesageById(messageId);
				}
			}
		}

		/// <summary>
		/// Public, and called in OnBeforeParse both for light-app summary fields and for the whole
		/// collection. A "{GROUP." prefix is cut to a plain brace, so "{GROUP.FQty}" is matched as
		/// "{FQty}". The original key and FieldName are also tried without case, and no match sets
		/// FormField to null.
		/// </summary>
		public void SetWarnVariaFormFiled(WarnSoultionData WarnSoultionData, List<WarnVariableField> fileds)
		{
			List<Field> fieldList = WarnSoultionData.DataSourceBusinessInfo.GetFieldList();
			foreach (WarnVariableField variableField in fileds)
			{
				string key = variableField.Key;
				if (key.StartsWith("{GROUP."))
				{
					key = "{" + key.Substring("{GROUP.".Length);
				}
				Field field = fieldList.FirstOrDefault((Field c) => StringUtils.EqualsIgnoreCase(c.Key, key) || StringUtils.EqualsIgnoreCase(c.Key, variableField.Key) || StringUtils.EqualsIgnoreCase(c.Key, variableField.FieldName));
				variableField.FormField = field;
			}
		}

		/// <summary>
		/// Only variables whose MessageVeriable exists and does not belong to the data source are
		/// rebound to solution fields, overwriting the data-source binding made before; a missing
		/// field sets null.
		/// </summary>
		public void SetVariaFormWarnSolutionFiled(WarnSoultionData WarnSoultionData, List<WarnVariableField> fileds)
		{
			List<Field> fieldList = WarnSoultionData.SolutionBusinessInfo.GetFieldList();
			List<WarnVariableField> solutionFields = (from c in fileds
			where c.MessageVeriable != null && !c.MessageVeriable.IsBelongToWarnDataSource
			select c).ToList<WarnVariableField>();
			foreach (WarnVariableField variableField in solutionFields)
			{
				Field field = fieldList.FirstOrDefault((Field c) => StringUtils.EqualsIgnoreCase(c.Key, variableField.Key) || StringUtils.EqualsIgnoreCase(c.Key, variableField.FieldName));
				variableField.FormField = field;
			}
		}

		/// <summary>
		/// Display fields whose full key starts with "WS." are parsed as solution variables,
		/// resolved by the variable service and merged without repeats. Other fields become plain
		/// variables built from their full key and key. This runs twice per parse, in OnBeforeParse
		/// and again in GetWarnSolutionDynamicData, each time querying the service.
		/// </summary>
		private List<WarnMessageVeriable> GetWarnDetailSetVariablies(ParsingContext parsingContext)
		{
			List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();
			WarnDisplayFieldCollection warnDisplayFieldByWarnID = ServiceHelper.GetService<Contracts.IWarnService>().GetWarnDisplayFieldByWarnID(parsingContext.Context, ObjectUtils.GetString(parsingContext.WarnSchedule.WarnId));
			IWarnVeriableService service = ServiceHelper.GetService<IWarnVeriableService>();
			foreach (WarnDisplayField displayField in warnDisplayFieldByWarnID)
			{
				if (displayField.FullKey.StartsWith("WS."))
				{
					List<WarnMessageVeriable> solutionVariables = WarnMessageVeriableHelper.GetVeriablesListFromString("{" + displayField.FullKey + "}", parsingContext.IsReportDataSource);
					List<WarnMessageVeriable> veriables = service.GetVeriables(this.Context, parsingContext.WarnSolutionBusinessInfo, parsingContext.WarnDataSourceBusinessInfo, solutionVariables, new string[0]);
					if (veriables.Count > 0)
					{
						variables = WarnMessageVeriableHelper.MegerVeriableListNotRepeat(variables, veriables);
					}
				}
				else
				{
					WarnMessageVeriable item = new WarnMessageVeriable
					{
						Key = displayField.FullKey,
						FiledName = displayField.Key
					};
					variables.Add(item);
				}
			}
			return variables;
		}

		/// <summary>
		/// Selects only solution-side variables from the message, detail and card settings, and
		/// filters by the warn id as primary key. It returns the first row, or null when there is
		/// none.
		/// </summary>
		private DynamicObject GetWarnSolutionDynamicData(ParsingContext parsingContext)
		{
			string pkFieldName = parsingContext.WarnSolutionBusinessInfo.GetForm().PkFieldName;
			QueryInfo queryInfo = new QueryInfo(parsingContext.WarnSolutionBusinessInfo);
			List<WarnMessageVeriable> solutionVariables = (from x in parsingContext.WarnMessage.MessageVariablies
			where !x.IsBelongToWarnDataSource
			select x).ToList<WarnMessageVeriable>();
			List<WarnMessageVeriable> warnDetailSetVariablies = this.GetWarnDetailSetVariablies(parsingContext);
			List<WarnMessageVeriable> warnCardSetVariablies = this.GetWarnCardSetVariablies(parsingContext);
			if (warnDetailSetVariablies.Count > 0)
			{
				List<WarnMessageVeriable> detailSolutionVariables = (from x in warnDetailSetVariablies
				where !x.IsBelongToWarnDataSource
				select x).ToList<WarnMessageVeriable>();
				if (detailSolutionVariables != null && detailSolutionVariables.Count > 0)
				{
					solutionVariables.AddRange(detailSolutionVariables);
				}
			}
			if (warnCardSetVariablies.Count > 0)
			{
				List<WarnMessageVeriable> cardSolutionVariables = (from x in warnCardSetVariablies
				where !x.IsBelongToWarnDataSource
				select x).ToList<WarnMessageVeriable>();
				if (cardSolutionVariables != null && cardSolutionVariables.Count > 0)
				{
					solutionVariables.AddRange(cardSolutionVariables);
				}
			}
			// Single quotes in the id are doubled before quoting, so an id O'B becomes 'O''B'; a
			// null id becomes an empty string.
			string filterClauseWihtKey = pkFieldName + "='" + (parsingContext.WarnSchedule.WarnId ?? string.Empty).Replace("'", "''") + "'";
			SqlBuilderParameter para = new ParameterFilterBuilder().CreateSqlFilterParam(queryInfo, solutionVariables, filterClauseWihtKey);
			DynamicObject[] rows = Data.DBServiceHelper.LoadDynamicObjectData(parsingContext.Context, queryInfo, para);
			if (rows.Length > 0)
			{
				return rows[0];
			}
			return null;
		}

		/// <summary>
		/// Card fields follow the same "WS." rule as display fields in GetWarnDetailSetVariablies
		/// and are read for the same warn id.
		/// </summary>
		private List<WarnMessageVeriable> GetWarnCardSetVariablies(ParsingContext parsingContext)
		{
			List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();
			WarnCardSetFieldCollection warnCardSetFieldByWarnID = ServiceHelper.GetService<Contracts.IWarnService>().GetWarnCardSetFieldByWarnID(parsingContext.Context, ObjectUtils.GetString(parsingContext.WarnSchedule.WarnId));
			IWarnVeriableService service = ServiceHelper.GetService<IWarnVeriableService>();
			foreach (WarnCardSetField cardSetField in warnCardSetFieldByWarnID)
			{
				if (cardSetField.FullKey.StartsWith("WS."))
				{
					List<WarnMessageVeriable> solutionVariables = WarnMessageVeriableHelper.GetVeriablesListFromString("{" + cardSetField.FullKey + "}", parsingContext.IsReportDataSource);
					List<WarnMessageVeriable> veriables = service.GetVeriables(this.Context, parsingContext.WarnSolutionBusinessInfo, parsingContext.WarnDataSourceBusinessInfo, solutionVariables, new string[0]);
					if (veriables.Count > 0)
					{
						variables = WarnMessageVeriableHelper.MegerVeriableListNotRepeat(variables, veriables);
					}
				}
				else
				{
					WarnMessageVeriable item = new WarnMessageVeriable
					{
						Key = cardSetField.FullKey,
						FiledName = cardSetField.Key
					};
					variables.Add(item);
				}
			}
			return variables;
		}

		/// <summary>
		/// Decides whether the extra channels may send. With no stored Dbid it stores the current
		/// one, turns sending on, saves and returns true. A different stored Dbid returns false and
		/// saves EnableSendMsg as false once, if it was on. A matching Dbid returns the stored
		/// flag. The Dbid comparison is ordinal and case-sensitive.
		/// </summary>
		private bool SetIsSendEmailDxYzj()
		{
			bool result = true;
			WarnParamConfigInfo warnParamConfigInfo = ServiceHelper.GetService<Contracts.IWarnService>().GetWarnParamConfigInfo(this.Context);
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnParamConfigInfo.Dbid))
			{
				warnParamConfigInfo.Dbid = this.Context.DBId;
				warnParamConfigInfo.EnableSendMsg = true;
				ServiceHelper.GetService<Contracts.IWarnService>().SaveWarnParamConfig(this.Context, warnParamConfigInfo);
			}
			else
			{
				if (!warnParamConfigInfo.Dbid.Equals(this.Context.DBId))
				{
					result = false;
					if (warnParamConfigInfo.EnableSendMsg)
					{
						warnParamConfigInfo.EnableSendMsg = false;
						ServiceHelper.GetService<Contracts.IWarnService>().SaveWarnParamConfig(this.Context, warnParamConfigInfo);
					}

					Logger.Info("BAS", "备份账套，业务监控默认不发送邮件、短信、云之家、企业微信&&钉钉消息（如果要发送需手动配置保存业务监控参数设置）");
					return result;
				}
				if (!warnParamConfigInfo.EnableSendMsg)
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Saves one BAS_WarnExecRemind row with the bill number, name and execution time. The user
		/// is the solution's modifier, or else its creator, whichever id first parses as an int,
		/// with the administrator as fallback. If no solution row loads, the user is left unset.
		/// The note uses the per-user text when that limit is exceeded and the total text
		/// otherwise.
		/// </summary>
		private void SaveExecuteRemind(ParsingContext parsingContext, int userCount)
		{
			BusinessInfo businessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(this.Context, "BAS_WarnExecRemind");
			Kingdee.BOS.BusinessEntity.Warn.WarnExecRemind warnExecRemind = new Kingdee.BOS.BusinessEntity.Warn.WarnExecRemind(businessInfo.GetDynamicObjectType());
			warnExecRemind["FWarnBillNo"] = parsingContext.WarnSchedule.WarnBillNo;
			warnExecRemind["FWarnName"] = parsingContext.WarnSchedule.WarnName;
			warnExecRemind["FExecuteTime"] = parsingContext.WarnSchedule.DateTimeNow;
			string note = string.Empty;
			string advice = string.Empty;
			OQLFilter oQLFilter = new OQLFilter
			{
				new OQLFilterHeadEntityItem
				{
					EntityKey = "FBillHead",
					FilterString = string.Format("FID='{0}'", (parsingContext.WarnSchedule.WarnId ?? string.Empty).Replace("'", "''"))
				}
			};
			DynamicObject[] solutions = ServiceHelper.GetService<Contracts.IViewService>().Load(this.Context, "BAS_WarnSolution", null, oQLFilter);
			if (solutions.Count<DynamicObject>() > 0)
			{
				int userId = 0;
				// The modifier id wins whenever it parses, even as 0, because the creator is read
				// only when the first parse fails.
				if (int.TryParse(ObjectUtils.GetString(solutions[0]["FModifierId_Id"]), out userId) || int.TryParse(ObjectUtils.GetString(solutions[0]["FCreatorId_Id"]), out userId))
				{
					warnExecRemind["FUserId_Id"] = userId;
				}
				else
				{
					warnExecRemind["FUserId_Id"] = FormConst.AdministratorID;
				}
			}
			if (parsingContext.WarnMessage.MessageSetting.SendMessageRule.ResultMaxNum < parsingContext.WarnMessage.WarnResulCount)
			{
				note = string.Format(ResManager.LoadKDString("每人接收监控消息条数超出了上限{0}（当前每人有{1}条监控消息）", "002002030032809", SubSystemType.BASE, new object[0]), parsingContext.WarnMessage.MessageSetting.SendMessageRule.ResultMaxNum, parsingContext.WarnMessage.WarnResulCount);
				advice = ResManager.LoadKDString("，原因：监控方案设置不合理，建议：调整监控方案监控条件", "002002030032810", SubSystemType.BASE, new object[0]);
			}
			else
			{
				int totalResultMaxNum = 10000;
				if (parsingContext.WarnMessage.MessageSetting != null && parsingContext.WarnMessage.MessageSetting.SendMessageRule != null)
				{
					totalResultMaxNum = parsingContext.WarnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum;
				}
				note = string.Format(ResManager.LoadKDString("监控消息总条数超出了上限{0}（当前接收人有{1}个，每人有{2}条监控消息，消息总数{3}条）", "002002030033027", SubSystemType.BASE, new object[0]), new object[]
				{
					totalResultMaxNum,
					userCount,
					parsingContext.WarnMessage.WarnResulCount,
					userCount * parsingContext.WarnMessage.WarnResulCount
				});
				advice = ResManager.LoadKDString("，原因：监控方案设置不合理，建议：调整监控方案监控条件或减少接收人", "002002030033143", SubSystemType.BASE, new object[0]);
			}
			warnExecRemind["FNote"] = note + advice;
			ServiceHelper.GetService<Contracts.ISaveService>().Save(this.Context, businessInfo, new DynamicObject[]
			{
				warnExecRemind
			}, null, "");
		}

		/// <summary>
		/// Key comparison ignores case. Because each added item joins the searched list, a repeat
		/// key later in toAddVariablies is also skipped.
		/// </summary>
		private void AddOtherMsgVariablies(List<WarnMessageVeriable> messageVariablies, List<WarnMessageVeriable> toAddVariablies)
		{
			foreach (WarnMessageVeriable toaddvar in toAddVariablies)
			{
				WarnMessageVeriable warnMessageVeriable = messageVariablies.FirstOrDefault((WarnMessageVeriable c) => toaddvar.Key.ToUpperInvariant() == c.Key.ToUpperInvariant());
				if (warnMessageVeriable == null)
				{
					messageVariablies.Add(toaddvar);
				}
			}
		}

		/// <summary>
		/// Reads the saved SQL report condition, a JSON array whose objects carry KeyWord and
		/// Value, and adds one filter row for each item whose keyword matches a report keyword. It
		/// runs the direct SQL query and stores the resulting table on the message. The report
		/// service is closed in the finally block even when loading fails.
		/// </summary>
		private void LoadSQLRptData(ParsingContext parsingContext, ExcuteWarnParseEventArgs args)
		{
			ISQLReportService sQLReportService = ServiceFactory.GetSQLReportService(parsingContext.Context);
			SQLFilterParameter sQLFilterParameter = new SQLFilterParameter();
			FormMetadata warnDataSourceMetadata = parsingContext.WarnDataSourceMetadata;
			SysReportForm sysReportForm = warnDataSourceMetadata.BusinessInfo.GetForm() as SysReportForm;
			try
			{
				string wCPKId = parsingContext.WarnSchedule.WCPKId;
				Kingdee.BOS.BusinessEntity.Warn.WarnSqlRptCondition warnSqlRptCondition = ServiceFactory.GetService<Contracts.IWarnService>(parsingContext.Context).QuerysqlRptCondition(parsingContext.Context, wCPKId);
				JSONArray jSONArray = new JSONArray();
				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnSqlRptCondition.Condition))
				{
					// An empty or whitespace condition leaves the array empty, so no filter rows
					// are added and the query runs without them.
					jSONArray = KDObjectConverter.DeserializeObject<JSONArray>(warnSqlRptCondition.Condition);
				}
				foreach (RptKeyWordField keyWordField in sysReportForm.SQLDataSource.KeyWordList)
				{
					SQLFilterField field = new SQLFilterField();
					field.Caption = keyWordField.Name;
					field.IsAllowInput = keyWordField.IsAllowInput;
					field.IsMultiSelect = keyWordField.IsMultiSelect;
					field.KeyWord = keyWordField.KeyWord;
					foreach (object conditionItem in jSONArray)
					{
						JSONObject jSONObject = KDObjectConverter.DeserializeObject<JSONObject>(ObjectUtils.GetString(conditionItem));
						if (field.KeyWord == ObjectUtils.GetString(jSONObject["KeyWord"]))
						{
							SQLFilterRow item = new SQLFilterRow(field, ObjectUtils.GetString(jSONObject["Value"]), (string)field.Caption, false);
							sQLFilterParameter.SQLFilterRows.Add(item);
						}
					}
				}
				SqlReportQueryResult sqlReportQueryResult = sQLReportService.CreateDirectSqlData(parsingContext.Context, sQLFilterParameter, sysReportForm.SQLDataSource);
				DataTable dataTable = new DataTable();
				// When the query returns no table but names a result table, every row of that
				// table is read. With neither, an empty DataTable is stored, which later counts as
				// no data.
				if (sqlReportQueryResult.DataSource == null)
				{
					if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(sqlReportQueryResult.TableName))
					{
						DataSet dataSet = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(parsingContext.Context, string.Format("SELECT * FROM {0}", sqlReportQueryResult.TableName));
						if (dataSet != null && dataSet.Tables.Count > 0)
						{
							dataTable = dataSet.Tables[0];
						}
					}
				}
				else
				{
					dataTable = sqlReportQueryResult.DataSource;
				}
				args.WarnMessage.WarnObjectSysReportData = dataTable;
				args.WarnMessage.WarnObjectDataCollection = new WarnDataTable(dataTable);
			}
			finally
			{
				ServiceFactory.CloseService(sQLReportService);
			}
		}
	}
}
