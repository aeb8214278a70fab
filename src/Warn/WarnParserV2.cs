/*
 * Runs one scheduled business-monitoring schedule end to end and returns a WarnParseRunResult
 * describing how it ended. OnCreateParsingContext loads the metadata and builds a ParsingContext;
 * ParseExecute then passes that context through a fixed chain of virtual steps: before-parse,
 * solution variables, condition, data load, message build, before-send, send and after-send.
 * Plug-in events fire around these steps through PlugInProxy. The steps share state only through
 * the ParsingContext and the WarnHelper and PlugInProxy fields set while the context is built, so
 * context creation must come first. A step stops the run by throwing a KDException whose code is
 * an ExecuteStatus name, and ParseExecute turns that into a failed or terminated result and
 * records it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Kingdee.BOS.App.Core.Warn.Builder;
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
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
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.ServiceHelper;
using Kingdee.BOS.WorkflowMember;
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using ExecuteStatus = Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteStatus;
using ExecuteType = Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteType;

namespace Kingdee.BOS.App.Core.Warn
{
	/// <summary>
	/// WarnHelper and PlugInProxy are reassigned by every OnCreateParsingContext call, so one
	/// instance runs one schedule at a time; the receiver overrides and ExecuteType must be set
	/// before ParseExecute is called.
	/// </summary>
	public class WarnParserV2 : IWarnScheduleParser
	{
		/// <summary>
		/// The context given here is used for every service, metadata and database call the parser
		/// makes.
		/// </summary>
		public WarnParserV2(Context ctx)
		{
			this.Context = ctx;
		}

		/// <summary>
		/// The stored ids become receivers only when the message setting has no normal receivers.
		/// While the field is non-null, it also suppresses the missing-receiver check in
		/// OnCreateWarnMessage.
		/// </summary>
		public void SetTestUserIds(List<long> testUserids)
		{
			this.TestUserids = testUserids;
		}

		public Context Context { get; private set; }

		/// <summary>
		/// Any value assigned from outside is replaced once OnCreateParsingContext runs, so
		/// plug-ins come only from the warn form's WarnAppPlugins.
		/// </summary>
		public WarnServicePlugInProxy PlugInProxy { get; set; }

		/// <summary>
		/// Passed to WarnWriter when the result is recorded; it keeps the enum default unless
		/// SetWarnExecuteType is called first.
		/// </summary>
		public ExecuteType ExecuteType { get; private set; }

		/// <summary>
		/// Writes the same field as SetTestUserIds, so whichever of the two is called last decides
		/// the receiver override.
		/// </summary>
		public void SetMessageSendUserIds(List<long> userids)
		{
			this.TestUserids = userids;
		}

		public void SetWarnExecuteType(ExecuteType executeType)
		{
			this.ExecuteType = executeType;
		}

		/// <summary>
		/// Never throws for step failures: each exception is caught and folded into the returned
		/// result, and the finally block records the result whenever a message exists. IsSuccessful
		/// becomes true only when every step returns.
		/// </summary>
		public WarnParseRunResult ParseExecute(WarnSchedule warnSchedule)
		{
			WarnParserHelper.Debug("the warn id '{0}' is being parse.", new object[]
			{
				warnSchedule.WarnId
			});
			// The status starts as Succeed; only the catch blocks or ExceptionProcessor change it,
			// so a run that completes keeps Succeed.
			WarnParseRunResult warnParseRunResult = new WarnParseRunResult(ExecuteStatus.Succeed);
			warnParseRunResult.TimeSpan.Start();
			// Kept false until the last step has returned, so a run that fails partway through
			// reports unsuccessful even when ExceptionProcessor leaves a non-failed status.
			warnParseRunResult.IsSuccessful = false;
			warnParseRunResult.MessageParameters["W.FWARNNAME"] = warnSchedule.WarnName;
			// Declared outside the try so that catch and finally can tell whether context creation
			// got as far as producing a message.
			ParsingContext parsingContext = null;
			try
			{
				// Besides the context, this call sets WarnHelper and PlugInProxy, which every
				// later step depends on.
				parsingContext = this.OnCreateParsingContext(this.Context, warnSchedule);
				WarnParserHelper.Debug("the warn id '{0}'  CreateParsingContext.", new object[]
				{
					warnSchedule.WarnId
				});
				this.OnBeforeParse(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' BeforeParseWarnSchedule.", new object[]
				{
					warnSchedule.WarnId
				});
				// Must follow OnBeforeParse: GetWarnSolutionDynamicData filters MessageVariablies,
				// which OnBeforeParse fills. The next line replaces the empty dictionary that
				// OnBeforeParse leaves in WarnSolutionVariableValues.
				parsingContext.WarnSolutionDynamicData = this.GetWarnSolutionDynamicData(parsingContext);
				parsingContext.WarnMessage.WarnSolutionVariableValues = this.CreateWarnSolutionVariables(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' CreateWarnSolutionVariables.", new object[]
				{
					warnSchedule.WarnId
				});
				// Must precede OnPraseWarnMessage, because LoadData reads the Para that
				// InitializeWarnCondition places on WcParseArgs.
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
				this.OnBeforeSendWarnMessage(parsingContext);
				WarnParserHelper.Debug("the warn id '{0}' BeforeSendWarnMessage.", new object[]
				{
					warnSchedule.WarnId
				});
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
				// ExceptionProcessor is used only when a message exists. Failures raised before
				// the context exists, for example from OnCreateWarnMessage, get the generic
				// run-error code and the raw exception text instead.
				ExceptionProcessor exceptionProcessor = new ExceptionProcessor();
				if (parsingContext != null && parsingContext.WarnMessage != null)
				{
					warnParseRunResult = exceptionProcessor.ParseKDExceptionOld(ex, parsingContext.WarnMessage, warnParseRunResult);
				}
				else
				{
					warnParseRunResult.ExecuteStatus = ExecuteStatus.Failed;
					warnParseRunResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_ERROR";
					warnParseRunResult.Message = (ex.Message ?? string.Empty);
				}
				// Called for every KDException once a context exists, whatever the exception's
				// code.
				if (parsingContext != null)
				{
					new ExcuteWarnParseResultRecord().RecordOutNumberResult(this.Context, warnSchedule, warnParseRunResult, parsingContext.WarnMessage);
				}
				Logger.Info("BAS", string.Format("excuting warn parse is kd KDException.msg:{0},stack:{1}", ex.Message, ex.StackTrace));
				WarnParserHelper.Debug("the warn schedule warnid '{0}' is business error .stack:msg:{1};stack:{2}", new object[]
				{
					warnSchedule.WarnId,
					ex.Message,
					ex.StackTrace
				});
			}
			catch (Exception ex)
			{
				warnParseRunResult.ExecuteStatus = ExecuteStatus.Failed;
				warnParseRunResult.Message = (ex.Message ?? string.Empty);
				// An aborted thread counts as a timeout only after more than 50 seconds have
				// passed. An abort at 55 seconds gets the timeout code and the localized advice to
				// narrow the condition; an abort at 10 seconds keeps the raw exception text.
				if (ex is ThreadAbortException && warnParseRunResult.TimeSpan.RealTimeSpan.TotalSeconds > 50.0)
				{
					warnParseRunResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_TIMEOUT";
					warnParseRunResult.Message = ResManager.LoadKDString("业务监控执行失败,原因可能是方案执行超时，当前监控方案的数据量过大，请调整监控条件缩小监控数据量后重新执行！", "002002030034886", SubSystemType.BASE, new object[0]);
				}
				// A non-empty message gets a localized separator placed in front of it before it
				// goes into the prefix template; an empty one is inserted as "".
				warnParseRunResult.Message = string.Format(ResManager.LoadKDString("业务监控执行失败：{0}", "002002030024345", SubSystemType.BASE, new object[0]), warnParseRunResult.Message.IsEmpty() ? "" : (ResManager.LoadKDString("：", "002002030013315", SubSystemType.BASE, new object[0]) + warnParseRunResult.Message));
				Logger.Error("BAS", string.Format("excuting warn id '{0}' parse is error.", warnSchedule.WarnId), ex);
			}
			finally
			{
				warnParseRunResult.TimeSpan.Stop();
				// Messages longer than 300 characters are cut to their first 295 characters plus
				// "...", so a 400-character message becomes 298 characters. Messages of up to 300
				// characters are left as they are.
				if (!ObjectUtils.IsNullOrEmpty(warnParseRunResult.Message) && warnParseRunResult.Message.Length > 300)
				{
					warnParseRunResult.Message = warnParseRunResult.Message.Substring(0, 295) + "...";
				}
				// Persisted only when a message exists, so a run that fails before its message is
				// created is reported only through the returned result and the log.
				if (parsingContext != null && parsingContext.WarnMessage != null)
				{
					this.RecordParserResult(warnParseRunResult, parsingContext.WarnMessage, warnSchedule);
				}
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
		/// Measures its own elapsed time from its start, so the 50-second timeout test covers only
		/// this step. Failures come back as Successful = false with a localized message instead of
		/// being thrown.
		/// </summary>
		private ResultInfo<string> RecordWarnMessageWhenOutOff(WarnSchedule warnSchedule, ParsingContext parsingContext)
		{
			WarnScheduleExecuteTimeSpan warnScheduleExecuteTimeSpan = new WarnScheduleExecuteTimeSpan();
			warnScheduleExecuteTimeSpan.Start();
			ResultInfo<string> resultInfo = new ResultInfo<string>();
			resultInfo.Successful = true;
			try
			{
				List<UserMember> warnMessageNomalReceivers = new WarnMessageReceiverService().GetWarnMessageNomalReceivers(this.Context, parsingContext.WarnMessage);
				new WarnWriter(this.Context).RecordWarnMessageWhenOutOff(warnMessageNomalReceivers, parsingContext.WarnMessage, warnSchedule);
			}
			catch (Exception ex)
			{
				resultInfo.Message = (ex.Message ?? "").ToString();
				// Both branches overwrite the raw message assigned above, so the exception text
				// reaches only the error log.
				if (ex is ThreadAbortException && warnScheduleExecuteTimeSpan.RealTimeSpan.TotalSeconds > 50.0)
				{
					resultInfo.Message = string.Format(ResManager.LoadKDString("业务监控执行失败：{0}", "002002030024345", SubSystemType.BASE, new object[0]), ResManager.LoadKDString("原因可能是方案执行超时，当前监控方案的数据量过大，请调整监控条件缩小监控数据量后重新执行！", "002420000006231", SubSystemType.BASE, new object[0]));
				}
				else
				{
					resultInfo.Message = ResManager.LoadKDString("业务监控未知异常", "002002030032824", SubSystemType.BASE, new object[0]);
				}
				resultInfo.Successful = false;
				Logger.Error("BAS", string.Format("excuting warn id '{0}' record parse outofwarnnumber is error.", warnSchedule.WarnId), ex);
			}
			return resultInfo;
		}

		/// <summary>
		/// Loads three forms: the warn object, the data-source form named by the warn object's
		/// WarnForm, and the fixed solution form. It then wires the helper and plug-ins, builds the
		/// message and context, and fills in the receivers, key fields, merge-title items,
		/// light-app setting and variable reader. The warn object form must be a WarnForm.
		/// </summary>
		protected virtual ParsingContext OnCreateParsingContext(Context ctx, WarnSchedule warnSchedule)
		{
			FormMetadata warnObjectMetadata = WarnParserHelper.GetFormMetadata(ctx, warnSchedule.WarnObject);
			BusinessInfo warnObjectBusinessInfo = (warnObjectMetadata == null) ? null : warnObjectMetadata.BusinessInfo;
			WarnForm warnForm = warnObjectBusinessInfo.GetForm() as WarnForm;
			FormMetadata dataSourceMetadata = WarnParserHelper.GetFormMetadata(ctx, warnForm.DataSourceId);
			FormMetadata solutionMetadata = WarnParserHelper.GetFormMetadata(ctx, "BAS_WarnSolution");
			BusinessInfo solutionBusinessInfo = solutionMetadata.BusinessInfo;
			this.WarnHelper = new WarnHelper(this.Context, warnObjectBusinessInfo, dataSourceMetadata, solutionBusinessInfo);
			// Each plug-in gets the context and helper before the proxy wraps the list, so it is
			// ready before the first event fires.
			List<AbstractWarnServicePlugIn> plugIns = this.CreateWarnServicePlugIns(warnObjectBusinessInfo);
			foreach (AbstractWarnServicePlugIn plugIn in plugIns)
			{
				plugIn.SetContext(this.Context, this.WarnHelper);
			}
			this.PlugInProxy = new WarnServicePlugInProxy(plugIns);
			WarnParserHelper.Debug("the warn service plugnin list count:{0}.the first type:{1}", new object[]
			{
				plugIns.Count,
				(plugIns.Count > 0) ? plugIns.FirstOrDefault<AbstractWarnServicePlugIn>().GetType().FullName : string.Empty
			});
			WarnParserHelper.Debug("the warn schedule warnid '{0}' CreateWarnMessage.", new object[]
			{
				warnSchedule.WarnId
			});
			WarnMessage warnMessage = this.OnCreateWarnMessage(warnSchedule);
			WarnSoultionData soultionData = new WarnSoultionData(warnSchedule.ScheduleId, solutionMetadata, warnObjectMetadata, dataSourceMetadata);
			ParsingContext parsingContext = new ParsingContext(ctx, soultionData, warnMessage, warnSchedule);
			// The default org field is looked up only for non-report sources. It stays null for
			// reports, and ParseCreateMessage relies on that null when it picks the message
			// builder type.
			if (!parsingContext.IsReportDataSource)
			{
				parsingContext.DataSourceOrgField = MetadataHelper.GetBusinessDefaultOrgField(parsingContext.WarnDataSourceBusinessInfo);
			}
			// Filled here because CreateWarnMessageVariablies, called in OnBeforeParse, turns
			// these receivers into message variables.
			parsingContext.ReceiverMembers = this.GetAllWanrMessageReceviers(warnMessage);
			parsingContext.WarnDataFiledKeyValues = this.WarnHelper.WarnDataKeyValueFieldNames;
			// For bill-style sources the data-source primary key is appended to the key fields
			// unless it is already there, so every loaded row can be identified without a
			// duplicate select.
			if (!parsingContext.IsReportDataSource)
			{
				string pkFieldName = dataSourceMetadata.BusinessInfo.GetForm().PkFieldName;
				if (!parsingContext.WarnDataFiledKeyValues.Contains(pkFieldName))
				{
					parsingContext.WarnDataFiledKeyValues.Add(pkFieldName);
				}
			}
			// SetMergeTitleInfo removes the Group. and SUM. prefixes from the stored merge title
			// and records the items it found in MergeTitleInfo. Later variable parsing therefore
			// sees plain {entity.field} placeholders.
			string mergeTitleSetting = warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
			warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting = this.SetMergeTitleInfo(parsingContext.MergeTitleInfo, mergeTitleSetting);
			parsingContext.WarnLightAppSetting = LightAppSettingProviderFactory.Create().GetWarnLightAppSetting(ctx, warnSchedule.WarnId);
			WarnVariableFieldContainer warnVariableFieldContainer = new WarnVariableFieldContainer(parsingContext.WarnSoultionData);
			// The setting's summary fields are resolved even when the setting is then dropped for
			// a blank title or content format. The local copy keeps the second check from reading
			// a setting that the first check has already nulled.
			if (parsingContext.WarnLightAppSetting != null)
			{
				warnVariableFieldContainer.SetWarnVariaFormFiled(parsingContext.WarnLightAppSetting.AllSummaryVariableFields);
				WarnLightAppSetting warnLightAppSetting = parsingContext.WarnLightAppSetting;
				if (warnLightAppSetting.Title.IsNullOrEmptyOrWhiteSpace())
				{
					parsingContext.WarnLightAppSetting = null;
				}
				if (warnLightAppSetting.ContentFormat.IsNullOrEmptyOrWhiteSpace())
				{
					parsingContext.WarnLightAppSetting = null;
				}
			}
			// The value falls back to 2052 when the context carries no locale, and the user locale
			// takes precedence over the log locale.
			int lcid = 2052;
			if (ctx.UserLocale != null)
			{
				lcid = ctx.UserLocale.LCID;
			}
			else if (ctx.LogLocale != null)
			{
				lcid = ctx.LogLocale.LCID;
			}
			parsingContext.VariableValueReader = VariableValueReaderFactrory.Create();
			parsingContext.VariableValueReader.SetLCID(lcid);
			return parsingContext;
		}

		/// <summary>
		/// With no message id, the message comes back without a MessageSetting. Otherwise a missing
		/// setting, or a setting that lacks receivers, title or content, throws
		/// MessageSettingMissing.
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
				throw new KDException(ExecuteStatus.MessageSettingMissing.ToString(), "");
			}
			// Each template puts the text gathered so far at {0} in front of its own note. With
			// receivers and content both missing, the final text reads as the receiver note
			// followed by the content note.
			string missingSettings = string.Empty;
			// The receiver check is skipped whenever TestUserids is non-null, even if that list is
			// empty.
			if ((warnMessageSetting.Receivers == null || warnMessageSetting.Receivers.Receivers == null || warnMessageSetting.Receivers.Receivers.Count == 0) && this.TestUserids == null)
			{
				missingSettings = string.Format(ResManager.LoadKDString("{0}缺失接收人设置;", "002002030021241", SubSystemType.BASE, new object[0]), missingSettings);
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
				throw new KDException(ExecuteStatus.MessageSettingMissing.ToString(), missingSettings);
			}
			return warnMessage;
		}

		/// <summary>
		/// Gathers every placeholder variable from the merge title, title, content and receivers,
		/// plus the variables for plug-in key fields. The variable service resolves them into
		/// MessageVariablies, and they are registered in AllVariableFieldCollection with their form
		/// fields attached. A plug-in that sets Cancel stops the run as Terminate.
		/// </summary>
		protected virtual void OnBeforeParse(ParsingContext parsingContext)
		{
			List<WarnMessageVeriable> veriables = this.CreateWarnMessageVariablies(parsingContext, parsingContext.WarnMessage);
			BeforeParseWarnMessageEventArgs eventArgs = new BeforeParseWarnMessageEventArgs(parsingContext.WarnSchedule, parsingContext.WarnMessage, parsingContext.WarnDataFiledKeyValues, parsingContext.WarnSoultionData, parsingContext.Context);
			this.WarnHelper.SetBeforeParseWarnMessageForMobile(this.Context, eventArgs);
			this.PlugInProxy.FireBeforeParseWarnMessage(eventArgs);
			if (eventArgs.Cancel)
			{
				throw new KDException(ExecuteStatus.Terminate.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
			}
			// Runs after the plug-in event so that any key fields the plug-in adds to the event
			// args also become variables.
			List<WarnMessageVeriable> source = this.ParseBeforeEventWarnMessageVeriableList(parsingContext, eventArgs);
			veriables.AddRange(source);
			IWarnVeriableService service = ServiceHelper.GetService<IWarnVeriableService>();
			parsingContext.WarnMessage.MessageVariablies = service.GetVeriables(this.Context, parsingContext.WarnSolutionBusinessInfo, parsingContext.WarnDataSourceBusinessInfo, veriables, new string[0]);
			// This empty dictionary is a placeholder; ParseExecute replaces it with the values
			// computed from the solution row.
			parsingContext.WarnMessage.WarnSolutionVariableValues = new Dictionary<string, string>();
			// Names are upper-cased with the invariant culture, and each variable is tagged as
			// belonging either to the data source or to the solution entities according to
			// IsBelongToWarnDataSource.
			List<WarnVariableField> fileds = (from c in parsingContext.WarnMessage.MessageVariablies
			select new WarnVariableField(c.FiledName.ToUpperInvariant())
			{
				FormField = c.Field,
				WarnVariableType = (c.IsBelongToWarnDataSource ? WarnVariableType.BelongToWarnDataSource : WarnVariableType.BelongToWarnSolutionEntities),
				MessageVeriable = c,
				Key = c.Key
			}).ToList<WarnVariableField>();
			parsingContext.AllVariableFieldCollection.AddRangeMegerFieldName(fileds);
			WarnLightAppSetting warnLightAppSetting = parsingContext.WarnLightAppSetting;
			if (warnLightAppSetting != null)
			{
				// Repeats the blank title and format test from context creation. The summary
				// fields below are read from the local copy, so they are still registered even if
				// the setting is dropped here.
				if (warnLightAppSetting.Title.IsNullOrEmptyOrWhiteSpace() || warnLightAppSetting.ContentFormat.IsNullOrEmptyOrWhiteSpace())
				{
					parsingContext.WarnLightAppSetting = null;
				}
				parsingContext.AllVariableFieldCollection.AddRangeMegerFieldName((from c in warnLightAppSetting.AllSummaryVariableFields
				select c).ToList<WarnVariableField>());
			}
			this.SetWarnVariaFormFiled(parsingContext.WarnSoultionData, parsingContext.AllVariableFieldCollection);
		}

		/// <summary>
		/// Builds the condition and its query parameter, lets plug-ins react, and then ANDs any
		/// plug-in filter onto the condition. An empty plug-in filter leaves the condition
		/// unchanged.
		/// </summary>
		protected virtual void OnParseWarnCondition(ParsingContext parsingContext)
		{
			parsingContext.WarnCondition = this.CreateWarnCondition(parsingContext);
			this.InitializeWarnCondition(parsingContext);
			this.PlugInProxy.FireAfterWarnConditionParse(parsingContext.WcParseArgs);
			AfterWarnConditionParseArgs wcParseArgs = parsingContext.WcParseArgs;
			WarnCondition warnCondition = parsingContext.WarnCondition;
			QueryInfo queryInfo = parsingContext.WarnDataSourceQueryInfo.QueryInfo;
			if (wcParseArgs is AfterRptWarnConditionParseArgs)
			{
				AfterRptWarnConditionParseArgs afterRptWarnConditionParseArgs = wcParseArgs as AfterRptWarnConditionParseArgs;
				if (!string.IsNullOrEmpty(afterRptWarnConditionParseArgs.Filter))
				{
					// For report sources the joined filter is also written into
					// Para.FilterParameter, because LoadData sends that Para to the report.
					warnCondition.FilterString = warnCondition.FilterString.JoinFilterString(afterRptWarnConditionParseArgs.Filter, "AND");
					afterRptWarnConditionParseArgs.Para.FilterParameter.FilterString = warnCondition.FilterString;
					return;
				}
			}
			else if (wcParseArgs is AfterInvoiceWarnConditionParseArgs)
			{
				AfterInvoiceWarnConditionParseArgs afterInvoiceWarnConditionParseArgs = wcParseArgs as AfterInvoiceWarnConditionParseArgs;
				if (!string.IsNullOrEmpty(afterInvoiceWarnConditionParseArgs.Filter))
				{
					// For bill sources the plug-in filter's {entity.field} placeholders are turned
					// into real column names first. The joined filter then goes into
					// FilterClauseWihtKey, which is the part of Para that LoadData uses.
					afterInvoiceWarnConditionParseArgs.Filter = this.FormatFilterString(afterInvoiceWarnConditionParseArgs.Filter, queryInfo, afterInvoiceWarnConditionParseArgs.Para);
					warnCondition.FilterString = warnCondition.FilterString.JoinFilterString(afterInvoiceWarnConditionParseArgs.Filter, "AND");
					afterInvoiceWarnConditionParseArgs.Para.FilterClauseWihtKey = warnCondition.FilterString;
				}
			}
		}

		/// <summary>
		/// Loads the monitored rows, links light-app summary fields to the loaded column names, and
		/// then lets plug-ins handle the loaded data.
		/// </summary>
		protected virtual void OnPraseWarnMessage(ParsingContext parsingContext)
		{
			ExcuteWarnParseEventArgs excuteWarnParseEventArgs = new ExcuteWarnParseEventArgs(parsingContext.WarnSchedule, parsingContext.WarnCondition, parsingContext.WarnMessage, parsingContext.WarnSoultionData, parsingContext.Context);
			WarnObjectDataCollection warnObjectDataCollection = this.LoadData(parsingContext, excuteWarnParseEventArgs);
			this.SetLightAppSettingVariableSelectFields(parsingContext, warnObjectDataCollection, parsingContext.WarnLightAppSetting);
			this.PlugInProxy.FireExcuteWarnParse(excuteWarnParseEventArgs);
		}

		/// <summary>
		/// Builds the message items, lets plug-ins adjust them, and then drops user messages that
		/// no longer have a matching item. A missing or empty item list is tested before the
		/// plug-in's Cancel flag, so it is reported as MessageItemMissing even when a plug-in also
		/// cancelled.
		/// </summary>
		protected virtual void OnAfterParseWarn(ParsingContext parsingContext)
		{
			AfterParseWarnMessageEventArgs afterParseWMsgEvnentArgs = new AfterParseWarnMessageEventArgs(parsingContext.WarnSoultionData, parsingContext.WarnSchedule, parsingContext.WarnMessage, parsingContext.Context);
			this.ParseCreateMessage(parsingContext, afterParseWMsgEvnentArgs);
			this.PlugInProxy.FireAfterParseWarnMessage(afterParseWMsgEvnentArgs);
			this.AfterPaserResetWarnMessage(parsingContext.WarnMessage);
			if (parsingContext.WarnMessage.MessageEntityList == null || parsingContext.WarnMessage.MessageEntityList.Cast<object>().Count<object>() == 0)
			{
				throw new KDException(ExecuteStatus.MessageItemMissing.ToString(), "");
			}
			if (afterParseWMsgEvnentArgs.Cancel)
			{
				throw new KDException(ExecuteStatus.Terminate.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
			}
		}

		/// <summary>
		/// Gives plug-ins a final chance to stop the run, as Terminate, before anything is sent.
		/// </summary>
		public virtual void OnBeforeSendWarnMessage(ParsingContext parsingContext)
		{
			BeforeSendWarnMessageEventArgs eventArgs = new BeforeSendWarnMessageEventArgs(parsingContext.WarnSchedule, parsingContext.WarnMessage, parsingContext.WarnSoultionData, parsingContext.Context);
			this.PlugInProxy.FireBeforeSendWarnMessage(eventArgs);
			if (eventArgs.Cancel)
			{
				throw new KDException(ExecuteStatus.Terminate.ToString(), ResManager.LoadKDString("插件取消解析消息", "002002030021242", SubSystemType.BASE, new object[0]));
			}
		}

		/// <summary>
		/// The normal send always runs; the light-app send runs only when the light-app setting
		/// survived the title and format checks made earlier.
		/// </summary>
		protected virtual void OnSendWarnMessage(ParsingContext parsingContext)
		{
			NomalSendWarnMessgeHanlder nomalSendWarnMessgeHanlder = new NomalSendWarnMessgeHanlder(parsingContext);
			nomalSendWarnMessgeHanlder.SendMessage();
			if (parsingContext.WarnLightAppSetting != null)
			{
				LightAppMessageSendHanlder lightAppMessageSendHanlder = new LightAppMessageSendHanlder(parsingContext);
				lightAppMessageSendHanlder.SendMessage();
			}
		}

		/// <summary>
		/// Passes the collection of sent messages from the context to plug-ins after sending; this
		/// step cannot cancel anything.
		/// </summary>
		public virtual void OnAfterSendWarnMessage(ParsingContext parsingContext)
		{
			AfterSendWarnMessageEventArgs eventArgs = new AfterSendWarnMessageEventArgs(parsingContext.WarnSoultionData, parsingContext.WarnMessage, parsingContext.WarnSendMessageCollection, parsingContext.Context);
			this.PlugInProxy.FireAfterSendWarnMessage(eventArgs);
		}

		/// <summary>
		/// Builds the query parameter that LoadData uses and stores it both on WcParseArgs and in
		/// WarnDataFilterParameter. WcParseArgs must already hold the subtype that matches
		/// IsReportDataSource, because the as-casts are used without a null check.
		/// </summary>
		protected virtual void InitializeWarnCondition(ParsingContext parsingContext)
		{
			if (parsingContext.IsReportDataSource)
			{
				AfterRptWarnConditionParseArgs afterRptWarnConditionParseArgs = (parsingContext.WcParseArgs as AfterRptWarnConditionParseArgs);
				// Report sources skip the sequence columns and select-key additions and use only
				// the condition's filter string.
				RptParams rptParams = new ParameterFilterBuilder().CreateReportFilterParam(parsingContext.Context, parsingContext.WarnDataSourceBusinessInfo, parsingContext.WarnCondition.FilterString);
				afterRptWarnConditionParseArgs.Para = rptParams;
				parsingContext.WarnDataFilterParameter = new WarnDataFilterParameter(rptParams);
				return;
			}
			AfterInvoiceWarnConditionParseArgs afterInvoiceWarnConditionParseArgs = (parsingContext.WcParseArgs as AfterInvoiceWarnConditionParseArgs);
			// Sequence columns for message variables are added first. The light-app overload below
			// then skips any sequence column that is already selected.
			this.AddFSeqToQyryInofo(parsingContext, parsingContext.WarnMessage, parsingContext.WarnDataSourceQueryInfo.QueryInfo);
			if (parsingContext.WarnLightAppSetting != null)
			{
				this.AddFSeqToQyryInofo(parsingContext, parsingContext.WarnLightAppSetting.AllSummaryVariableFields, parsingContext.WarnDataSourceQueryInfo.QueryInfo);
			}
			AnalyzeCommonFilter analyzeCommonFilter = new AnalyzeCommonFilter();
			// The condition is turned into a form filter string only after the sequence fields are
			// in the QueryInfo.
			string formFilterString = analyzeCommonFilter.GetFormFilterString(this.Context, parsingContext.WarnDataSourceMetadata, parsingContext.WarnCondition, parsingContext.WarnDataSourceQueryInfo.QueryInfo);
			parsingContext.WarnCondition.FilterString = formFilterString;
			List<WarnNameVariableField> warnSummaryVariableFields = new List<WarnNameVariableField>();
			if (parsingContext.WarnLightAppSetting != null)
			{
				warnSummaryVariableFields = parsingContext.WarnLightAppSetting.AllSummaryVariableFields;
			}
			else
			{
				warnSummaryVariableFields = new List<WarnNameVariableField>();
			}
			ParameterFilterBuilder parameterFilterBuilder = new ParameterFilterBuilder();
			// Only the variables that belong to the data source go into the select list; solution
			// variables are loaded separately by GetWarnSolutionDynamicData.
			SqlBuilderParameter sqlBuilderParameter = parameterFilterBuilder.CreateDataSourceSqlFilterParam(parsingContext.WarnDataSourceQueryInfo.QueryInfo, parsingContext.WarnMessage.MessageVariablies.Where((WarnMessageVeriable x) => x.IsBelongToWarnDataSource).ToList<WarnMessageVeriable>(), warnSummaryVariableFields, parsingContext.WarnCondition.FilterString);
			if (parsingContext.WarnDataFiledKeyValues != null)
			{
				parameterFilterBuilder.AddSelectKey(sqlBuilderParameter, parsingContext.WarnDataFiledKeyValues);
			}
			if (parsingContext.DataSourceOrgField != null)
			{
				parameterFilterBuilder.AddSelectKey(sqlBuilderParameter, new List<Field>
				{
					parsingContext.DataSourceOrgField
				});
			}
			// Set before OnParseWarnCondition fires its plug-in event, so plug-ins see and can
			// change this parameter.
			afterInvoiceWarnConditionParseArgs.Para = sqlBuilderParameter;
			parsingContext.WarnDataFilterParameter = new WarnDataFilterParameter(sqlBuilderParameter);
		}

		/// <summary>
		/// Rejects the run when there are too many results or no data, then picks a builder type
		/// and stores the built item list on the message.
		/// </summary>
		protected virtual void ParseCreateMessage(ParsingContext parsingContext, AfterParseWarnMessageEventArgs afterParseWMsgEvnentArgs)
		{
			// With ResultMaxNum 100, a count of 150 throws OutputQuantity, while a count of
			// exactly 100 passes.
			if (parsingContext.WarnMessage.MessageSetting.SendMessageRule.ResultMaxNum < parsingContext.WarnMessage.WarnResulCount)
			{
				throw new KDException(ExecuteStatus.OutputQuantity.ToString(), "");
			}
			if (parsingContext.WarnMessage.IsWarnDataEmpty)
			{
				throw new KDException(ExecuteStatus.WarnDataMissing.ToString(), "");
			}
			// Type 1 is used without authorization control. With authorization control, type 2 is
			// used for report sources or when there is no org field, and type 3 otherwise.
			int messageItemBuildType = 1;
			if (parsingContext.IsAuthorizationControl)
			{
				if (parsingContext.IsReportDataSource || parsingContext.DataSourceOrgField == null)
				{
					messageItemBuildType = 2;
				}
				else
				{
					messageItemBuildType = 3;
				}
			}
			IWarnMessageItemBuilder iwarnMessageItemBuilder = new WarnMessageBuilderFactory().Create(messageItemBuildType, parsingContext);
			parsingContext.WarnMessage.MessageEntityList = iwarnMessageItemBuilder.CreateMessageItemList();
		}

		/// <summary>
		/// Report sources load a DataTable through the report Para, and bill-style sources load
		/// DynamicObject rows through the SQL Para. Either way the raw data and a common wrapper
		/// are both stored on the message, and the wrapper is returned.
		/// </summary>
		protected virtual WarnObjectDataCollection LoadData(ParsingContext parsingContext, ExcuteWarnParseEventArgs args)
		{
			if (parsingContext.IsReportDataSource)
			{
				DataTable dataTable = DBServiceHelper.LoadReportData(parsingContext.Context, parsingContext.WarnDataSourceBusinessInfo, (parsingContext.WcParseArgs as AfterRptWarnConditionParseArgs).Para);
				args.WarnMessage.WarnObjectSysReportData = dataTable;
				args.WarnMessage.WarnObjectDataCollection = new WarnDataTable(dataTable);
			}
			else
			{
				DynamicObject[] rows = DBServiceHelper.LoadDynamicObjectData(parsingContext.Context, parsingContext.WarnDataSourceQueryInfo.QueryInfo, (parsingContext.WcParseArgs as AfterInvoiceWarnConditionParseArgs).Para);
				args.WarnMessage.WarnObjectDynamicObjects = rows;
				args.WarnMessage.WarnObjectDataCollection = new WarnDynamicObjectCollection(rows);
			}
			return args.WarnMessage.WarnObjectDataCollection;
		}

		/// <summary>
		/// Each key field name supplied by plug-ins becomes a placeholder and then a variable. A
		/// name that cannot be resolved stops the run as Terminate and names the field. Report
		/// sources never yield any variables here.
		/// </summary>
		protected virtual List<WarnMessageVeriable> ParseBeforeEventWarnMessageVeriableList(ParsingContext parsingContext, BeforeParseWarnMessageEventArgs beforeParseWarnArgs)
		{
			List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();
			if (!parsingContext.IsReportDataSource)
			{
				foreach (string keyFieldName in beforeParseWarnArgs.KeyValueFieldNames)
				{
					string keyValueFieldInputFiledCode = this.GetKeyValueFieldInputFiledCode(parsingContext.WarnDataSourceBusinessInfo, keyFieldName);
					if (StringUtils.IsEmpty(keyValueFieldInputFiledCode))
					{
						throw new KDException(ExecuteStatus.Terminate.ToString(), string.Format(ResManager.LoadKDString("传入的关键字段{0}不存在", "002002030021243", SubSystemType.BASE, new object[0]), keyFieldName));
					}
					List<WarnMessageVeriable> veriablesListFromString = WarnMessageVeriableHelper.GetVeriablesListFromString(keyValueFieldInputFiledCode, parsingContext.IsReportDataSource);
					variables.AddRange(veriablesListFromString);
				}
			}
			return variables;
		}

		/// <summary>
		/// Loads the single solution row whose primary key equals the schedule's WarnId, selecting
		/// only the solution-side variables. With a key field FID and a WarnId of abc, the filter
		/// is FID='abc'. If no row matches, the result is null.
		/// </summary>
		private DynamicObject GetWarnSolutionDynamicData(ParsingContext parsingContext)
		{
			string pkFieldName = parsingContext.WarnSolutionBusinessInfo.GetForm().PkFieldName;
			QueryInfo queryInfo = new QueryInfo(parsingContext.WarnSolutionBusinessInfo);
			List<WarnMessageVeriable> vars = (from x in parsingContext.WarnMessage.MessageVariablies
			where !x.IsBelongToWarnDataSource
			select x).ToList<WarnMessageVeriable>();
			string pkValue = pkFieldName + "='" + parsingContext.WarnSchedule.WarnId + "'";
			SqlBuilderParameter filterParam = new ParameterFilterBuilder().CreateSqlFilterParam(queryInfo, vars, pkValue);
			DynamicObject[] rows = DBServiceHelper.LoadDynamicObjectData(parsingContext.Context, queryInfo, filterParam);
			if (rows.Length > 0)
			{
				return rows[0];
			}
			return null;
		}

		/// <summary>
		/// The container works from all message variables, both metadata objects and the loaded
		/// solution row, and this method returns only its WarnSolutionVariables.
		/// </summary>
		private Dictionary<string, string> CreateWarnSolutionVariables(ParsingContext parsingContext)
		{
			return new WarnMessageVariableContianer(new Dictionary<string, string>(), parsingContext.WarnMessage.MessageVariablies.ToArray(), parsingContext.WarnSolutionMetadata, parsingContext.WarnDataSourceMetadata, parsingContext.WarnSolutionDynamicData).WarnSolutionVariables;
		}

		/// <summary>
		/// Asks the variable service for the variables of every data-source entry and keeps those
		/// that are sequence fields and whose key matches a summary field's key, ignoring case. A
		/// sequence column is added only if the query does not already select it.
		/// </summary>
		private void AddFSeqToQyryInofo(ParsingContext parsingContext, List<WarnNameVariableField> warnVariableFields, QueryInfo queryInfo)
		{
			List<WarnMessageVeriable> entryVariables = parsingContext.Context.GetService<IWarnVeriableService>().GetVeriables(parsingContext.Context, parsingContext.WarnSolutionBusinessInfo, parsingContext.WarnDataSourceBusinessInfo, null, (from c in parsingContext.WarnDataSourceBusinessInfo.Entrys
			select c.Key).ToArray<string>());
			List<WarnMessageVeriable> seqVariables = (from o in entryVariables
			where o.IsFSeq && warnVariableFields.Any((WarnNameVariableField ws) => ws.Key.EqualsIgnoreCase(o.Key))
			select o).ToList<WarnMessageVeriable>();
			foreach (WarnMessageVeriable seqVariable in seqVariables)
			{
				Entity entity = parsingContext.WarnDataSourceMetadata.BusinessInfo.GetEntity(seqVariable.EntityKey);
				if (queryInfo.GetSelectField(entity.SeqFieldKey) == null)
				{
					SelectField selectField = new SelectField();
					// The full name is the entity's table alias, a dot and its sequence key, so
					// alias t1 with key FSeq gives t1.FSeq.
					selectField.FullFieldName = string.Format("{0}.{1}", entity.TableAlias, entity.SeqFieldKey);
					selectField.FieldType = SqlStorageType.Sqlchar;
					selectField.Key = entity.SeqFieldKey;
					selectField.FieldName = entity.SeqFieldKey;
					selectField.PropertyType = typeof(string);
					// First requires an EntityTable in the query whose Key equals the entity's
					// key; if there is none, First throws InvalidOperationException.
					selectField.EntityTable = (from o in queryInfo.EntityTables
					where o.Key == entity.Key
					select o).ToList<EntityTable>().First<EntityTable>();
					queryInfo.AddSelectedField(selectField);
				}
			}
		}

		/// <summary>
		/// Adds a sequence select field for each sequence variable in the message, using the same
		/// construction as the overload above but without checking whether the field is already
		/// selected.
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
		/// Collects every {a.b}-style placeholder in the filter and swaps each one for the
		/// FullFieldName of the first select field whose upper-cased entity key and field name
		/// match it. That field's entity table is added to the parameter's tables unless a table
		/// with the same key is already present. Placeholders with no match stay in the text. For
		/// example, {T_ENTRY.FQTY} &gt; 5 becomes t2.FQty &gt; 5 when such a field has the full
		/// name t2.FQty.
		/// </summary>
		private string FormatFilterString(string strFilterString, QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
		{
			List<string> placeholders = new List<string>();
			Match match = Regex.Match(strFilterString.Trim(), "{\\w+.\\w+}");
			if (match.Success)
			{
				while (match.Success)
				{
					placeholders.Add(match.Value);
					match = match.NextMatch();
				}
			}
			foreach (string placeholder in placeholders)
			{
				List<SelectField> selectFields = (from o in queryInfo.SelectFields
				where o.EntityTable != null && "{" + o.EntityTable.Key.ToUpperInvariant() + "." + o.FieldName.ToUpperInvariant() + "}" == placeholder.ToUpperInvariant()
				select o).ToList<SelectField>();
				if (selectFields.Count > 0 && selectFields.First<SelectField>() != null)
				{
					// Replace changes every occurrence at once, so a placeholder that appears
					// twice is fully handled on its first pass, and the repeat in the list finds
					// nothing left to replace.
					strFilterString = strFilterString.Replace(placeholder, selectFields.First<SelectField>().FullFieldName);
					List<EntityTable> selectedTables = (from o in sqlBuilderParameter.SelectEntityTables
					where o.Key == selectFields.First<SelectField>().EntityTable.Key
					select o).ToList<EntityTable>();
					if (selectedTables.Count == 0)
					{
						sqlBuilderParameter.SelectEntityTables.Add(selectFields.First<SelectField>().EntityTable);
					}
				}
			}
			return strFilterString;
		}

		/// <summary>
		/// Errors thrown while writing or backing up the result are logged at Info level and
		/// swallowed, so they do not change the result that ParseExecute returns.
		/// </summary>
		private void RecordParserResult(WarnParseRunResult parseResult, WarnMessage warnMessage, WarnSchedule warnSchedule)
		{
			WarnWriter warnWriter = new WarnWriter(this.Context);
			try
			{
				warnWriter.RecordWarnExecuteResult(warnSchedule, warnMessage, parseResult.TimeSpan, parseResult.ExecuteStatus, parseResult.Message, this.ExecuteType);
				warnWriter.BackupExecuteResult(this.Context);
			}
			catch (Exception ex)
			{
				Logger.Info("BOS", string.Format("recording parser result is error in warn parser.stack:{0}", ex.ToString()));
			}
		}

		/// <summary>
		/// The warn form's condition form is used, or BAS_WarnCondition when none is set. The table
		/// comes from that form's first entity. Without a condition id the new, empty condition is
		/// returned; otherwise the permission service supplies the stored data rule, and the
		/// as-cast yields null if that rule is not a WarnCondition.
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
		/// Example: {Group.FHead.FOrg} total {SUM.FEntry.FQty} becomes {FHead.FOrg} total
		/// {FEntry.FQty}. GroupItems gains {FHead.FOrg} and SumItems gains {FEntry.FQty}, braces
		/// included. The patterns are case-sensitive, so a {group.x.y} placeholder is left alone.
		/// </summary>
		private string SetMergeTitleInfo(MergeTitleInfo mergeTitleInfo, string strMergeTitle)
		{
			string mergeTitle = strMergeTitle;
			List<string> groupItems = this.DistilCalculatedItems(mergeTitle, "\\{Group\\.\\w+\\.\\w+\\}");
			List<string> sumItems = this.DistilCalculatedItems(mergeTitle, "\\{SUM\\.\\w+\\.\\w+\\}");
			mergeTitle = this.ReplaceString(mergeTitle, groupItems, "Group.");
			mergeTitle = this.ReplaceString(mergeTitle, sumItems, "SUM.");
			this.AddCalculateItems(mergeTitleInfo, groupItems, sumItems);
			return mergeTitle;
		}

		/// <summary>
		/// String.Replace removes every occurrence of the prefix, not only the leading one, and
		/// duplicate matches are added to the lists again.
		/// </summary>
		private void AddCalculateItems(MergeTitleInfo mergeTitleInfo, List<string> liGroupItems, List<string> liSumItems)
		{
			foreach (string groupItem in liGroupItems)
			{
				mergeTitleInfo.GroupItems.Add(groupItem.Replace("Group.", ""));
			}
			foreach (string sumItem in liSumItems)
			{
				mergeTitleInfo.SumItems.Add(sumItem.Replace("SUM.", ""));
			}
		}

		/// <summary>
		/// Every occurrence of a match loses the prefix on its first pass, so repeated matches in
		/// the list make no further change.
		/// </summary>
		private string ReplaceString(string strGoal, List<string> liMatch, string strReplaceString)
		{
			string result = strGoal;
			foreach (string matchedItem in liMatch)
			{
				result = result.Replace(matchedItem, matchedItem.Replace(strReplaceString, ""));
			}
			return result;
		}

		/// <summary>
		/// Returns all non-overlapping matches in the order they appear, keeping duplicates; a
		/// string with no matches gives an empty list.
		/// </summary>
		private List<string> DistilCalculatedItems(string strMergeMessageTitle, string strMatchRule)
		{
			List<string> calculatedItems = new List<string>();
			Match match = Regex.Match(strMergeMessageTitle, strMatchRule);
			if (match.Success)
			{
				while (match.Success)
				{
					calculatedItems.Add(match.Value);
					match = match.NextMatch();
				}
			}
			return calculatedItems;
		}

		/// <summary>
		/// Reads the merge title after SetMergeTitleInfo has stripped its prefixes, then the title,
		/// the content and finally the receivers. The mobile title and content are set from the raw
		/// setting text before any variables are replaced.
		/// </summary>
		private List<WarnMessageVeriable> CreateWarnMessageVariablies(ParsingContext parsingContext, WarnMessage warnMessage)
		{
			List<WarnMessageVeriable> variables = WarnMessageVeriableHelper.GetVeriablesListFromString(warnMessage.MessageSetting.SendMessageRule.MergeTitleSetting, parsingContext.IsReportDataSource);
			List<WarnMessageVeriable> titleVariables = WarnMessageVeriableHelper.GetVeriablesListFromString(warnMessage.MessageSetting.TitleSetting, parsingContext.IsReportDataSource);
			variables.AddRange(titleVariables);
			List<WarnMessageVeriable> contentVariables = WarnMessageVeriableHelper.GetVeriablesListFromString(warnMessage.MessageSetting.ContentSetting, parsingContext.IsReportDataSource);
			variables.AddRange(contentVariables);
			List<WarnMessageVeriable> receiverVariables = new WarnMessageReceiverService().CreateWarnMessageVeriableList(parsingContext.ReceiverMembers, parsingContext.IsReportDataSource);
			variables.AddRange(receiverVariables);
			warnMessage.MobileContent = warnMessage.MessageSetting.ContentSetting;
			warnMessage.MobileTitle = warnMessage.MessageSetting.TitleSetting;
			return variables;
		}

		/// <summary>
		/// Resolution order: a name that contains a dot is wrapped as it is. FID is qualified with
		/// the upper-cased key of the first entity. Next comes an entry whose primary key name
		/// matches, and then a field whose key matches. An empty string means the name is unknown.
		/// For example, fid gives {HEADKEY.fid}, keeping the original case of fid, and a field key
		/// qty matched by FQty gives {entityKey.FQty}.
		/// </summary>
		private string GetKeyValueFieldInputFiledCode(BusinessInfo warnDataSourceBusinessInfo, string filed)
		{
			if (filed.Contains("."))
			{
				return "{" + filed + "}";
			}
			if (filed.ToUpperInvariant() == "FID")
			{
				string fullKey = string.Format("{0}.{1}", warnDataSourceBusinessInfo.GetEntity(0).Key.ToUpperInvariant(), filed);
				return "{" + fullKey + "}";
			}
			Entity entity = warnDataSourceBusinessInfo.Entrys.FirstOrDefault((Entity x) => x.EntryPkFieldName.ToUpperInvariant() == filed.ToUpperInvariant());
			if (entity != null)
			{
				string fullKey = string.Format("{0}.{1}", entity.Key, filed);
				return "{" + fullKey + "}";
			}
			Field field = warnDataSourceBusinessInfo.GetFieldList().FirstOrDefault((Field x) => x.Key.ToUpperInvariant() == filed.ToUpperInvariant());
			if (field != null)
			{
				string fullKey = string.Format("{0}.{1}", field.EntityKey, field.Key);
				return "{" + fullKey + "}";
			}
			return string.Empty;
		}

		/// <summary>
		/// Plug-in instances are created from the warn form's WarnAppPlugins list.
		/// </summary>
		private List<AbstractWarnServicePlugIn> CreateWarnServicePlugIns(BusinessInfo billBusinessInfo)
		{
			WarnForm warnForm = billBusinessInfo.GetForm() as WarnForm;
			return WarnPlugInHelper.CreateWarnPlugIns<AbstractWarnServicePlugIn>(warnForm.WarnAppPlugins);
		}

		/// <summary>
		/// Test user ids stand in as receivers only when the normal receiver list is missing or empty;
		/// mail receivers are always added.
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
			// Test receivers come after the normal and mail receivers, and each id becomes a
			// UserMember whose Id is the number's string form.
			if ((messageSetting.Receivers == null || messageSetting.Receivers.Receivers == null || messageSetting.Receivers.Receivers.Count == 0) && this.TestUserids != null)
			{
				List<IMember> testUsers = (from c in this.TestUserids
				select new UserMember
				{
					Id = c.ToString()
				}).ToList<IMember>();
				receivers.AddRange(testUsers);
			}
			return receivers;
		}

		/// <summary>
		/// Applies only to bill-style sources that have a light-app setting. Each summary field
		/// takes the first loaded column name that matches its form field key (ignoring case), its
		/// form field PropertyName, or its FieldName. PropertyName and FieldName are compared as
		/// stored against the upper-cased column name. A null column list leaves every field
		/// unchanged.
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
			if (fields != null)
			{
				foreach (WarnNameVariableField summaryField in parsingContext.WarnLightAppSetting.AllSummaryVariableFields)
				{
					foreach (string filedName in fields)
					{
						if (summaryField.FormField != null && (summaryField.FormField.Key.ToUpperInvariant() == filedName.ToUpperInvariant() || summaryField.FormField.PropertyName == filedName.ToUpperInvariant()))
						{
							summaryField.SelectFieldName = filedName;
							break;
						}
						if (summaryField.FieldName == filedName.ToUpperInvariant())
						{
							summaryField.SelectFieldName = filedName;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Drops from the per-user collection every message id that no longer matches an item Guid.
		/// With ids A, B and C and items A and C, only B is removed.
		/// </summary>
		private void AfterPaserResetWarnMessage(WarnMessage warnMessage)
		{
			List<WarnMessageItem> messageEntityList = warnMessage.MessageEntityList;
			UserWarnMessageCollection userWarnMessageCollection = warnMessage.UserWarnMessageCollection;
			if (messageEntityList != null && userWarnMessageCollection != null)
			{
				List<string> messageIdList = userWarnMessageCollection.GetMessageIdList();
				foreach (WarnMessageItem warnMessageItem in messageEntityList)
				{
					if (messageIdList.Contains(warnMessageItem.Guid))
					{
						messageIdList.Remove(warnMessageItem.Guid);
					}
				}
				foreach (string messageId in messageIdList)
				{
					userWarnMessageCollection.TryRemoveMesageById(messageId);
				}
			}
		}

		/// <summary>
		/// Matches each field by Key or FieldName against the data-source field keys, ignoring
		/// case, and takes the first match. When nothing matches, any FormField already set is
		/// replaced with null.
		/// </summary>
		public void SetWarnVariaFormFiled(WarnSoultionData WarnSoultionData, List<WarnVariableField> fileds)
		{
			List<Field> fieldList = WarnSoultionData.DataSourceBusinessInfo.GetFieldList();
			foreach (WarnVariableField filed in fileds)
			{
				Field field = fieldList.FirstOrDefault((Field c) => c.Key.Equals(filed.Key, StringComparison.OrdinalIgnoreCase) || c.Key.Equals(filed.FieldName, StringComparison.OrdinalIgnoreCase));
				filed.FormField = field;
			}
		}

		/// <summary>
		/// Null means there are no test receivers. A non-null empty list adds no receivers but
		/// still turns off the missing-receiver check.
		/// </summary>
		private List<long> TestUserids;

		/// <summary>
		/// Built for each run in OnCreateParsingContext from the warn object, data source and
		/// solution metadata, and shared with every plug-in of that run.
		/// </summary>
		protected WarnHelper WarnHelper;
	}
}
