/*
 * Runs warning (business-monitoring) schedules and serves the data behind warning messages, cards
 * and home-page widgets. Every run path resolves a WarnSchedule, gets a parser from
 * WarnScheduleParserFactory, sets the execute type on it and then calls ParseExecute; results come
 * back as nothing, a ResultInfo or a WarnRunResult, depending on the caller. Message settings are
 * rebuilt from the BAS_WarnMessageSet form record, with defaults wherever a field is missing or
 * cannot be parsed. The remaining methods read and write the warning tables directly through
 * DBUtils, mostly scoped to ctx.UserId and ctx.UserLocale.LCID, and share no instance state.
 */
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.App.Core.Warn.Task;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Cycle;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no fields: each call builds its own reader, writer, parser or data reader from the
    /// Context it receives, so nothing carries over between calls.
    /// </summary>
    public class WarnService : IWarnService, IScheduleService
    {
		/// <summary>
		/// 根据业务条件执行方案。（批量）
		/// </summary>
		/// <param name="ctx">上下文环境</param>
		/// <param name="warnIds">预警方案ID</param>
		public void Run(Context ctx, WarnEnums.ExecuteType exeCuteType, params string[] warnIds)
		{
			//获取符合条件的工控计划任务列表
			WarnReader warnReader = new WarnReader(ctx);
			//获取工控计划任务
			IList<Kingdee.BOS.Core.Schedule> scheduleLib= warnReader.GetWarnScheduleList(true, exeCuteType, warnIds);
			//根据工控计划执行预警分析
			foreach (var schedule in scheduleLib)
			{
				// Each schedule runs with the same execute type through the three-argument
				// overload. That overload skips any entry that is not a WarnSchedule without
				// reporting it, so the batch never stops part-way because of such an entry.
				this.Run(ctx, schedule, exeCuteType);
			}

        }

		/// <summary>
		/// Delegates with WarnEnums.ExecuteType.WarnPlan as the fixed execute type, so callers of
		/// this two-argument form cannot choose another type.
		/// </summary>
		public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule)
		{
			this.Run(ctx, schedule, WarnEnums.ExecuteType.WarnPlan);
		}

		public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule, Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteType exeCuteType)
		{
			// Anything that is not a WarnSchedule, null included, ends the call with no error and
			// no result, because this overload returns void.
			if (!(schedule is WarnSchedule warnSchedule))
			{
				return;
			}
			// Passes string.Empty as the last factory argument, whereas the dictionary overloads
			// pass "NEW" or "OLD"; what the factory does with an empty value is decided inside the
			// factory.
			IWarnScheduleParser warnScheduleParser = WarnScheduleParserFactory.Create(ctx, warnSchedule, exeCuteType, string.Empty);
			// The execute type is set again on the parser after creation. Keep this call before
			// ParseExecute so the parse sees that type.
			warnScheduleParser.SetWarnExecuteType(exeCuteType);
			// The WarnParseRunResult is discarded, so a failed parse is invisible to callers of
			// this overload.
			warnScheduleParser.ParseExecute(warnSchedule);
		}

		/// <summary>
		/// 业务监控和计划任务调用的方法
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="schedule"></param>
		/// <param name="exeCuteType"></param>
		/// <param name="parameters">传入的参数集合，可为null</param>
		/// <returns></returns>
		public ResultInfo Run(Context ctx, Kingdee.BOS.Core.Schedule schedule, WarnEnums.ExecuteType exeCuteType, Dictionary<string, string> parameters)
		{
			// A null or non-WarnSchedule schedule returns a failed ResultInfo instead of throwing.
			// The message joins two localized texts: the execution-failed prefix and the missing
			// plan-task sentence.
			if (!(schedule is WarnSchedule warnSchedule))
			{
				string failurePrefix = ResManager.LoadKDString("预警方案执行失败,", "002002000006002", SubSystemType.BOS);
				return new ResultInfo()
				{
					Successful = false,
					Message = (failurePrefix + ResManager.LoadKDString("预警计划任务不存在。", "002002000006004", SubSystemType.BOS))
				};
			}
			//参数excutetype 有三个值1.NEW 2.OLD 3.空 ，只有OLD时按OLD执行，其余按NEW执行
			string executeType = "NEW";
			// The key "excutetype" is read only when the dictionary exists. Examples: value "old"
			// or "Old" gives "OLD"; value "new", an empty value, a missing key or a null
			// dictionary all leave "NEW".
			if (parameters != null && parameters.ContainsKey("excutetype"))
			{
				// ToUpperInvariant makes the comparison case-insensitive. A key that is present
				// with a null value throws a NullReferenceException here.
				if (parameters["excutetype"].ToUpperInvariant() == "OLD")
				{
					executeType = "OLD";
				}
			}
			// When IsRunTest is "true" in any letter case, the factory is bypassed and
			// WarnParserV3.ParseExecuteTest runs instead. The executeType worked out above is not
			// used on this path, and the parser's own success flag and message are returned as
			// they are.
			if(null!= parameters && parameters.ContainsKey("IsRunTest")&&parameters["IsRunTest"].ToUpperInvariant() == "TRUE")
			{
                // WarnParserV3 gets the execute type before ParseExecuteTest, the same
                // set-then-run order the factory path follows.
                var warnParserV3 = new WarnParserV3(ctx);
                warnParserV3.SetWarnExecuteType(exeCuteType);
                var warnRun = warnParserV3.ParseExecuteTest(warnSchedule);
                return new ResultInfo
                {
                    Message = warnRun.Message,
                    Successful = warnRun.IsSuccessful,
                };
            }
			// Only on this non-test path does the NEW/OLD choice reach the factory, which uses it
			// to pick the parser.
			IWarnScheduleParser warnScheduleParser = WarnScheduleParserFactory.Create(ctx, warnSchedule, exeCuteType, executeType);
			warnScheduleParser.SetWarnExecuteType(exeCuteType);
			//调用解析方法
			WarnParseRunResult warnParseRunResult = warnScheduleParser.ParseExecute(warnSchedule);
			// Failure short-circuits with the parser's own message and flag, so the caller sees
			// the parser's reason rather than the generic text.
			if (!warnParseRunResult.IsSuccessful)
			{
				return new ResultInfo()
				{
					Message = warnParseRunResult.Message,
					Successful = warnParseRunResult.IsSuccessful
				};
			}
			// A successful parse that still carries a non-blank message returns that message. For
			// example, a parser reporting success with a note about skipped rows passes the note
			// through instead of the generic success text.
			if (warnParseRunResult.IsSuccessful && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnParseRunResult.Message))
			{
				return new ResultInfo()
				{
					Message = warnParseRunResult.Message,
					Successful = warnParseRunResult.IsSuccessful
				};
			}
			// Reached only on success with a blank parser message; the localized success text
			// fills the gap.
			return new ResultInfo()
			{
				Successful = true,
				Message = ResManager.LoadKDString("预警方案执行成功!", "002002000006005", SubSystemType.BOS)
			};
		}
		/// <summary>
		/// 【通用解析器，业务监控和计划任务调用的方法】
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="schedule"></param>
		/// <param name="exeCuteType"></param>
		/// <param name="parameters">传入的参数集合，可为null</param>
		/// <returns></returns>
		public WarnRunResult RunSchedule(Context ctx, Kingdee.BOS.Core.Schedule schedule, WarnEnums.ExecuteType exeCuteType, Dictionary<string, string> parameters)
		{
			// Unlike Run, this returns a WarnParseRunResult typed as WarnRunResult and adds a
			// machine-readable MessageCode. Callers can branch on that code instead of on
			// localized text.
			if (!(schedule is WarnSchedule warnSchedule))
			{
				string message = ResManager.LoadKDString("预警方案执行失败,", "002002000006002", SubSystemType.BOS) + ResManager.LoadKDString("预警计划任务不存在。", "002002000006004", SubSystemType.BOS);
				return new WarnParseRunResult()
				{
					IsSuccessful = false,
					Message = message,
					MessageCode = "BAS_YWJK_SOLUTION_RUN_NOTEXISTS"
				};
			}
			//参数excutetype 有三个值1.NEW 2.OLD 3.空 ，只有OLD时按OLD执行，其余按NEW执行
			string executeType = "NEW";
			// Same NEW/OLD rule as Run: only a case-insensitive "OLD" value selects OLD, and
			// everything else, including a null dictionary, stays NEW.
			if (parameters != null && parameters.ContainsKey("excutetype"))
			{
				if (parameters["excutetype"].ToUpperInvariant() == "OLD")
				{
					executeType = "OLD";
				}
			}
			// There is no IsRunTest branch here, so a test flag in the parameters has no effect on
			// this method.
			IWarnScheduleParser warnScheduleParser = WarnScheduleParserFactory.Create(ctx, warnSchedule, exeCuteType, executeType);
			warnScheduleParser.SetWarnExecuteType(exeCuteType);
			//调用解析方法
			WarnParseRunResult warnParseRunResult = warnScheduleParser.ParseExecute(warnSchedule);
			// On failure the result copies MessageCode, ExecuteStatus and MessageParameters as
			// well as the message and flag. Callers can then localize or format the parser's code
			// themselves.
			if (!warnParseRunResult.IsSuccessful)
			{
				return new WarnRunResult()
				{
					MessageCode = warnParseRunResult.MessageCode,
					Message = warnParseRunResult.Message,
					IsSuccessful = warnParseRunResult.IsSuccessful,
					ExecuteStatus = warnParseRunResult.ExecuteStatus,
					MessageParameters = warnParseRunResult.MessageParameters
				};
			}

			// Success always returns the fixed success code and localized text. Any message the
			// parser attached to a successful run is dropped here, unlike in Run.
			return new WarnParseRunResult()
			{
				IsSuccessful = true,
				Message = ResManager.LoadKDString("预警方案执行成功!", "002002000006005", SubSystemType.BOS),
				MessageCode = "BAS_YWJK_SOLUTION_RUN_SUCCESS"
			};
		}

		/// <summary>
		/// 方案测试运行
		/// </summary>
		/// <param name="ctx">上下文环境</param>
		/// <param name="warnId">预警方案ID</param>
		/// <param name="userids">测试接收人</param>
		public void TestRun(Context ctx, string warnId, List<long> userids)
		{
			// The lookup ignores run state and execute type, so a plan that is not scheduled to
			// run can still be test-run.
			WarnSchedule warnSchedule = GetWarnScheduleById(ctx, warnId);
			if (warnSchedule == null)
			{
				// A missing plan throws instead of returning a result, so callers must catch this
				// to show the localized not-found text.
				throw new Exception(ResManager.LoadKDString("没有找到对应的监控方案", "002002030024352", SubSystemType.BOS));
			}
			//获取执行器
			IWarnScheduleParser warnScheduleParser = WarnScheduleParserFactory.Create(ctx, warnSchedule, WarnEnums.ExecuteType.WarnPlan);
			//设置测试用户
			warnScheduleParser.SetMessageSendUserIds(userids);
			//设置执行类型
			warnScheduleParser.SetWarnExecuteType(WarnEnums.ExecuteType.WarnTest);
			warnScheduleParser.ParseExecute(warnSchedule);
		}

		/// <summary>
		/// 保存周期信息
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnCycle"></param>
		public void SaveWarnCycleInfo(Context ctx, IWarnCycle warnCycle)
		{
        }
		/// <summary>
		/// Marks process status through WarnWriter. ctx is passed to both the constructor and the
		/// method, and the id list is forwarded unchanged.
		/// </summary>
		public void UpdateProcessStatus(Context ctx, List<string> ids)
		{
			var writer = new WarnWriter(ctx);
			writer.UpdateProcessStatus(ctx, ids);
		}
        /// <summary>
        /// 获取 运行消息设置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msgSetId">消息设置》表单id</param>
        /// <returns></returns>
        public WarnMessageSetting GetWarnMessageSetting(Context ctx, string msgSetId)
        {
            //获取消息设置
            WarnMessageSetting msgSetting = new WarnMessageSetting();

            // An empty id returns a fresh WarnMessageSetting with nothing filled in. Callers get
            // an empty setting, never null.
            if (StringUtils.IsEmpty(msgSetId))
            {
                return msgSetting;
            }
            // The BAS_WarnMessageSet form metadata supplies the dynamic object type that
            // LoadSingle needs to materialise the stored record.
            FormMetadata msgMetadata = GetFormMetadata(ctx, "BAS_WarnMessageSet");
            BusinessInfo msgBusinessInfo = msgMetadata == null ? null : msgMetadata.BusinessInfo;
            // The record is loaded by id through the view service. If no record is found, the
            // default setting from above is returned unchanged.
            var viewService = ServiceFactory.GetViewService(ctx);
            DynamicObject warnMessageSettingInfo = viewService.LoadSingle(ctx, msgSetId, msgBusinessInfo.GetDynamicObjectType());
            if (warnMessageSettingInfo != null)
            {
                if (warnMessageSettingInfo != null)
                {
                    msgSetting.WarnMessageSetDataObject = warnMessageSettingInfo;
                    //消息接收人
                    string fIdList = (warnMessageSettingInfo["ReceiverValue"] ?? string.Empty).ToString();
                    // Receiver values are stored as one string and turned into member objects by
                    // IWarnVeriableService. An empty value leaves Receivers at its default instead
                    // of calling the service.
                    IWarnVeriableService warnVeriableService = ServiceHelper.GetService<IWarnVeriableService>();
                    if (!StringUtils.IsEmpty(fIdList))
                    {
                        msgSetting.Receivers = warnVeriableService.GetWarnMessageMembers(ctx, fIdList);
                    }
                    // fIdList is reused for the mail-only receivers. Both lookups go through the
                    // same GetWarnMessageMembers call, so they resolve in the same way.
                    fIdList = (warnMessageSettingInfo["MailAddReceiverValue"] ?? string.Empty).ToString();
                    if (!StringUtils.IsEmpty(fIdList))
                    {
                        msgSetting.MailAddReceivers = warnVeriableService.GetWarnMessageMembers(ctx, fIdList);
                    }
                    //消息发送规则
                    CreateSendMessageRule(ctx, msgSetting, warnMessageSettingInfo);
                    //发送方式
                    int fSendMode = 1;
                    // int.TryParse writes 0 to its out argument when parsing fails, so the initial
                    // 1 lasts only until this call. A stored "2" gives mode 2, while an empty or
                    // non-numeric value gives mode 0.
                    int.TryParse((warnMessageSettingInfo["FSendModes"] ?? "").ToString(), out fSendMode);
                    // The number is cast straight to the enum, so a combined value such as 3 keeps
                    // whatever flag meaning WarnSolutionMessageType gives it.
                    msgSetting.SendModes = (WarnSolutionMessageType)fSendMode;
                    //消息标题
                    msgSetting.TitleSetting = (warnMessageSettingInfo["Title"] ?? string.Empty).ToString();
                    //消息内容模板
                    msgSetting.ContentSetting = (warnMessageSettingInfo["Content"] ?? string.Empty).ToString();
                    //其他
                    msgSetting.FormatTitle = warnMessageSettingInfo["Title"] as LocaleValue;
                    // FormatTitle and FormatConent keep the multilingual LocaleValue form, and are
                    // null when the field holds something else. TitleSetting and ContentSetting
                    // hold the plain ToString text of the same fields.
                    msgSetting.FormatConent = warnMessageSettingInfo["Content"] as LocaleValue;
                    //是否发送短信
                    bool ifItemSendMobileMsg = false;
                    // 200 is the SMS count whenever FMobileMsgNUmber is missing or cannot be
                    // parsed.
                    int itemMobileMsgNUmber = 200;
                    // Contains guards fields that may not exist on this record's type, so indexing
                    // a missing property never runs.
                    if (warnMessageSettingInfo.Contains("FISSendMobileMsg"))
                    {
                        // A failed bool.TryParse already leaves false, so this branch only
                        // restates the default. "True" in any case parses; "1" does not.
                        if (!bool.TryParse((warnMessageSettingInfo["FISSendMobileMsg"] ?? "").ToString(), out ifItemSendMobileMsg))
                        {
                            ifItemSendMobileMsg = false;
                        }
                    }
                    decimal iMobileMsgNumber = 0;
                    if (warnMessageSettingInfo.Contains("FMobileMsgNUmber"))
                    {
                        // The value is parsed as decimal and then cast to int, which truncates
                        // toward zero: "150.9" becomes 150 and "abc" keeps 200.
                        if (decimal.TryParse((warnMessageSettingInfo["FMobileMsgNUmber"] ?? "").ToString(), out iMobileMsgNumber))
                        {
                            itemMobileMsgNUmber = (int)iMobileMsgNumber;
                        }
                    }
                    // The SMS flag and count are assigned together after both lookups, so a record
                    // without either field gets false and 200.
                    msgSetting.IsSSendMobileMsg = ifItemSendMobileMsg;
                    msgSetting.MobileMsgNumber = itemMobileMsgNUmber;
                    //是否发送邮件消息
                    bool ifItemSendEMailMsg = false;
                    // Like the other optional flags below, a missing field or a value that
                    // bool.TryParse rejects leaves the flag false.
                    if (warnMessageSettingInfo.Contains("FMailMessage"))
                    {
                        bool.TryParse((warnMessageSettingInfo["FMailMessage"] ?? "").ToString(), out ifItemSendEMailMsg);
                    }
                    msgSetting.IsSendEMailMsg = ifItemSendEMailMsg;
                    // 企业微信、钉钉消息 
                    bool qywxddmsg = false;
                    // The enterprise chat flag follows the same missing-or-unparsable-means-false
                    // rule.
                    if (warnMessageSettingInfo.Contains("FQywxDdMessage"))
                    {
                        bool.TryParse((warnMessageSettingInfo["FQywxDdMessage"] ?? "").ToString(), out qywxddmsg);
                    }
                    msgSetting.IsSendQywxddMsg = qywxddmsg;

                    // 消息发送人可否处理预警消息 
                    bool canProcessMsg = false;
                    // Whether the sender may process the warning message defaults to false when
                    // the field is absent.
                    if (warnMessageSettingInfo.Contains("FCanProcessMsg"))
                    {
                        bool.TryParse((warnMessageSettingInfo["FCanProcessMsg"] ?? "").ToString(), out canProcessMsg);
                    }
                    msgSetting.CanProcessMsg = canProcessMsg;

                    // 是否任意人处理预警消息 
                    bool anyUserprocess = false;
                    // Processing by any user also defaults to false, so only an explicit "True"
                    // turns it on.
                    if (warnMessageSettingInfo.Contains("FAnyUserProcess"))
                    {
                        bool.TryParse((warnMessageSettingInfo["FAnyUserProcess"] ?? "").ToString(), out anyUserprocess);
                    }
                    msgSetting.AnyUserProcess = anyUserprocess;
                    
                }
            }
            // Returns the populated setting, or the default one when the record did not load.
            return msgSetting;

        }

        //读取发送规则
        private void CreateSendMessageRule(Context ctx, WarnMessageSetting warnMessageSetting, DynamicObject warnMessageSettingInfo)
        {
            // The rule object is attached to the setting before it is filled, so the setting
            // always carries a SendMessageRule once this method runs.
            SendMessageRule sendMessageRuleSetting = new SendMessageRule();

            warnMessageSetting.SendMessageRule = sendMessageRuleSetting;
            //提取合并标题模板
            if (warnMessageSettingInfo["MergeTitle"] != null)
            {
                // A stored merge title keeps both its ToString text and its LocaleValue form, the
                // latter null when the field is not a LocaleValue.
                sendMessageRuleSetting.MergeTitleSetting = (warnMessageSettingInfo["MergeTitle"]).ToString();
                sendMessageRuleSetting.MergeTitleSetting_L = warnMessageSettingInfo["MergeTitle"] as LocaleValue;
            }
            else
            {
                // Without a stored merge title, a localized template is used. Its {WS.FName} and
                // {WarnResult.Count} placeholders are left for the message builder to fill.
                sendMessageRuleSetting.MergeTitleSetting = ResManager.LoadKDString("监控方案:[{WS.FName}]，共有{WarnResult.Count}条记录需关注", "002002030024353", SubSystemType.BOS);
            }
            int resultMaxNum = 0;
            // Per-run result cap: a stored "50" gives 50, while a null or non-integer value such
            // as "50.5" or "abc" falls back to 1000.
            if (warnMessageSettingInfo["ResultMaxnum"] != null && int.TryParse((warnMessageSettingInfo["ResultMaxnum"]).ToString(), out resultMaxNum))
            {
                sendMessageRuleSetting.ResultMaxNum = resultMaxNum;
            }
            else
            {
                sendMessageRuleSetting.ResultMaxNum = 1000;
            }
            if (warnMessageSettingInfo["ResultMaxnum"] == null)
            {
                sendMessageRuleSetting.OutOffTitleSetting = (warnMessageSettingInfo["OutOffTitle"]).ToString();
            }
            else
            {
                // The limit text is formatted with the cap resolved above. A stored but unparsable
                // cap therefore shows 1000 in the message.
                sendMessageRuleSetting.OutOffTitleSetting = string.Format(ResManager.LoadKDString("监控记录数超出上限（{0}），请重新设置合理的监控条件。", "002002000006129", SubSystemType.BOS), sendMessageRuleSetting.ResultMaxNum);
            }

            int totalResultMaxNum = 0;
            // Overall result cap: a parsable FTotalResultMaxnum is used as stored, and null or
            // non-integer values fall back to 100000.
            if (warnMessageSettingInfo["FTotalResultMaxnum"] != null && int.TryParse((warnMessageSettingInfo["FTotalResultMaxnum"]).ToString(), out totalResultMaxNum))
            {
                sendMessageRuleSetting.TotalResultMaxNum = totalResultMaxNum;
            }
            else
            {
                sendMessageRuleSetting.TotalResultMaxNum = 100000;
            }
        }
        /// <summary>
        /// Loads form metadata by form id and casts it straight to FormMetadata, so a result of
        /// another type throws InvalidCastException instead of becoming null.
        /// </summary>
        private FormMetadata GetFormMetadata(Context ctx, string formid)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            return (FormMetadata)metaDataService.Load(ctx, formid, true);
        }
        /// <summary>
        /// Deletes one execution-detail record by its id. BAS_WarnExecuteDetail metadata supplies
        /// the object type that BusinessDataWriter needs.
        /// </summary>
        public void DeleteWarnExecuteResult(Context ctx, string warnExecuteResultid)
        {
            BusinessDataWriter dataWriter = new BusinessDataWriter(ctx);
            //获取预警执行记录列表元数据
            FormMetadata formMetadata = GetFormMetadata(ctx, "BAS_WarnExecuteDetail");
            dataWriter.Delete(new object[1] { warnExecuteResultid }, formMetadata.BusinessInfo.GetDynamicObjectType());
        }

		 /// <summary>
		 /// Null filters mean neither run state nor execute type restricts the lookup. The first
		 /// match is returned, and the as-cast yields null when that match is not a WarnSchedule.
		 /// </summary>
		 public WarnSchedule GetWarnScheduleById(Context ctx, string warnId)
		{
			WarnReader warnReader = new WarnReader(ctx);
			//获取工控计划任务
			IList<Kingdee.BOS.Core.Schedule> schedulLib = warnReader.GetWarnScheduleList(null, null, warnId);
			if (schedulLib.Count > 0)
			{
				return schedulLib[0] as WarnSchedule;
			}
			// No matching schedule gives null, and TestRun turns that into an exception.
			return null;
		}

		/// <summary>
		/// 删除预警方案
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnIds"></param>
		public void DeleteWarnSet(Context ctx, List<string> warnIds)
		{
			// Deletion is left to WarnWriter, and the id list goes through unchanged.
			var warnWriter = new WarnWriter(ctx);
			warnWriter.DeleteWarnSet(warnIds);
		}

		/// <summary>
		/// A null executeType is passed through as is, and WarnReader decides what that means for
		/// the license check.
		/// </summary>
		public bool WarnLicControl(Context ctx, WarnEnums.ExecuteType? executeType)
		{
			WarnReader warnReader = new WarnReader(ctx);
			return warnReader.WarnLicControl(executeType);
		}

		/// <summary>
		/// 处理预警消息
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="detailids"></param>
		/// <param name="warnObjcetid"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		public bool ProcessWarnMessage(Context ctx, string detailids, string warnObjcetid, out string msg)
		{
			// A helper bound to the warning object id is built per call. detailids goes through as
			// one string and msg carries back the helper's message.
			WarnHelper helper = new WarnHelper(ctx, warnObjcetid);
			return helper.ProcessWarnMessage(detailids, out msg);
		}

		/// <summary>
		/// 根据消息简要ID，读取消息的详情内容
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="fmessageid"></param>
		/// <returns></returns>
		public DynamicObjectCollection GetWarnMessageDetails(Context ctx, string fmessageid)
		{
			// Thin pass-through to the static WarnHelper lookup by message id.
			return WarnHelper.GetWarnMessageDetails(ctx, fmessageid);
		}

		/// <summary>
		/// 获取移动端的消息设置(变量替换后)
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="fmessageid"></param>
		/// <returns></returns>
		public JSONObject GetMobileVariableSetting(Context ctx, string fmessageid)
		{
			// Thin pass-through. Variable replacement for the mobile settings happens inside
			// WarnHelper.
			return WarnHelper.GetMobileVariableSetting(ctx, fmessageid);
		}

		/// <summary>
		/// 执行预警历史数据清理任务
		/// </summary>
		/// <param name="ctx"></param>
		public ResultInfo ExecuteDataClearTask(Context ctx)
		{
			// The result is marked successful once Start returns; any exception from the clean-up
			// task propagates to the caller instead of being turned into a failed ResultInfo.
			ResultInfo resultInfo = new ResultInfo();

			WarnHistoryDataClearTask dataClearTask = new WarnHistoryDataClearTask(ctx);
			dataClearTask.Start(null);

			resultInfo.Successful = true;
			return resultInfo;
		}

		#region 卡片控制器

		/// <summary>
		/// 根据预警方案查找消息控制器表头ID
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public long GetWarnDetailShowSetFid(Context ctx, string warnid)
		{
			// 0 is returned when the warning has no display-main row. Only the first row is read,
			// and long.Parse throws if FID is not numeric.
			long fid = 0;
			string sqlWarnDetailShowSetFid = "SELECT FID FROM T_BAS_WARNDISPLAYMAIN WHERE FWARNID=@FWARNID";
			List<SqlParam> parasWarnDetailShowSetFid = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rdDetailShowSetFid = DBUtils.ExecuteReader(ctx, sqlWarnDetailShowSetFid, parasWarnDetailShowSetFid))
			{
				if (rdDetailShowSetFid.Read())
				{
					fid = long.Parse(DBReaderUtils.GetString(rdDetailShowSetFid, "FID"));
				}
			}
			return fid;
		}
		/// <summary>
		/// 根据预警方案ID查询该方案业务对象
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public string GetWarnObjectByWarnid(Context ctx, string warnid)
		{
			// An empty string is returned when no solution row matches the id.
			string warnobject = string.Empty;
			string sqlWarnObject = "SELECT FWARNOBJECT FROM T_BAS_WARNSOLUTION WHERE FID=@FID";
			List<SqlParam> parasWarnObject = new List<SqlParam> { new SqlParam("@FID", KDDbType.String, warnid) };
			using (IDataReader rdWarnObject = DBUtils.ExecuteReader(ctx, sqlWarnObject, parasWarnObject))
			{
				if (rdWarnObject.Read())
				{
					warnobject = DBReaderUtils.GetString(rdWarnObject, "FWARNOBJECT");
				}
			}
			return warnobject;
		}
		/// <summary>
		/// 根据预警方案查找消息控制器表头ID
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public long GetWarnDetailSetIDByWarnID(Context ctx, string warnid)
		{
			// Same query and same result as GetWarnDetailShowSetFid: the FID of the first
			// T_BAS_WARNDISPLAYMAIN row for the warning, or 0.
			long fid = 0;
			string sqlWarnDetailShowSetFid = "SELECT FID FROM T_BAS_WARNDISPLAYMAIN WHERE FWARNID=@FWARNID";
			List<SqlParam> parasWarnDetailShowSetFid = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rdDetailShowSetFid = DBUtils.ExecuteReader(ctx, sqlWarnDetailShowSetFid, parasWarnDetailShowSetFid))
			{
				if (rdDetailShowSetFid.Read())
				{
					fid = long.Parse(DBReaderUtils.GetString(rdDetailShowSetFid, "FID"));
				}
			}
			return fid;
		}
		/// <summary>
		/// 续传-标题行的字段列表
		/// 根据预警方案ID获取标题行字段
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public WarnDisplayFieldCollection GetWarnDisplayFieldByWarnID(Context ctx, string warnid)
		{
			WarnDisplayFieldCollection wdfc = new WarnDisplayFieldCollection();
			// The LEFT JOIN means a display main without entries still returns one row whose entry
			// columns are null. TryParse then leaves Id, EntryId and Seq at 0 for that row.
			string sqlWarnDisplayField = "SELECT E.FID,E.FENTRYID,E.FSEQ,E.FFIELDKEY,E.FLISTVIEWTOTALSET,E.FIELDWIDTH FROM T_BAS_WARNDISPLAYMAIN M LEFT JOIN T_BAS_WARNDISPLAYENTRY E ON M.FID = E.FID WHERE M.FWARNID=@FWARNID ORDER BY FSEQ ASC";
			List<SqlParam> parasWarnDisplayField = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rdWarnDisplayField = DBUtils.ExecuteReader(ctx, sqlWarnDisplayField, parasWarnDisplayField))
			{
				while (rdWarnDisplayField.Read())
				{
					WarnDisplayField model = new WarnDisplayField();
					long fid = 0;
					long fentryid = 0;
					int fseq = 0;
					long.TryParse(DBReaderUtils.GetString(rdWarnDisplayField, "FID"), out fid);
					int.TryParse(DBReaderUtils.GetString(rdWarnDisplayField, "FSEQ"), out fseq);
					string fullkey = DBReaderUtils.GetString(rdWarnDisplayField, "FFIELDKEY");
					long.TryParse(DBReaderUtils.GetString(rdWarnDisplayField, "FENTRYID"), out fentryid);
					model.Id = fid;
					model.EntryId = fentryid;
					model.TotalSet = DBReaderUtils.GetString(rdWarnDisplayField, "FLISTVIEWTOTALSET");
					model.Seq = fseq;
					model.FullKey = fullkey;
					model.FieldWidth = DBReaderUtils.GetString(rdWarnDisplayField, "FIELDWIDTH");
					// Key drops everything up to the first dot: "FBillHead.FNumber" gives
					// "FNumber", "A.B.C" gives "B.C", and a key without a dot is kept whole.
					if (fullkey.Contains("."))
					{
						model.Key = fullkey.Substring(fullkey.IndexOf(".") + 1);
					}
					else
					{
						model.Key = (fullkey);
					}
					wdfc.Add(model);
				}
			}
			return wdfc;
		}
		/// <summary>
		/// 续传-获取方案的消息列表数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public List<WarnDisplayFieldValueCollection> GetWarnDisplayFieldValueList(Context ctx, string warnid)
		{
			List<WarnDisplayFieldValueCollection> wdfvc = new List<WarnDisplayFieldValueCollection>();
			// Only the newest group id is used: rows come back by FCREATETIME descending and the
			// loop stops after the first row.
			string sqlIdgroup = "SELECT FUSERMSGGROUPID FROM T_BAS_WARNMERGEMESSAGE WHERE FWARNID=@FWARNID ORDER BY FCREATETIME DESC";
			string idgroup = string.Empty;
			List<SqlParam> parasIDgroup = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rdIDgroup = DBUtils.ExecuteReader(ctx, sqlIdgroup, parasIDgroup))
			{
				while (rdIDgroup.Read())
				{
					idgroup = DBReaderUtils.GetString(rdIDgroup, "FUSERMSGGROUPID");
					break;
				}
			}
			// Returns inside messages whose merge message belongs to that group, limited to
			// display rows of the current user. The locale join is LEFT, so a message without text
			// in the user's language still appears with an empty title and content.
			string sqlWarnDisplayFieldValue = "SELECT I.FID, I.FMESSAGEID, D.FDATA, IL.FTITLE, IL.FCONTENT, I.FPROCESSSTATUS FROM T_BAS_WARNINSIDEMESSAGE I INNER JOIN T_BAS_WARNMSGDISPLAYDATA D ON D.FIDMSGID = I.FID LEFT JOIN T_BAS_WARNINSIDEMESSAGE_L IL ON IL.FID = I.FID AND IL.FLOCALEID=@FLOCALEID WHERE I.FMESSAGEID IN (SELECT FMESSAGEID FROM T_BAS_WARNMERGEMESSAGE WHERE FUSERMSGGROUPID=@FUSERMSGGROUPID) AND D.FUSERID=@FUSERID";
			List<SqlParam> paras = new List<SqlParam>() { new SqlParam("@FUSERMSGGROUPID", KDDbType.String, idgroup), new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sqlWarnDisplayFieldValue, paras))
			{
				while (rd.Read())
				{
					WarnDisplayFieldValueCollection model = new WarnDisplayFieldValueCollection();
					model.Data = DBReaderUtils.GetString(rd, "FDATA");
					model.Title = DBReaderUtils.GetString(rd, "FTITLE");
					model.Content = DBReaderUtils.GetString(rd, "FCONTENT");
					// int.Parse throws if FPROCESSSTATUS is not a whole number, which aborts the
					// whole list.
					model.ProcessStatus = int.Parse(DBReaderUtils.GetString(rd, "FPROCESSSTATUS"));
					model.MessageID = DBReaderUtils.GetString(rd, "FMESSAGEID");
					model.FidMsgID = DBReaderUtils.GetString(rd, "FID");
					wdfvc.Add(model);
				}
			}
			return wdfvc;
		}
		/// <summary>
		/// 获取指定消息簡要ID的卡片片数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <param name="messageid">消息簡要ID</param>
		/// <returns></returns>
		public List<WarnDisplayFieldValueCollection> GetWarnDisplayFieldValueListByMsgID(Context ctx, string warnid, string messageid)
		{
			List<WarnDisplayFieldValueCollection> wdfvc = new List<WarnDisplayFieldValueCollection>();
			// Filters by one message id and the current user. The title and content come from the
			// user's locale through a LEFT JOIN, as in the group variant above.
			string sqlWarnDisplayFieldValue = "SELECT I.FID, I.FMESSAGEID, D.FDATA, IL.FTITLE, IL.FCONTENT, I.FPROCESSSTATUS FROM T_BAS_WARNINSIDEMESSAGE I INNER JOIN T_BAS_WARNMSGDISPLAYDATA D ON D.FIDMSGID = I.FID LEFT JOIN T_BAS_WARNINSIDEMESSAGE_L IL ON IL.FID = I.FID AND IL.FLOCALEID=@FLOCALEID WHERE I.FMESSAGEID=@FMESSAGEID AND D.FUSERID=@FUSERID";
			// messageid is bound as AnsiString here, while the other message-id queries in this
			// file bind it as String.
			List<SqlParam> paras = new List<SqlParam>() { new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@FMESSAGEID", KDDbType.AnsiString, messageid), new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sqlWarnDisplayFieldValue, paras))
			{
				while (rd.Read())
				{
					WarnDisplayFieldValueCollection model = new WarnDisplayFieldValueCollection();
					model.Data = DBReaderUtils.GetString(rd, "FDATA");
					model.Title = DBReaderUtils.GetString(rd, "FTITLE");
					model.Content = DBReaderUtils.GetString(rd, "FCONTENT");
					model.ProcessStatus = int.Parse(DBReaderUtils.GetString(rd, "FPROCESSSTATUS"));
					model.MessageID = DBReaderUtils.GetString(rd, "FMESSAGEID");
					model.FidMsgID = DBReaderUtils.GetString(rd, "FID");
					wdfvc.Add(model);
				}
			}
			return wdfvc;
		}
		/// <summary>
		/// 续传-获取方案的字段排序
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public WarnDispayFieldOrderCollection GetWarnDisplayFieldOrderList(Context ctx, string warnid)
		{
			WarnDispayFieldOrderCollection wdc = new WarnDispayFieldOrderCollection();
			// One row per order entry of the warning's display main. The LEFT JOIN yields a single
			// row with null entry columns when no order is set.
			string sqlWarnDisplayFieldOrder = "SELECT M.FID, O.FSEQ, O.FFIELDKEY, O.FDISPLAYORDER FROM T_BAS_WARNDISPLAYMAIN M LEFT JOIN T_BAS_WARNDISORDERENTRY O ON O.FID=M.FID WHERE M.FWARNID=@FWARNID";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sqlWarnDisplayFieldOrder, paras))
			{
				while (rd.Read())
				{
					WarnDispayFieldOrder model = new WarnDispayFieldOrder();
					int fseq = 0;
					long fid = 0;
					// Id and Seq are assigned only when parsing succeeds, so unparsable values
					// leave the model's defaults.
					if (long.TryParse(DBReaderUtils.GetString(rd, "FID"), out fid)) { model.Id = fid; }
					if (int.TryParse(DBReaderUtils.GetString(rd, "FSEQ"), out fseq)) { model.Seq = fseq; }
					string fullkey = DBReaderUtils.GetString(rd, "FFIELDKEY");
					// IndexOf returns -1 when there is no dot, so +1 makes the substring start at
					// 0: "FNumber" stays "FNumber" and "FBillHead.FNumber" becomes "FNumber".
					model.Key = fullkey.Substring(fullkey.IndexOf('.') + 1);
					model.DisplayOrder = DBReaderUtils.GetString(rd, "FDISPLAYORDER");
					wdc.Add(model);
				}
			}
			return wdc;

		}
		/// <summary>
		/// 续传-获取userid的单聚合ID数量
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <param name="userMsgGroupID"></param>
		/// <param name="userid"></param>
		/// <returns></returns>
		public int GetMsgCountByUserAndGroup(Context ctx, string warnid, string userMsgGroupID, long userid)
		{
			int count = 0;
			// Counts inside messages for merge messages that match group, warning and receiver
			// together. COUNT(*) always yields one row, so the result is 0 or the real count.
			string strTmp = "SELECT COUNT(*) AS COUNT FROM T_BAS_WARNINSIDEMESSAGE WHERE FMESSAGEID IN (SELECT FMESSAGEID FROM T_BAS_WARNMERGEMESSAGE WHERE FUSERMSGGROUPID=@FUSERMSGGROUPID and FWARNID=@FWARNID and FRECEIVERID=@FRECEIVERID)";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERMSGGROUPID", KDDbType.String, userMsgGroupID), new SqlParam("@FWARNID", KDDbType.String, warnid), new SqlParam("@FRECEIVERID", KDDbType.Int64, userid) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, strTmp, paras))
			{
				while (rd.Read())
				{
					int tmpCount = 0;
					// A count that cannot be parsed leaves the previous value, which is 0 for the
					// single COUNT row.
					if (int.TryParse(DBReaderUtils.GetString(rd, "COUNT"), out tmpCount))
					{
						count = tmpCount;
					}
				}
			}
			return count;
		}
		/// <summary>
		/// 获取方案的卡片消息控制器ID
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public long GetWarnCardShowSetIDByWarnID(Context ctx, string warnid)
		{
			// Same pattern as the display-main lookup but on T_BAS_WARNCARDSETMAIN: the first FID,
			// or 0 when the warning has no card setting.
			long fid = 0;
			string sqlWarnDetailShowSetFid = "SELECT FID FROM T_BAS_WARNCARDSETMAIN WHERE FWARNID=@FWARNID";
			List<SqlParam> parasWarnDetailShowSetFid = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rdDetailShowSetFid = DBUtils.ExecuteReader(ctx, sqlWarnDetailShowSetFid, parasWarnDetailShowSetFid))
			{
				if (rdDetailShowSetFid.Read())
				{
					fid = long.Parse(DBReaderUtils.GetString(rdDetailShowSetFid, "FID"));
				}
			}
			return fid;
		}
		/// <summary>
		/// 获取要显示的卡片字段列表
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public WarnCardSetFieldCollection GetWarnCardSetFieldByWarnID(Context ctx, string warnid)
		{
			// T0 collects the card entries for the warning, EL adds each entry's name in the
			// user's locale, ML adds the card title and WL the solution name. All of these are
			// LEFT JOINs, so a missing translation leaves the name empty instead of dropping the
			// row.
			string sql = "SELECT T1.*, ML.FCARDTITLE,WL.FNAME AS FWARNNAME FROM\r\n" +
				"(SELECT T0.*,EL.FNAME FROM \r\n" +
				"(SELECT E.FID,E.FENTRYID,E.FSEQ,E.FFIELDKEY,E.FLISTVIEWTOTALSET,E.FISHIGHLIGHTFIELD,M.FWARNID FROM T_BAS_WARNCARDSETMAIN M \r\n" +
				"LEFT JOIN T_BAS_WARNCARDSETENTRY E ON M.FID = E.FID WHERE M.FWARNID=@FWARNID) AS T0\r\n" +
				"LEFT JOIN (SELECT * FROM T_BAS_WARNCARDSETENTRY_L WHERE FLOCALEID=@FLOCALEID) AS EL ON EL.FENTRYID = T0.FENTRYID) AS T1";
			sql += "\r\nLEFT JOIN (SELECT * FROM T_BAS_WARNCARDSETMAIN_L WHERE FLOCALEID=@FLOCALEID) AS ML ON ML.FID = T1.FID ";
			sql += "\r\nLEFT JOIN (SELECT * FROM T_BAS_WARNSOLUTION_L WHERE FLOCALEID=@FLOCALEID) AS WL ON WL.FID =T1.FWARNID ORDER BY FSEQ ASC";
			WarnCardSetFieldCollection wdfc = new WarnCardSetFieldCollection();
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					WarnCardSetField model = new WarnCardSetField();
					long fid = 0;
					long fentryid = 0;
					int fseq = 0;
					long.TryParse(DBReaderUtils.GetString(rd, "FID"), out fid);
					int.TryParse(DBReaderUtils.GetString(rd, "FSEQ"), out fseq);
					long.TryParse(DBReaderUtils.GetString(rd, "FENTRYID"), out fentryid);
					string fullkey = DBReaderUtils.GetString(rd, "FFIELDKEY");
					// A card main with no entries comes through the LEFT JOIN with FENTRYID null,
					// which parses to 0. That row is skipped, so the collection can be empty even
					// when a card setting exists.
					if (fentryid != 0)
					{
						model.Id = fid;
						model.EntryId = fentryid;
						model.TotalSet = DBReaderUtils.GetString(rd, "FLISTVIEWTOTALSET");
						model.Seq = fseq;
						model.FullKey = fullkey;
						model.FieldName = DBReaderUtils.GetString(rd, "FNAME");
						// Only the literal "1" marks a highlighted field; anything else, null
						// included, leaves IsHighLightField false.
						if (DBReaderUtils.GetString(rd, "FISHIGHLIGHTFIELD") == "1")
						{
							model.IsHighLightField = true;
						}
						if (fullkey.Contains("."))
						{
							model.Key = fullkey.Substring(fullkey.IndexOf(".") + 1);
						}
						else
						{
							model.Key = fullkey;
						}
						// The collection title is rewritten for each row. When the card title is
						// blank in the user's locale, the warning's own name is used instead.
						wdfc.CardTitle = DBReaderUtils.GetString(rd, "FCARDTITLE");
						if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(wdfc.CardTitle))
						{
							wdfc.CardTitle = DBReaderUtils.GetString(rd, "FWARNNAME");
						}
						wdfc.Add(model);
					}
				}
			}
			return wdfc;
		}
		/// <summary>
		/// 删除卡片展示消息
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <param name="userid"></param>
		public void DeleteWarnCardMsg(Context ctx, string warnid, long userid)
		{
			//删除卡片展示消息
			string sql = "DELETE FROM T_BAS_WARNCARDDISPLAYDATA WHERE FWARNID=@FWARNID AND FUSERID=@FUSERID";
			// Removes every card display row of one user for one warning; other users and warnings
			// are untouched.
			List<SqlParam> parasDelete = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid), new SqlParam("@FUSERID", KDDbType.Int64, userid) };
			DBUtils.Execute(ctx, sql, parasDelete);
		}
		/// <summary>
		/// 获取存在卡片展示消息的预警方案列表
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="userid"></param>
		/// <returns></returns>
		public List<string> GetUserWarnCardMsgWarnList(Context ctx, long userid)
		{
			// Warning ids come newest first, and a warning appears once per display row, so
			// duplicates are kept.
			List<string> warnList = new List<string>();
			//读取
			string sql = "SELECT FWARNID FROM T_BAS_WARNCARDDISPLAYDATA WHERE FUSERID=@FUSERID ORDER BY FCREATETIME DESC";
			List<SqlParam> parasSelect = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, userid) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, parasSelect))
			{
				while (rd.Read())
				{
					warnList.Add(DBReaderUtils.GetString(rd, "FWARNID"));
				}
			}
			return warnList;
		}

		/// <summary>
		/// 更改方案用户是否显示卡片
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="cardOption"></param>
		public void UpdateWarnUserCard(Context ctx, WarnCardOption cardOption)
		{
			//读取
			string readSql = "SELECT COUNT(*) AS COUNT FROM T_BAS_WARNUSERCARD WHERE FUSERID=@FUSERID AND FWARNID=@FWARNID";
			//单条插入
			string insertSql = "INSERT INTO T_BAS_WARNUSERCARD (FID,FWARNID,FUSERID,FISSHOW) VALUES(@FID,@FWARNID,@FUSERID,@FISSHOW)";
			//单条更新
			string updateSql = "UPDATE T_BAS_WARNUSERCARD SET FISSHOW=@FISSHOW WHERE FUSERID=@FUSERID AND FWARNID=@FWARNID";
			// A sequence id is drawn before it is known whether an insert will happen, so an
			// update still consumes one id.
			long id = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_WARNUSERCARD", 1).First();
			//0不显示 1显示
			string isChecked = "0";
			// FISSHOW is stored as the text "1" for shown and "0" for hidden.
			if (cardOption.IsSelected)
			{
				isChecked = "1";
			}
			List<SqlParam> pReadPara = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64,cardOption.UserId), new SqlParam("@FWARNID", KDDbType.String,cardOption.WarnId) };
			List<SqlParam> pUpdatePara = new List<SqlParam>{new SqlParam("@FUSERID", KDDbType.Int64,cardOption.UserId),new SqlParam("@FWARNID", KDDbType.String,cardOption.WarnId),
				new SqlParam("@FISSHOW", KDDbType.String,isChecked)};
			List<SqlParam> pInsertPara = new List<SqlParam>{new SqlParam("@FID", KDDbType.Int64,id),
				new SqlParam("@FUSERID", KDDbType.Int64,cardOption.UserId),new SqlParam("@FWARNID", KDDbType.String,cardOption.WarnId),
				new SqlParam("@FISSHOW", KDDbType.String,isChecked)};
			// COUNT(*) returns one row, so exactly one of update or insert runs. An existing row
			// keeps its FID and only FISSHOW changes.
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, readSql, pReadPara))
			{
				while (rd.Read())
				{
					int count = int.Parse(DBReaderUtils.GetString(rd, "COUNT"));
					if (count > 0)
					{
						DBUtils.Execute(ctx, updateSql, pUpdatePara);
					}
					else
					{
						DBUtils.Execute(ctx, insertSql, pInsertPara);
					}
				}
			}
		}
		/// <summary>
		/// 根据方案ID标识用户是否显示预警卡片
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="cardOption"></param>
		/// <returns></returns>
		public bool IsShowWarnUserCard(Context ctx, WarnCardOption cardOption)
		{
			// With no stored row the card counts as shown. A stored "0" on any matching row hides
			// it.
			bool isShow = true;
			//读取
			string readSql = "SELECT FISSHOW FROM T_BAS_WARNUSERCARD WHERE FUSERID=@FUSERID AND FWARNID=@FWARNID";
			List<SqlParam> pReadPara = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, cardOption.UserId), new SqlParam("@FWARNID", KDDbType.String, cardOption.WarnId) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, readSql, pReadPara))
			{
				while (rd.Read())
				{
					if (DBReaderUtils.GetString(rd, "FISSHOW") == "0")
					{
						isShow = false;
					}
				}
			}
			return isShow;
		}
		/// <summary>
		/// 根据用户获取用户预警卡片数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public WarnCardDisplayDataCollection GetUserWardCardDataCollection(Context ctx)
		{
			//获取系统时间
			DateTime testTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
			//用户时间减1个月
			DateTime compareDate = testTime.AddMonths(-1);
			// The time window is one calendar month back from the server system time, and only
			// rows created strictly after that point are returned.
			WarnCardDisplayDataCollection wcdc = new WarnCardDisplayDataCollection();
			string sql = @"
SELECT T1.*,T2.FMESSAGEID,T2.FWARNLEVEL,
T2.FPROCESSSTATUS FMSPROCESSSTATUS,T3.FSTATUS FMEGERSTATUS
FROM T_BAS_WARNCARDDISPLAYDATA T1 
LEFT JOIN T_BAS_WARNINSIDEMESSAGE T2 ON T1.FIDMSGID = T2.FID 
LEFT JOIN T_BAS_WARNMERGEMESSAGE T3 ON T3.FMESSAGEID = T2.FMESSAGEID
WHERE T1.FUSERID=@FUSERID AND T1.FCREATETIME>@FDATE 
ORDER BY  T1.FCREATETIME DESC ";
			// Newest rows come first. Callers such as GetMsgCountAndUrl rely on this order when
			// they take the first element as the latest message.
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FDATE", KDDbType.DateTime, compareDate) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					WarnCardDisplayData model = new WarnCardDisplayData();
					model.Id = Convert.ToInt64(rd["FID"]);
					model.FidMsgID = ObjectUtils.GetString(rd["FIDMSGID"]);
					model.Data = ObjectUtils.GetString(rd["FDATA"]);
					// The creation time goes through its string form and DateTime.Parse, so
					// parsing follows the current culture's date format.
					model.CreateTime = DateTime.Parse(ObjectUtils.GetString(rd["FCREATETIME"]));
					model.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
					model.MessageID = ObjectUtils.GetString(rd["FMESSAGEID"]);
					// WarnReaderUtils.GetValue returns 0 when the LEFT JOINed message or merge row
					// is missing, so level, process status and merge status are 0 for orphaned
					// display rows.
					int warnLevel = WarnReaderUtils.GetValue(rd, "FWARNLEVEL", 0);
					int processStatus = WarnReaderUtils.GetValue(rd, "FMSPROCESSSTATUS", 0);
					int megerStatus = WarnReaderUtils.GetValue(rd, "FMEGERSTATUS", 0);
					model.WarnLevel = warnLevel;
					model.ProcessStatus = processStatus;
					model.MegerStatus = megerStatus;
					model.WarnLevel = warnLevel;

					wcdc.Add(model);
				}
			}
			return wcdc;
		}
		/// <summary>
		/// 根据方案ID获取用户数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public WarnCardModel GetUserWarnCard(Context ctx, string warnid)
		{
			// An empty model is returned when the current user has no card row for the warning. If
			// several rows match, the last one read wins.
			WarnCardModel model = new WarnCardModel();
			//读取
			string readSql = "SELECT * FROM T_BAS_WARNUSERCARD WHERE FUSERID=@FUSERID AND FWARNID=@FWARNID";
			List<SqlParam> pReadPara = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, readSql, pReadPara))
			{
				while (rd.Read())
				{

					model.Id = Convert.ToInt64(rd["FID"]);
					model.UserId = ctx.UserId;
					model.WarnId = warnid;
					// Only "0" means hidden; any other stored value, including an empty one,
					// counts as shown.
					if (ObjectUtils.GetString(rd["FISSHOW"]) == "0")
					{
						model.IsShow = false;
					}
					else
					{
						model.IsShow = true;

					}
				}
			}
			return model;
		}
		/// <summary>
		/// Looks up a card row by its own id instead of by user and warning. UserId and WarnId come
		/// from the row, and defaults remain when no row matches.
		/// </summary>
		public WarnCardModel GetUserWarnCardByCardId(Context ctx, long cardid)
		{
			WarnCardModel model = new WarnCardModel();
			//读取
			string readSql = "SELECT * FROM T_BAS_WARNUSERCARD WHERE FID=@FID";
			// cardid is bound as a String parameter even though it is a long.
			List<SqlParam> pReadPara = new List<SqlParam> { new SqlParam("@FID", KDDbType.String, cardid) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, readSql, pReadPara))
			{
				while (rd.Read())
				{

					model.Id = cardid;
					model.UserId = Convert.ToInt64(ObjectUtils.GetString(rd["FUSERID"]));
					model.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
					if (ObjectUtils.GetString(rd["FISSHOW"]) == "0")
					{
						model.IsShow = false;
					}
					else
					{
						model.IsShow = true;

					}
				}
			}
			return model;
		}
		/// <summary>
		/// 根据消息简要ID获取消息处理弹窗相关模型
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="messageId"></param>
		/// <returns></returns>
		public WarnCardDetailModelCollection GetWarnCardDetailModel(Context ctx, string messageId)
		{
			// One model per inside message of the merge message. Title and content come in the
			// user's locale, and the plan name comes from the merge message's warning.
			WarnCardDetailModelCollection wcdc = new WarnCardDetailModelCollection();
			string sql = "SELECT I.FID,I.FMESSAGEID,I.FKEYVALUE,I.FWARNLEVEL,I.FPROCESSSTATUS,M.FCREATETIME,IL.FTITLE,IL.FCONTENT,IL.FLOCALEID,M.FWARNID,SL.FNAME FROM T_BAS_WARNINSIDEMESSAGE I " +
		"\r\nLEFT JOIN T_BAS_WARNINSIDEMESSAGE_L IL ON I.FID=IL.FID AND IL.FLOCALEID=@FLOCALEID " +
		"\r\nLEFT JOIN T_BAS_WARNMERGEMESSAGE M ON M.FMESSAGEID=I.FMESSAGEID\r\n" +
		"LEFT JOIN T_BAS_WARNSOLUTION_L SL ON SL.FID=M.FWARNID AND SL.FLOCALEID=@FLOCALEID \r\n" +
		"WHERE I.FMESSAGEID=@FMESSAGEID";

			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FMESSAGEID", KDDbType.String, messageId), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					WarnCardDetailModel model = new WarnCardDetailModel();

					model.Id = ObjectUtils.GetString(rd["FID"]);
					model.MessageID = messageId;
					// Convert.ToInt32 on the string form throws a FormatException when the status
					// or level text is not a whole number.
					model.ProcessStatus = Convert.ToInt32(ObjectUtils.GetString(rd["FPROCESSSTATUS"]));
					model.Title = ObjectUtils.GetString(rd["FTITLE"]);
					model.Content = ObjectUtils.GetString(rd["FCONTENT"]);
					model.Level = Convert.ToInt32(ObjectUtils.GetString(rd["FWARNLEVEL"]));
					model.Date = ObjectUtils.GetString(rd["FCREATETIME"]);
					model.Name = ObjectUtils.GetString(rd["FNAME"]);
					wcdc.Add(model);
				}
			}
			return wcdc;
		}
		/// <summary>
		/// 根据用户获取用户预警卡片数据集合
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public WarnCardModelCollection GetUserWarnCardList(Context ctx)
		{
			// Lists all card rows of the current user with card title and plan name in the user's
			// locale. Each row also carries the plan's warning level and the id of the plan's card
			// setting main.
			WarnCardModelCollection wcdc = new WarnCardModelCollection();
			string sql = "SELECT T0.*, CML.FCARDTITLE,CML.FLOCALEID,WL.FNAME FROM\r\n" +
				"(SELECT C.*,CM.FID AS CMFID,W.FWARNLEVEL FROM T_BAS_WARNUSERCARD C \r\n" +
		"LEFT JOIN T_BAS_WARNCARDSETMAIN CM ON C.FWARNID = CM.FWARNID\r\n" +
		"LEFT JOIN T_BAS_WARNSOLUTION W ON W.FID = C.FWARNID\r\n" +
 "WHERE C.FUSERID=@FUSERID) T0\r\n" +
 "LEFT JOIN (SELECT * FROM T_BAS_WARNCARDSETMAIN_L WHERE FLOCALEID=@FLOCALEID) " +
		"AS CML ON CML.FID = T0.CMFID\r\n" +
		"LEFT JOIN (SELECT * FROM T_BAS_WARNSOLUTION_L WHERE FLOCALEID=@FLOCALEID) AS WL ON WL.FID = T0.FWARNID ";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					WarnCardModel model = new WarnCardModel();

					// FID here is the user-card row id from C.*, not the card-setting id, which is
					// selected separately as CMFID.
					model.Id = Convert.ToInt64(ObjectUtils.GetString(rd["FID"]));
					model.UserId = Convert.ToInt64(ObjectUtils.GetString(rd["FUSERID"]));
					model.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
					if (ObjectUtils.GetString(rd["FISSHOW"]) == "0")
					{
						model.IsShow = false;
					}
					else
					{
						model.IsShow = true;

					}
					model.Status = ObjectUtils.GetString(rd["FSTATUS"]);
					model.CardTitle = ObjectUtils.GetString(rd["FCARDTITLE"]);
					model.WarnName = ObjectUtils.GetString(rd["FNAME"]);
					// A missing or non-numeric level becomes 0 through TryParse.
					int tmpWarnLevel = 0;
					int.TryParse(ObjectUtils.GetString(rd["FWARNLEVEL"]),out tmpWarnLevel);
					model.Level = tmpWarnLevel;
					wcdc.Add(model);
				}
			}
			return wcdc;
		}
		/// <summary>
		/// 修改预警卡片状态
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="cardid"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		public bool UpdateWarnCardStatus(Context ctx, long cardid, string status)
		{
			// Returns true when at least one row was updated, and false when no card has this id.
			bool isEnd = false;
			string warnCard = "UPDATE T_BAS_WARNUSERCARD SET FSTATUS=@FSTATUS WHERE FID=@FID";
			List<SqlParam> parasCard = new List<SqlParam> { new SqlParam("@FID", KDDbType.Int64, cardid), new SqlParam("@FSTATUS", KDDbType.String, status) };
			int result = DBUtils.Execute(ctx, warnCard, parasCard);
			if (result > 0)
			{
				isEnd = true;
			}
			return isEnd;
		}
		/// <summary>
		/// 获取卡片中指定处理状态的消息
		/// <para>0：未处理 1：已处理</para>
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="processStatus"></param>
		/// <returns></returns>
		public WarnCardDisplayDataCollection GetWardCardDataCollection(Context ctx, string processStatus)
		{
			//获取系统时间
			DateTime testTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
			//用户时间减1个月
			DateTime compareDate = testTime.AddMonths(-1);
			WarnCardDisplayDataCollection wcdc = new WarnCardDisplayDataCollection();
			string sql = "SELECT T1.*,T2.FMESSAGEID,T2.FPROCESSSTATUS FROM T_BAS_WARNCARDDISPLAYDATA T1 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T2 ON T1.FIDMSGID = T2.FID WHERE T1.FUSERID=@FUSERID AND T1.FCREATETIME>@FDATE ORDER BY FCREATETIME DESC";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FDATE", KDDbType.DateTime, compareDate) };
			// Only "0" or "1" switch to the filtered query. null, "", "2" or any other value
			// return every card message in the one-month window, whatever its process status.
			if (processStatus == "0" || processStatus == "1")
			{
				sql = "SELECT T1.*,T2.FMESSAGEID,T2.FPROCESSSTATUS FROM T_BAS_WARNCARDDISPLAYDATA T1 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T2 ON T1.FIDMSGID = T2.FID WHERE T1.FUSERID=@FUSERID AND T1.FCREATETIME>@FDATE AND T2.FPROCESSSTATUS=@FPROCESSSTATUS ORDER BY FCREATETIME DESC";
				paras.Add(new SqlParam("@FPROCESSSTATUS", KDDbType.String, processStatus));
			}
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					WarnCardDisplayData model = new WarnCardDisplayData();
					model.Id = Convert.ToInt64(rd["FID"]);
					model.FidMsgID = ObjectUtils.GetString(rd["FIDMSGID"]);
					model.Data = ObjectUtils.GetString(rd["FDATA"]);
					model.CreateTime = DateTime.Parse(ObjectUtils.GetString(rd["FCREATETIME"]));
					model.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
					model.MessageID = ObjectUtils.GetString(rd["FMESSAGEID"]);
					wcdc.Add(model);
				}
			}
			return wcdc;
		}
		/// <summary>
		/// 根据预警方案获取预警方案模型模型
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <returns></returns>
		public WarnDynamicModel GetWarnDynamicModel(Context ctx, string warnid)
		{
			WarnDynamicModel model = new WarnDynamicModel();

			DateTime testTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
			//用户时间减1个月
			DateTime compareDate = testTime.AddMonths(-1);
			// Reads the newest execution result from the last month for a plan with FRUN=1,
			// together with the plan's name in the user's locale and its next execution time.
			string sqlRecent = @"SELECT W.FID,W.FEXECUTETIME,WL.FNAME,R.FEXECUTESTATUS,R.FEXECUTESTARTTIME FROM T_BAS_WARNSOLUTION W
LEFT JOIN T_BAS_WARNSOLUTION_L WL ON WL.FID=W.FID AND WL.FLOCALEID=@FLOCALEID 
LEFT JOIN T_BAS_WARNEXECUTERESULT R ON R.FWARNID=W.FID
WHERE W.FRUN=1 AND W.FID=@FWARNID AND R.FEXECUTESTATUS IS NOT NULL AND R.FEXECUTESTARTTIME>@FDATE ORDER BY R.FEXECUTESTARTTIME DESC";
			// Identical query against the backup table T_BAS_WARNEXECUTERESULTBK. It is used only
			// when the current table gives no usable row.
			string sqlBackup = @"SELECT W.FID,W.FEXECUTETIME,WL.FNAME,R.FEXECUTESTATUS,R.FEXECUTESTARTTIME FROM T_BAS_WARNSOLUTION W
LEFT JOIN T_BAS_WARNSOLUTION_L WL ON WL.FID=W.FID AND WL.FLOCALEID=@FLOCALEID 
LEFT JOIN T_BAS_WARNEXECUTERESULTBK R ON R.FWARNID=W.FID
WHERE W.FRUN=1 AND W.FID=@FWARNID AND R.FEXECUTESTATUS IS NOT NULL AND R.FEXECUTESTARTTIME>@FDATE ORDER BY R.FEXECUTESTARTTIME DESC";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@FDATE", KDDbType.DateTime, compareDate) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sqlRecent, paras))
			{
				while (rd.Read())
				{
					model.WarnId = warnid;
					// ToShortDateString and ToShortTimeString format with the current culture, so
					// Date and Time are display text, not round-trippable values.
					model.Date = DateTime.Parse(ObjectUtils.GetString(rd["FEXECUTESTARTTIME"])).ToShortDateString();
					model.Time = DateTime.Parse(ObjectUtils.GetString(rd["FEXECUTESTARTTIME"])).ToShortTimeString();
					model.WarnName = ObjectUtils.GetString(rd["FNAME"]);
					model.Status = Convert.ToInt32(ObjectUtils.GetString(rd["FEXECUTESTATUS"]));
					model.NextExecuteTime = DateTime.Parse(ObjectUtils.GetString(rd["FEXECUTETIME"]));
					// Only the first row, the newest start time, is used.
					break;
				}
			}
			// The fallback runs whenever WarnName is still blank. That covers no recent result,
			// and also a row whose plan has no name in the user's locale.
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(model.WarnName))
			{
				using (IDataReader rd = DBUtils.ExecuteReader(ctx, sqlBackup, paras))
				{
					while (rd.Read())
					{
						model.WarnId = warnid;
						model.Date = DateTime.Parse(ObjectUtils.GetString(rd["FEXECUTESTARTTIME"])).ToShortDateString();
						model.Time = DateTime.Parse(ObjectUtils.GetString(rd["FEXECUTESTARTTIME"])).ToShortTimeString();
						model.WarnName = ObjectUtils.GetString(rd["FNAME"]);
						model.Status = Convert.ToInt32(ObjectUtils.GetString(rd["FEXECUTESTATUS"]));
						model.NextExecuteTime = DateTime.Parse(ObjectUtils.GetString(rd["FEXECUTETIME"]));
						break;
					}
				}
			}
			return model;
		}

		/// <summary>
		/// 针对预警卡片，插入一个用户预警卡片。
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="cardOption"></param>
		/// <returns></returns>
		public void InsertWarnUserCard(Context ctx, WarnCardOption cardOption)
		{
			//读取
			string readSql = "SELECT COUNT(*) AS COUNT FROM T_BAS_WARNUSERCARD WHERE FUSERID=@FUSERID AND FWARNID=@FWARNID";
			//单条插入
			string insertSql = "INSERT INTO T_BAS_WARNUSERCARD (FID,FWARNID,FUSERID,FISSHOW,FSTATUS) VALUES(@FID,@FWARNID,@FUSERID,@FISSHOW,@FSTATUS)";
			// The sequence id is drawn before the existence check, so it is consumed even when
			// nothing gets inserted.
			long id = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_WARNUSERCARD", 1).First();
			//0不显示 1显示
			string isChecked = "0";
			if (cardOption.IsSelected)
			{
				isChecked = "1";
			}
			List<SqlParam> pReadPara = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, cardOption.UserId), new SqlParam("@FWARNID", KDDbType.String, cardOption.WarnId) };
			List<SqlParam> pInsertPara = new List<SqlParam>{new SqlParam("@FID", KDDbType.Int64,id),
				new SqlParam("@FUSERID", KDDbType.Int64,cardOption.UserId),new SqlParam("@FWARNID", KDDbType.String,cardOption.WarnId),
				new SqlParam("@FISSHOW", KDDbType.String,isChecked),new SqlParam("@FSTATUS", KDDbType.String,cardOption.Status)};
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, readSql, pReadPara))
			{
				while (rd.Read())
				{
					int count = int.Parse(DBReaderUtils.GetString(rd, "COUNT"));
					// Insert only: when the user already has a card for the warning, the existing
					// row's show flag and status are left unchanged, unlike UpdateWarnUserCard.
					if (count <= 0)
					{
						DBUtils.Execute(ctx, insertSql, pInsertPara);
					}
					else
					{
						return;
					}
				}
			}
		}

		public WarnMsgAmountModelCollection GetTopWarnMsgAmtModel(Context ctx ,DateTime date)
		{
			WarnMsgAmountModelCollection wcdc = new WarnMsgAmountModelCollection();
			// Inner joins keep only user cards that are placed on the monitor card layout
			// (FPARAMETER holds the card row id) and that have a plan name in the user's locale,
			// ordered by layout sequence.
			string sql = "SELECT T0.*,T1.FSEQ,T2.FNAME FROM T_BAS_WARNUSERCARD T0 \r\n" +
				"INNER JOIN T_BAS_MONITORCARDDETAIL T1 ON T1.FPARAMETER=T0.FID \r\n" +
				"INNER JOIN T_BAS_WARNSOLUTION_L T2 ON T2.FID=T0.FWARNID \r\n" +
				"WHERE T0.FUSERID=@FUSERID AND T2.FLOCALEID=@FLOCALEID ORDER BY FSEQ ASC";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				// i starts at 1 and the loop stops when it reaches 5, so at most four cards are
				// returned: rows 1 to 4 are built, and the fifth read ends the loop.
				int i = 1;
				while (rd.Read())
				{
					if (i == 5)
					{
						break;
					}
					WarnMsgAmountModel model = new WarnMsgAmountModel();
					model.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
					model.Name = ObjectUtils.GetString(rd["FNAME"]);
					// The five dates are midnights going back from the given date: for a date on
					// day D at 14:30, Date is D 00:00, DateOne D-1 00:00, and so on to DateFour
					// D-4 00:00.
					model.Date = date.Date;
					model.DateOne = date.AddDays(-1).Date;
					model.DateTwo = date.AddDays(-2).Date;
					model.DateThree = date.AddDays(-3).Date;
					model.DateFour = date.AddDays(-4).Date;
					List<SqlParam> countParas = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, model.WarnId) };
					// Counts the window from the date's midnight up to the next midnight. The user
					// id and both timestamps are formatted into the SQL text with the {ts'...'}
					// escape; only the warning id is a bound parameter.
					string sqlCount = "SELECT COUNT(*) FCOUNT FROM T_BAS_WARNMERGEMESSAGE T0 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T1 ON T0.FMESSAGEID=T1.FMESSAGEID WHERE T0.FWARNID=@FWARNID AND T0.FRECEIVERID={0} AND T0.FCREATETIME>={{ts'{1}'}} AND T0.FCREATETIME<{{ts'{2}'}}";
					sqlCount = string.Format(sqlCount, ctx.UserId, date.Date.ToString("yyyy-MM-dd HH:mm:ss"), date.AddDays(1).Date.ToString("yyyy-MM-dd HH:mm:ss"));
					using (IDataReader txt = DBUtils.ExecuteReader(ctx, sqlCount, countParas))
					{
						while (txt.Read())
						{
							int tmp = 0;
							// Because of the LEFT JOIN, a merge message with three inside messages
							// adds 3 to the count, and one with none still adds 1.
							int.TryParse(ObjectUtils.GetString(txt["FCOUNT"]), out tmp);
							model.Amount = tmp;
						}
					}

					string sqlCountOne = "SELECT COUNT(*) FCOUNT FROM T_BAS_WARNMERGEMESSAGE T0 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T1 ON T0.FMESSAGEID=T1.FMESSAGEID WHERE T0.FWARNID=@FWARNID AND T0.FRECEIVERID={0} AND T0.FCREATETIME>={{ts'{1}'}} AND T0.FCREATETIME<{{ts'{2}'}}";
					// AmountOne covers the previous day, from its midnight up to the given date's
					// midnight.
					sqlCountOne = string.Format(sqlCountOne, ctx.UserId, date.AddDays(-1).Date.ToString("yyyy-MM-dd HH:mm:ss"), date.Date.ToString("yyyy-MM-dd HH:mm:ss"));
					using (IDataReader txt = DBUtils.ExecuteReader(ctx, sqlCountOne, countParas))
					{
						while (txt.Read())
						{
							int tmp = 0;
							int.TryParse(ObjectUtils.GetString(txt["FCOUNT"]), out tmp);
							model.AmountOne = tmp;
						}
					}

					string sqlCountTwo = "SELECT COUNT(*) FCOUNT FROM T_BAS_WARNMERGEMESSAGE T0 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T1 ON T0.FMESSAGEID=T1.FMESSAGEID WHERE T0.FWARNID=@FWARNID AND T0.FRECEIVERID={0} AND T0.FCREATETIME>={{ts'{1}'}} AND T0.FCREATETIME<{{ts'{2}'}}";
					// AmountTwo covers the window from two days back to one day back.
					sqlCountTwo = string.Format(sqlCountTwo, ctx.UserId, date.AddDays(-2).Date.ToString("yyyy-MM-dd HH:mm:ss"), date.AddDays(-1).Date.ToString("yyyy-MM-dd HH:mm:ss"));
					using (IDataReader txt = DBUtils.ExecuteReader(ctx, sqlCountTwo, countParas))
					{
						while (txt.Read())
						{
							int tmp = 0;
							int.TryParse(ObjectUtils.GetString(txt["FCOUNT"]), out tmp);
							model.AmountTwo = tmp;
						}
					}

					string sqlCountThree = "SELECT COUNT(*) FCOUNT FROM T_BAS_WARNMERGEMESSAGE T0 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T1 ON T0.FMESSAGEID=T1.FMESSAGEID WHERE T0.FWARNID=@FWARNID AND T0.FRECEIVERID={0} AND T0.FCREATETIME>={{ts'{1}'}} AND T0.FCREATETIME<{{ts'{2}'}}";
					// AmountThree covers the window from three days back to two days back.
					sqlCountThree = string.Format(sqlCountThree, ctx.UserId, date.AddDays(-3).Date.ToString("yyyy-MM-dd HH:mm:ss"), date.AddDays(-2).Date.ToString("yyyy-MM-dd HH:mm:ss"));
					using (IDataReader txt = DBUtils.ExecuteReader(ctx, sqlCountThree, countParas))
					{
						while (txt.Read())
						{
							int tmp = 0;
							int.TryParse(ObjectUtils.GetString(txt["FCOUNT"]), out tmp);
							model.AmountThree = tmp;
						}
					}
					string sqlCountFour = "SELECT COUNT(*) FCOUNT FROM T_BAS_WARNMERGEMESSAGE T0 LEFT JOIN T_BAS_WARNINSIDEMESSAGE T1 ON T0.FMESSAGEID=T1.FMESSAGEID WHERE T0.FWARNID=@FWARNID AND T0.FRECEIVERID={0} AND T0.FCREATETIME>={{ts'{1}'}} AND T0.FCREATETIME<{{ts'{2}'}}";
					// AmountFour covers the window from four days back to three days back, which
					// completes the five consecutive days.
					sqlCountFour = string.Format(sqlCountFour, ctx.UserId, date.AddDays(-4).Date.ToString("yyyy-MM-dd HH:mm:ss"), date.AddDays(-3).Date.ToString("yyyy-MM-dd HH:mm:ss"));
					using (IDataReader txt = DBUtils.ExecuteReader(ctx, sqlCountFour, countParas))
					{
						while (txt.Read())
						{
							int tmp = 0;
							int.TryParse(ObjectUtils.GetString(txt["FCOUNT"]), out tmp);
							model.AmountFour = tmp;
						}
					}

					// The counter rises only after a model is built, which is what caps the result
					// at four.
					i++;
					wcdc.Add(model);
				}
			}
			return wcdc;
		}
		/// <summary>
		/// 根据预警方案获取用户预警卡片数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public WarnCardModel GetWarnCardModelByWarnid(Context ctx, string warnid)
		{
			// Same joins as GetUserWarnCardList, narrowed to one warning. Only the first row is
			// read, and an empty model comes back when the user has no card for it.
			WarnCardModel model = new WarnCardModel();
			string sql = "SELECT T0.*, CML.FCARDTITLE,CML.FLOCALEID,WL.FNAME FROM\r\n" +
				"(SELECT C.*,CM.FID AS CMFID,W.FWARNLEVEL FROM T_BAS_WARNUSERCARD C \r\n" +
		"LEFT JOIN T_BAS_WARNCARDSETMAIN CM ON C.FWARNID = CM.FWARNID\r\n" +
		"LEFT JOIN T_BAS_WARNSOLUTION W ON W.FID = C.FWARNID\r\n" +
 "WHERE C.FUSERID=@FUSERID AND C.FWARNID=@FWARNID) T0\r\n" +
 "LEFT JOIN (SELECT * FROM T_BAS_WARNCARDSETMAIN_L WHERE FLOCALEID=@FLOCALEID) " +
		"AS CML ON CML.FID = T0.CMFID\r\n" +
		"LEFT JOIN (SELECT * FROM T_BAS_WARNSOLUTION_L WHERE FLOCALEID=@FLOCALEID) AS WL ON WL.FID = T0.FWARNID ";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@FWARNID", KDDbType.String, warnid) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{

					model.Id = Convert.ToInt64(ObjectUtils.GetString(rd["FID"]));
					model.UserId = Convert.ToInt64(ObjectUtils.GetString(rd["FUSERID"]));
					model.WarnId = warnid;
					if (ObjectUtils.GetString(rd["FISSHOW"]) == "0")
					{
						model.IsShow = false;
					}
					else
					{
						model.IsShow = true;

					}
					model.Status = ObjectUtils.GetString(rd["FSTATUS"]);
					model.CardTitle = ObjectUtils.GetString(rd["FCARDTITLE"]);
					model.WarnName = ObjectUtils.GetString(rd["FNAME"]);
					int tmpWarnLevel = 0;
					int.TryParse(ObjectUtils.GetString(rd["FWARNLEVEL"]), out tmpWarnLevel);
					model.Level = tmpWarnLevel;
					break;
				}
			}
			return model;
		}


		#region 监控卡片展示设置
		/// <summary>
		/// 更新当前用户的监控卡片展示设置表
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="monitorCardList"></param>
		public void UpdateMonitorCardDetail(Context ctx, List<MonitorCardDetailModel> monitorCardList)
		{
			// null means nothing changes. An empty list still reaches the delete below, so it
			// clears all of the user's layout rows.
			if (monitorCardList == null)
			{
				return;
			}
			//删除表历史数据
			string sqlDelete = string.Format("DELETE FROM T_BAS_MONITORCARDDETAIL WHERE FID={0}", ctx.UserId);
			//插入表数据
			string sqlInsert = "INSERT INTO T_BAS_MONITORCARDDETAIL (FID,FENTRYID,FSEQ,FCARDTYPE,FCARDNAME,FPARAMETER) VALUES(@FID,@FENTRYID,@FSEQ,@FCARDTYPE,@FCARDNAME,@FPARAMETER)";
			// The user's whole layout is deleted before anything is inserted, so the rows
			// afterwards are exactly the given list. FID stores the user id and each row gets its
			// own sequence FENTRYID.
			DBUtils.Execute(ctx, sqlDelete);
			foreach (MonitorCardDetailModel model in monitorCardList)
			{
				// One sequence call per card, so a list of n cards draws n ids.
				long id = ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_MONITORCARDDETAIL", 1).First();
				List<SqlParam> pInsertPara = new List<SqlParam>{new SqlParam("@FID", KDDbType.Int64,ctx.UserId),
					new SqlParam("@FENTRYID", KDDbType.Int64,id),
					new SqlParam("@FSEQ", KDDbType.Int32,model.Seq),
					new SqlParam("@FCARDTYPE", KDDbType.String,model.CardType),
					new SqlParam("@FCARDNAME", KDDbType.String,model.CardName),
					new SqlParam("@FPARAMETER", KDDbType.String,model.Parameter)};
				DBUtils.Execute(ctx, sqlInsert, pInsertPara);
			}

		}
		#endregion

		/// <summary>
		/// 根据预警方案信息查询预警方案最新的未读消息数量，最新的一条消息标识
		/// </summary>
		/// <param name="warnId"></param>
		/// <returns></returns>
		public MsgCountAndUrl GetMsgCountAndUrl(Context ctx, string warnId)
		{
			MsgCountAndUrl model = new MsgCountAndUrl();
			//判断挂卡片还是消息
			WarnDisplayFieldCollection wdfc = GetWarnDisplayFieldByWarnID(ctx, warnId);
			// A warning with no display fields is treated as a plain message, and one with fields
			// as a card.
			if (wdfc.Count == 0)
			{
				model.MessageType = "message";
			}
			else
			{
				model.MessageType = "card";
			}
			// Reuses the one-month card data of the current user, keeps this warning's rows and
			// counts those whose merge status is 0.
			WarnCardDisplayDataCollection wcdc = GetUserWardCardDataCollection(ctx);
			var tmp = wcdc.FindAll(x => x.WarnId == warnId);
			int countProcessing = tmp.Where(c => c.MegerStatus == 0).Count();
			// With no pending rows, the model keeps its default count, level and id, and only
			// MessageType is set.
			if (tmp != null && countProcessing > 0)
			{
				model.MessageCount = countProcessing;
				// tmp[0] is the newest row because the source query orders by creation time
				// descending, so level and message id reflect the latest message.
				model.Level = tmp[0].WarnLevel;
				if (model.MessageType.Equals("message"))
				{
					model.MessageId = tmp[0].MessageID;
				}
				else
				{
					//card
					WarnCardModel cardModel = GetWarnCardModelByWarnid(ctx, warnId);
					model.MessageId = cardModel.Id.ToString();
				}
			}
			return model;
		}

		/// <summary>
		/// 根据用户获取用户未读消息卡片数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public WarnCardDisplayDataCollection GetUserUnReadWardCardDataCollection(Context ctx)
		{
			//获取系统时间
			DateTime testTime = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
			//用户时间减1个月
			DateTime compareDate = testTime.AddMonths(-1);
			WarnCardDisplayDataCollection wcdc = new WarnCardDisplayDataCollection();
			// Only display rows whose merge message has FSTATUS 0 are returned.
			// UpdateStatusByMessageId sets that column to 1, which removes a message from this
			// list.
			string sql = @"SELECT T1.*,T2.FMESSAGEID,T2.FWARNLEVEL,T3.FSTATUS FROM T_BAS_WARNCARDDISPLAYDATA T1 
LEFT JOIN T_BAS_WARNINSIDEMESSAGE T2 ON T1.FIDMSGID = T2.FID 
LEFT JOIN T_BAS_WARNMERGEMESSAGE T3 ON T3.FMESSAGEID = T2.FMESSAGEID
WHERE T1.FUSERID=@FUSERID AND T1.FCREATETIME>@FDATE AND T3.FSTATUS=0 ORDER BY T1.FCREATETIME DESC";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId), new SqlParam("@FDATE", KDDbType.DateTime, compareDate) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					WarnCardDisplayData model = new WarnCardDisplayData();
					model.Id = Convert.ToInt64(rd["FID"]);
					model.FidMsgID = ObjectUtils.GetString(rd["FIDMSGID"]);
					model.Data = ObjectUtils.GetString(rd["FDATA"]);
					model.CreateTime = DateTime.Parse(ObjectUtils.GetString(rd["FCREATETIME"]));
					model.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
					model.MessageID = ObjectUtils.GetString(rd["FMESSAGEID"]);
					int tmpWarnLevel = 0;
					// A missing or non-numeric level becomes 0.
					int.TryParse(ObjectUtils.GetString(rd["FWARNLEVEL"]), out tmpWarnLevel);
					model.WarnLevel = tmpWarnLevel;

					wcdc.Add(model);
				}
			}
			return wcdc;
		}
		/// <summary>
		/// 获取业务监控的一些显示信息
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public WarnParamConfigInfo GetWarnParamConfigInfo(Context ctx)
		{
			var warnSysPmtInfo = new WarnParamConfigInfo();

			var sysPmsService = ServiceFactory.GetService<ISystemParameterService>(ctx);
			// The warning system parameter is loaded with zero ids in all id positions.
			var warnSysPmt = sysPmsService.Load(ctx, 0L, 0L, "BAS_WarnSystemParameter", 0L, true);
			if (warnSysPmt != null)
			{
				// Dbid is read only when the object has that property, and is otherwise empty.
				// FEnableSendMsg is converted with false as its fallback.
				warnSysPmtInfo.Dbid = warnSysPmt.Contains("FDbid") ? ObjectUtils.GetString(warnSysPmt["FDbid"]) : string.Empty;

				var enableSendMsg = ObjectUtils.Object2Bool(warnSysPmt["FEnableSendMsg"], false);

				warnSysPmtInfo.EnableSendMsg = enableSendMsg;
			}
			else
			{
				var businessInfo = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BAS_WarnSystemParameter", true)).BusinessInfo;

				warnSysPmt = new DynamicObject(businessInfo.GetDynamicObjectType());

				warnSysPmt["AppVersion"] = 1;

				// Without a stored parameter the info reports an empty Dbid and sending disabled.
				warnSysPmtInfo.Dbid = string.Empty;
				warnSysPmtInfo.EnableSendMsg = false;
			}
			return warnSysPmtInfo;
		}
		/// <summary>
		/// 保存业务监控单例系统参数
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public ResultInfo SaveWarnParamConfig(Context ctx, WarnParamConfigInfo info)
		{
			ResultInfo result = new ResultInfo();
			// The result starts successful and turns false only on validation errors or an
			// exception.
			result.Successful = true;
			try
			{
				var sysPmsService = ServiceFactory.GetSystemParameterService(ctx);
				var businessInfo = ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, "BAS_WarnSystemParameter", true)).BusinessInfo;
				var service = ServiceFactory.GetService<ISystemParameterService>(ctx);
				//保存
				var warnSysPmt = service.Load(ctx, 0L, 0L, "BAS_WarnSystemParameter", 0L, true);
				// With no stored parameter, a new object of the form's type is created with
				// AppVersion 1, so the save below inserts it.
				if (warnSysPmt == null)
				{
					warnSysPmt = new DynamicObject(businessInfo.GetDynamicObjectType());
					warnSysPmt["AppVersion"] = 1;
				}
				warnSysPmt["FEnableSendMsg"] = info.EnableSendMsg;
				warnSysPmt["FDbid"] = info.Dbid;

				// Both values are written onto the loaded or new object before this single save.
				IOperationResult operationResult = sysPmsService.Save(ctx, businessInfo, warnSysPmt, 0L, 0L, true, 0L, "");
				if (!operationResult.IsSuccess)
				{
					string message = string.Empty;
					// Each validation message is followed by a newline: two errors give "first"
					// NEWLINE "second" NEWLINE.
					foreach (var item in operationResult.ValidationErrors)
					{
						message += string.Format("{0}{1}", item.Message, Environment.NewLine);
					}
					result.Successful = false;
					result.Message = message;
				}
				var loginfo = Kingdee.BOS.KDConfiguration.Current;
				// The submitted info is logged as JSON only when the configuration's OpenLogModel
				// switch is on.
				if(loginfo.OpenLogModel)
				{
					Logger.Info("Kingdee.BOS.App.Core.Warn.WarnService.SaveWarnParamConfig", Kingdee.BOS.JSON.KDObjectConverter.SerializeObject(info));
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and returned as a failed result with the exception
				// message; they are not rethrown.
				Logger.Error("Kingdee.BOS.App.Core.Warn.WarnService.SaveWarnParamConfig", ex.Message,ex);
				result.Successful = false;
				result.Message = ex.Message;
			}
			return result;
		}

		#region 保存首页卡片信息及用户权限


		/// <summary>
		/// 保存首页卡片信息
		/// </summary>
		/// <param name="cardInfo"></param>
		public void InsertH5LayoutCardInfo(Context ctx, WarnH5LayoutCardInfo cardInfo, List<int> useridList, List<int> roleidList)
		{
			//读取
			string readSql = "SELECT COUNT(*) AS COUNT FROM T_BAS_H5LAYOUTCARDINFO WHERE FPARAMETER=@FPARAMETER";
			//单条插入
			string insertSql = @"INSERT INTO T_BAS_H5LAYOUTCARDINFO(FID,FNUMBER,FCREATORID,FMODIFIERID,FAUDITORID,FFORBIDDERID,FDOCUMENTSTATUS,FCREATEDATE,FMODIFYDATE,FAUDITDATE,FFORBIDDATE,FFORBIDSTATUS,FISSYSPRESET,FCARDTYPE,FISAUTOHEIGHT,FTHUMBNAILIMAGE,FPARAMETER,FISREPEAT) VALUES 
(@FID,@FNUMBER,@FCREATORID,@FMODIFIERID,@FAUDITORID,@FFORBIDDERID,@FDOCUMENTSTATUS,@FCREATEDATE,@FMODIFYDATE,@FAUDITDATE,@FFORBIDDATE,@FFORBIDSTATUS,@FISSYSPRESET,@FCARDTYPE,@FISAUTOHEIGHT,@FTHUMBNAILIMAGE,@FPARAMETER,@FISREPEAT)";
			// Both sequence ids are drawn before the existence check, so they are consumed even
			// when the card already exists.
			int id = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_BAS_H5LAYOUTCARDINFO", 1).First();

			//插入表头(多语)
			string insertMutilSql = "INSERT INTO T_BAS_H5LAYOUTCARDINFO_L(FPKID,FID,FLOCALEID,FNAME,FDESCRIPTION) VALUES (@FPKID,@FID,@FLOCALEID,@FNAME,@FDESCRIPTION)";
			int mutilid = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_BAS_H5LAYOUTCARDINFO_L", 1).First();

			List<SqlParam> pReadPara = new List<SqlParam> { new SqlParam("@FPARAMETER", KDDbType.String, cardInfo.Parameter) };
			List<SqlParam> pInsertPara = new List<SqlParam>{new SqlParam("@FID", KDDbType.Int32,id),
	new SqlParam("@FNUMBER", KDDbType.String,cardInfo.Number),
	new SqlParam("@FCREATORID", KDDbType.Int32,cardInfo.CreatorID),
	new SqlParam("@FMODIFIERID", KDDbType.Int32,cardInfo.ModifierID),
	new SqlParam("@FAUDITORID", KDDbType.Int32,cardInfo.AuditorID),
	new SqlParam("@FFORBIDDERID", KDDbType.Int32,cardInfo.ForbidderID),
	new SqlParam("@FDOCUMENTSTATUS", KDDbType.String,cardInfo.DocumentStatus),
	new SqlParam("@FCREATEDATE", KDDbType.DateTime,cardInfo.CreateDate),
	new SqlParam("@FMODIFYDATE", KDDbType.DateTime,cardInfo.ModifyDate),
	new SqlParam("@FAUDITDATE", KDDbType.DateTime,cardInfo.AuditDate),
	new SqlParam("@FFORBIDDATE", KDDbType.DateTime,null),
	new SqlParam("@FFORBIDSTATUS", KDDbType.String,cardInfo.ForbidStatus),
	new SqlParam("@FISSYSPRESET", KDDbType.String,cardInfo.IsSysPreset),
	new SqlParam("@FCARDTYPE", KDDbType.Int32,cardInfo.CardType),
	new SqlParam("@FISAUTOHEIGHT", KDDbType.String,cardInfo.IsAutoHeight),
	new SqlParam("@FTHUMBNAILIMAGE", KDDbType.String,cardInfo.ThumbnailImage),
	new SqlParam("@FPARAMETER", KDDbType.String,cardInfo.Parameter),
	new SqlParam("@FISREPEAT", KDDbType.String,cardInfo.IsRepeat)};


			//表头多语言 
			List<SqlParam> pInsertMutilPara = new List<SqlParam>{
	new SqlParam("@FPKID", KDDbType.Int32,mutilid),
	new SqlParam("@FID", KDDbType.Int32,id),
	new SqlParam("@FLOCALEID", KDDbType.Int32,ctx.UserLocale.LCID),
	new SqlParam("@FNAME", KDDbType.String,cardInfo.Name),
new SqlParam("@FDESCRIPTION", KDDbType.String,string.Empty)};
			// The card is keyed by FPARAMETER: the COUNT row decides between inserting header plus
			// name row and updating the existing card.
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, readSql, pReadPara))
			{
				while (rd.Read())
				{
					int count = int.Parse(DBReaderUtils.GetString(rd, "COUNT"));
					if (count <= 0)
					{
						// Header first, then the name row in the user's locale, because the name
						// row points at the header FID.
						DBUtils.Execute(ctx, insertSql, pInsertPara);
						DBUtils.Execute(ctx, insertMutilSql, pInsertMutilPara);
					}
					else
					{
						//这里只考虑修改名称
						string updateMutilSql = "UPDATE T_BAS_H5LAYOUTCARDINFO_L SET FNAME=@FNAME WHERE FID=(SELECT FID FROM T_BAS_H5LAYOUTCARDINFO WHERE FPARAMETER=@FPARAMETER)";
						List<SqlParam> pUpmultiPara = new List<SqlParam>{
	new SqlParam("@FNAME", KDDbType.String,cardInfo.Name),
	new SqlParam("@FPARAMETER", KDDbType.String,cardInfo.Parameter)};
						// The subquery matches the card by parameter, and every locale row of that
						// card gets the new name.
						DBUtils.Execute(ctx, updateMutilSql, pUpmultiPara);

						//根据参数查id
						string selectIDSql = "SELECT FID FROM T_BAS_H5LAYOUTCARDINFO WHERE FPARAMETER=@FPARAMETER";
						using (IDataReader rd1 = DBUtils.ExecuteReader(ctx, selectIDSql, pReadPara))
						{
							while (rd1.Read())
							{
								// id is replaced with the stored card's FID so the permission
								// rebuild targets the existing card, not the unused sequence id.
								int.TryParse(DBReaderUtils.GetString(rd1, "FID"), out id);
							}
						}
					}

					// Runs for both new and existing cards, so the user and role lists always
					// replace the stored permissions.
					UpdateCardInfoUserRole(ctx, cardInfo, useridList, roleidList, id);
				}
			}


		}

		//添加预警卡片用户权限
		private void UpdateCardInfoUserRole(Context ctx, WarnH5LayoutCardInfo cardInfo, List<int> useridList, List<int> roleidList, int id)
		{
			// Both permission tables are cleared for the card and then rebuilt from the lists, so
			// the stored permissions match the lists exactly. Both lists must be non-null, and
			// empty lists leave the card with no permissions.
			string deleteSqlUser = "DELETE FROM T_BAS_H5LAYOUTCARDINFOUSER WHERE FID=@FID";
			string deleteSqlRole = "DELETE FROM T_BAS_H5LAYOUTCARDINFOROLE WHERE FID=@FID";
			List<SqlParam> pID = new List<SqlParam> { new SqlParam("@FID", KDDbType.Int32, id) };
			DBUtils.Execute(ctx, deleteSqlUser, pID);
			DBUtils.Execute(ctx, deleteSqlRole, pID);

			//user
			foreach (int userid in useridList)
			{
				string insertSqlUser = @"INSERT INTO T_BAS_H5LAYOUTCARDINFOUSER(FENTRYID,FID,FUSERID,FMODIFYDATEUSER) VALUES (@FENTRYID,@FID,@FUSERID,@FMODIFYDATEUSER)";
				// Each permission row gets its own sequence id, and the card's CreateDate is
				// stored as its modification date.
				int fentryid = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_BAS_H5LAYOUTCARDINFOUSER", 1).First();
				List<SqlParam> pInsertPara = new List<SqlParam>{new SqlParam("@FENTRYID", KDDbType.Int32,fentryid),
	new SqlParam("@FID", KDDbType.Int32,id),
	new SqlParam("@FUSERID", KDDbType.Int32,userid),
	new SqlParam("@FMODIFYDATEUSER", KDDbType.DateTime,cardInfo.CreateDate)};
				DBUtils.Execute(ctx, insertSqlUser, pInsertPara);
			}
			//role
			foreach (int roleid in roleidList)
			{
				string insertSqlRole = @"INSERT INTO T_BAS_H5LAYOUTCARDINFOROLE(FENTRYID,FID,FUSERROLEID,FMODIFYDATEROLE) VALUES (@FENTRYID,@FID,@FUSERROLEID,@FMODIFYDATEROLE)";
				// Roles follow the same pattern as users: a fresh entry id per role, stamped with
				// the card's CreateDate.
				int fentryid = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_BAS_H5LAYOUTCARDINFOROLE", 1).First();
				List<SqlParam> pInsertPara = new List<SqlParam>{new SqlParam("@FENTRYID", KDDbType.Int32,fentryid),
	new SqlParam("@FID", KDDbType.Int32,id),
	new SqlParam("@FUSERROLEID", KDDbType.Int32,roleid),
	new SqlParam("@FMODIFYDATEROLE", KDDbType.DateTime,cardInfo.CreateDate)};
				DBUtils.Execute(ctx, insertSqlRole, pInsertPara);
			}
		}
		#endregion

		/// <summary>
		/// 更新影响的执行记录信息
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="filter">过滤条件</param>
		/// <returns>更新行数</returns>
		public int UpdateReadedWarnExecRemind(Context ctx, string filter)
		{
			int updated = 0;
			String sql = String.Empty;
			// A non-blank filter is appended verbatim as the WHERE clause, so it must be a
			// complete SQL condition on T_BAS_WARNEXECREMIND. A blank filter marks every unread
			// reminder as read.
			if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter))
			{
				sql = "UPDATE T_BAS_WARNEXECREMIND SET FISREAD='1' WHERE " + filter;
			}
			else
			{
				sql = "UPDATE T_BAS_WARNEXECREMIND SET FISREAD='1' WHERE FISREAD='0'";
			}
			// Returns the number of rows the update touched.
			updated = DBUtils.Execute(ctx, sql);
			return updated;
		}
		/// <summary>
		/// 更新多条件配置
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="sqlRptCondition"></param>
		public int UpdateSqlRptWarnCondition(Context ctx, WarnSqlRptCondition sqlRptCondition)
		{
			int result = 0;
			string updateSql = @"UPDATE T_BAS_WARNCONDITIONSQLRPT SET FCONDITION=@FCONDITION, FOBJECTTYPEID=@FOBJECTTYPEID, FWARNID=@FWARNID WHERE FID=@FID";
			List<SqlParam> paras = new List<SqlParam>{
				new SqlParam("@FCONDITION",KDDbType.String, sqlRptCondition.Condition),
				new SqlParam("@FOBJECTTYPEID",KDDbType.String, sqlRptCondition.ObjectTypeId),
				new SqlParam("@FWARNID",KDDbType.String, sqlRptCondition.WarnId),
				new SqlParam("@FID",KDDbType.String, sqlRptCondition.Id)};
			// Update first; when no row has this FID, the same parameters drive an insert. The
			// returned count comes from whichever statement ran last.
			result = DBUtils.Execute(ctx, updateSql, paras);
			if (result < 1)
			{
				string insertSql = @"INSERT INTO T_BAS_WARNCONDITIONSQLRPT(FCONDITION,FOBJECTTYPEID,FWARNID,FID) VALUES (@FCONDITION,@FOBJECTTYPEID,@FWARNID,@FID)";
				result = DBUtils.Execute(ctx, insertSql, paras);
			}
			return result;
		}
		/// <summary>
		/// 查询多条件配置
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public WarnSqlRptCondition QuerysqlRptCondition(Context ctx, string id)
		{
			// An empty object is returned when no row matches, and Id is set only when a row is
			// found.
			WarnSqlRptCondition conditionSqlRpt = new WarnSqlRptCondition();
			string sql = @"SELECT * FROM T_BAS_WARNCONDITIONSQLRPT WHERE FID=@FID";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FID", KDDbType.String, id) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					conditionSqlRpt.Id = id;
					conditionSqlRpt.Condition = ObjectUtils.GetString(rd["FCONDITION"]);
					conditionSqlRpt.ObjectTypeId = ObjectUtils.GetString(rd["FOBJECTTYPEID"]);
					conditionSqlRpt.WarnId = ObjectUtils.GetString(rd["FWARNID"]);
				}
			}
			return conditionSqlRpt;
		}
		/// <summary>
		/// 执行预警对象同步任务
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public ResultInfo ExecuteWarnObjectSyncTask(Context ctx)
		{
			ResultInfo resultInfo = new ResultInfo();
			// As with the clean-up task, success is reported once Start returns, and exceptions
			// propagate.
			WarnObjectSyncTask dataSyncTask = new WarnObjectSyncTask(ctx);
			dataSyncTask.Start(null);
			resultInfo.Successful = true;
			return resultInfo;
		}
		/// <summary>
		/// 根据消息簡要ID和user获取卡片片数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnid"></param>
		/// <param name="messageid">消息簡要ID</param>
		/// <param name="userID">用户ID</param>
		/// <returns></returns>
		public List<WarnDisplayFieldValueCollection> GetWarnDisFieldValueListByUserID(Context ctx, string warnid, string messageid, long userID)
		{
			List<WarnDisplayFieldValueCollection> wdfvc = new List<WarnDisplayFieldValueCollection>();
			// The group id comes from the newest merge message matching both warning and message
			// id. All inside messages of that group are then listed for the given user instead of
			// the current one.
			string sqlIdgroup = "SELECT FUSERMSGGROUPID FROM T_BAS_WARNMERGEMESSAGE WHERE FWARNID=@FWARNID AND FMESSAGEID=@FMESSAGEID ORDER BY FCREATETIME DESC";
			string idgroup = string.Empty;
			List<SqlParam> parasIDgroup = new List<SqlParam> { new SqlParam("@FWARNID", KDDbType.String, warnid), new SqlParam("@FMESSAGEID", KDDbType.String, messageid) };
			using (IDataReader rdIDgroup = DBUtils.ExecuteReader(ctx, sqlIdgroup, parasIDgroup))
			{
				while (rdIDgroup.Read())
				{
					idgroup = DBReaderUtils.GetString(rdIDgroup, "FUSERMSGGROUPID");
					break;
				}
			}

			string sqlWarnDisplayFieldValue = "SELECT I.FID, I.FMESSAGEID, D.FDATA, IL.FTITLE, IL.FCONTENT, I.FPROCESSSTATUS FROM T_BAS_WARNINSIDEMESSAGE I INNER JOIN T_BAS_WARNMSGDISPLAYDATA D ON D.FIDMSGID = I.FID LEFT JOIN T_BAS_WARNINSIDEMESSAGE_L IL ON IL.FID = I.FID AND IL.FLOCALEID=@FLOCALEID WHERE I.FMESSAGEID IN (SELECT FMESSAGEID FROM T_BAS_WARNMERGEMESSAGE WHERE FUSERMSGGROUPID=@FUSERMSGGROUPID) AND D.FUSERID=@FUSERID";
			// The title locale still comes from the caller's context, while the user filter uses
			// userID.
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FUSERMSGGROUPID", KDDbType.String, idgroup), new SqlParam("@FUSERID", KDDbType.Int64, userID), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sqlWarnDisplayFieldValue, paras))
			{
				while (rd.Read())
				{
					WarnDisplayFieldValueCollection model = new WarnDisplayFieldValueCollection();
					model.Data = DBReaderUtils.GetString(rd, "FDATA");
					model.Title = DBReaderUtils.GetString(rd, "FTITLE");
					model.Content = DBReaderUtils.GetString(rd, "FCONTENT");
					model.ProcessStatus = int.Parse(DBReaderUtils.GetString(rd, "FPROCESSSTATUS"));
					model.MessageID = DBReaderUtils.GetString(rd, "FMESSAGEID");
					model.FidMsgID = DBReaderUtils.GetString(rd, "FID");
					wdfvc.Add(model);
				}
			}
			return wdfvc;
		}

		/// <summary>
		/// 获取预警方案信息（DS ID和预警方案信息展示设置ID）
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="warnId"></param>
		/// <returns></returns>
		public WarnSolutionInfo GetWarnSolutionInfo(Context ctx, string warnId)
		{
			WarnSolutionInfo solutionInfo = new WarnSolutionInfo();

			// The LEFT JOIN keeps plans without a display setting; their WarnDetailShowSetId
			// parses to 0.
			string sql = "SELECT T0.FWARNOBJECT,T1.FID FWARNDETAILSHOWSETID FROM T_BAS_WARNSOLUTION T0 LEFT JOIN T_BAS_WARNDISPLAYMAIN T1 ON T0.FID=T1.FWARNID WHERE T0.FID=@FID";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FID", KDDbType.String, warnId) };
			// 动态表单服务
			IMetaDataService formDemManager = ServiceFactory.GetMetaDataService(ctx);
			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				if (rd.Read())
				{
					long fid = 0;
					solutionInfo.WarnId = warnId;
					solutionInfo.WarnObject = DBReaderUtils.GetString(rd, "FWARNOBJECT");
					long.TryParse(DBReaderUtils.GetString(rd, "FWARNDETAILSHOWSETID"), out fid);
					solutionInfo.WarnDetailShowSetId = fid;
					// The data source id comes from the plan's warning-object form. Both metadata
					// loads happen only when the plan row exists, so an unknown id returns an
					// almost empty object.
					solutionInfo.DataSourceId = GetDataSourceID(ctx, solutionInfo.WarnObject);
					// 预警方案数据源元数据
					solutionInfo.DataSourceFormMetadata = (formDemManager.Load(ctx, solutionInfo.DataSourceId, true) as FormMetadata);
					// 预警方案信息展示设置元数据
					solutionInfo.WarnDetailShowSetMetadata = (formDemManager.Load(ctx, "BAS_WarnDetailShowSet", true) as FormMetadata);
				}
			}

			return solutionInfo;
		}

		// 获取预警方案数据源实体ID
		private string GetDataSourceID(Context ctx, String strFormId)
		{
			string strRtn = string.Empty;
			WarnForm warnForm = null;
			// A blank form id gives an empty string. Otherwise the form is cast to WarnForm, which
			// throws InvalidCastException for any other form type.
			if (!string.IsNullOrWhiteSpace(strFormId))
			{
				FormMetadata meta = GetFormMetadata(ctx, strFormId);
				warnForm = (WarnForm)meta.BusinessInfo.GetForm();
				strRtn = warnForm.DataSourceId;
			}
			return strRtn;
		}
		#endregion

		#region 工作台消息控制器专用
		/// <summary>
		///  工作台消息控制器调用，更新消息处理状态
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="groupIds"></param>
		public void UpdateProcessStatusByDetailGroupId(Context ctx, List<string> groupIds)
		{
			// A null or empty list returns before any SQL is built.
			if (groupIds == null || groupIds.Count < 1)
			{
				return;
			}
			// GetSqlWithCardinality builds a SELECT over the table-valued @FID parameter whose
			// rows the EXISTS clause refers to as B.FID, so the ids travel as one table parameter
			// instead of a literal IN list.
			string strParameterNames = StringUtils.GetSqlWithCardinality(groupIds.Count, "@FID", 3, false);
			string sqlDataSet = string.Format("UPDATE T_BAS_WARNINSIDEMESSAGE SET FProcessPersonId=@FUSERID,FProcessStatus='1' WHERE EXISTS ({0} WHERE B.FID=T_BAS_WARNINSIDEMESSAGE.FDETAILMSGGROUPID)", strParameterNames);
			// Every inside message whose detail group id is in the list is marked processed ('1')
			// by the current user, whose id is narrowed to Int32.
			List<SqlParam> parasDataSet = new List<SqlParam>
			{
				new SqlParam("@FUSERID", KDDbType.Int32, (int)ctx.UserId),
				new SqlParam("@FID", KDDbType.udt_nvarchartable, groupIds.ToArray())
			};
			DBUtils.Execute(ctx, sqlDataSet, parasDataSet);
		}
		/// <summary>
		///  （消息处理弹窗调用）根据预警消息ID获取该条消息所属的明细分组ID
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="ids"></param>
		public List<string> GetDetailMsgGroupIds(Context ctx, List<string> ids)
		{
			List<string> detailGroupIds = new List<string>();
			// ids must not be null. Duplicates are removed before binding, and empty or repeated
			// group ids in the result are dropped, so each group id is returned once.
			string strParameterNames = StringUtils.GetSqlWithCardinality(ids.Count, "@FID", 3, false);
			string sqlDetailGroupIds = string.Format("SELECT FDETAILMSGGROUPID FROM T_BAS_WARNINSIDEMESSAGE WHERE EXISTS ({0} WHERE B.FID=T_BAS_WARNINSIDEMESSAGE.FID)", strParameterNames);
			List<SqlParam> parasDetailGroupIds = new List<SqlParam>
			{
				new SqlParam("@FID", KDDbType.udt_nvarchartable,ids.Distinct().ToArray() )
			};
			using (IDataReader rdDetailGroupIds = DBUtils.ExecuteReader(ctx, sqlDetailGroupIds, parasDetailGroupIds))
			{
				while (rdDetailGroupIds.Read())
				{
					string detailGroupId = ObjectUtils.GetString(rdDetailGroupIds["FDETAILMSGGROUPID"]);
					if (!ObjectUtils.IsNullOrEmpty(detailGroupId) && !detailGroupIds.Contains(detailGroupId))
					{
						detailGroupIds.Add(detailGroupId);
					}
				}
			}
			return detailGroupIds;
		}
		/// <summary>
		///  工作台消息控制器调用，更新消息处理状态
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="messageId"></param>
		/// <param name="isUpdateUserGroupMsg"></param>
		public void UpdateProcessStatusByMessageId(Context ctx, string messageId, bool isUpdateUserGroupMsg = false)
		{
			List<SqlParam> messageParas = new List<SqlParam> { new SqlParam("@FMESSAGEID", KDDbType.String, messageId) };
			// By default, marks the one merge message and all its inside messages as processed.
			// The current user id is formatted into the second statement as the processor.
			if (!isUpdateUserGroupMsg)
			{
				string sql = "UPDATE T_BAS_WARNMERGEMESSAGE SET FPROCESSSTATUS='1' WHERE FMESSAGEID=@FMESSAGEID;";
				DBUtils.Execute(ctx, sql, messageParas);
				string sqlDataSet = string.Format("UPDATE T_BAS_WARNINSIDEMESSAGE SET FPROCESSSTATUS='1',FPROCESSPERSONID={0} WHERE FMESSAGEID=@FMESSAGEID;", ctx.UserId);
				DBUtils.Execute(ctx, sqlDataSet, messageParas);
			}
			else
			{
				// In group mode, every merge message that shares a user message group with the
				// given message is collected and processed together.
				List<string> batchMessageIds = new List<string>();
				//获取要批量处理的消息ID
				string sql = "SELECT FMESSAGEID,FUSERMSGGROUPID FROM T_BAS_WARNMERGEMESSAGE WHERE FUSERMSGGROUPID IN (SELECT FUSERMSGGROUPID FROM T_BAS_WARNMERGEMESSAGE WHERE FMESSAGEID=@FMESSAGEID)";

				using (IDataReader tmpRd = DBUtils.ExecuteReader(ctx, sql, messageParas))
				{
					while (tmpRd.Read())
					{
						string batchUserGroupMessageId = ObjectUtils.GetString(tmpRd["FUSERMSGGROUPID"]);
						string batchMessageId = ObjectUtils.GetString(tmpRd["FMESSAGEID"]);
						// Rows with an empty group id or message id are skipped, so a message with
						// no group processes nothing in this mode.
						if (!ObjectUtils.IsNullOrEmpty(batchUserGroupMessageId))
						{
							if (!ObjectUtils.IsNullOrEmpty(batchMessageId))
							{
								batchMessageIds.Add(batchMessageId);
							}
						}
					}
				}
				// Nothing is updated when no ids were collected. Otherwise the merge messages and
				// their inside messages are marked processed with one table-valued parameter.
				if (batchMessageIds.Count > 0)
				{
					string strParameterNames = StringUtils.GetSqlWithCardinality(batchMessageIds.Count, "@FID", 3, false);
					string sqlInner = string.Format("UPDATE T_BAS_WARNMERGEMESSAGE SET FPROCESSSTATUS='1' WHERE EXISTS ({0} WHERE B.FID=T_BAS_WARNMERGEMESSAGE.FMESSAGEID)", strParameterNames);
					string sqlDataSet = string.Format("UPDATE T_BAS_WARNINSIDEMESSAGE SET FPROCESSSTATUS='1',FPROCESSPERSONID={0} WHERE EXISTS ({1} WHERE B.FID=T_BAS_WARNINSIDEMESSAGE.FMESSAGEID)", ctx.UserId, strParameterNames);
					List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FID", KDDbType.udt_nvarchartable, batchMessageIds.Distinct().ToArray()) };
					DBUtils.Execute(ctx, sqlInner, paras);
					DBUtils.Execute(ctx, sqlDataSet, paras);
				}
			}
		}

		public void UpdateStatusByMessageId(Context ctx, string messageId)
		{

			// Sets FSTATUS, not FPROCESSSTATUS, to '1'. FSTATUS is the column the unread-card
			// query filters on 0, so this takes a message off the unread list without marking it
			// processed.
			string sql = "UPDATE T_BAS_WARNMERGEMESSAGE SET FSTATUS='1' WHERE FMESSAGEID=@FMESSAGEID;";
			List<SqlParam> paras = new List<SqlParam> { new SqlParam("@FMESSAGEID", KDDbType.String, messageId) };
			DBUtils.Execute(ctx, sql, paras);
		}

		/// <summary>
		/// 根据消息设置更新预警消息能否处理
		/// </summary>
		/// <param name="ctx">上下文环境</param>
		/// <param name="messageSetIds">预警消息设置ID集合</param>
		/// <param name="status">消息能否处理状态</param>
		public void UpdateMessageSetCanProcessStatus(Context ctx, List<string> messageSetIds, string status)
		{
			// A null or empty list returns without touching the database.
			if (messageSetIds == null || messageSetIds.Count == 0)
			{
				return;
			}
			// One UPDATE per message-set id, all sent through one ExecuteBatch call; status and id
			// are both bound as AnsiString.
			List<SqlObject> sqlObjs = new List<SqlObject>();
			foreach (var messageSetId in messageSetIds)
			{
				var srtSql = "UPDATE T_BAS_WARNMESSAGESET SET FCANPROCESSMSG=@FCANPROCESSMSG WHERE FID=@FID;";
				var warnMessage = new List<SqlParam>();
				warnMessage.Add(new SqlParam("@FCANPROCESSMSG", KDDbType.AnsiString, status));
				warnMessage.Add(new SqlParam("@FID", KDDbType.AnsiString, messageSetId));
				SqlObject sqo_NewWarnMessage = new SqlObject(srtSql, warnMessage);
				sqlObjs.Add(sqo_NewWarnMessage);
			}
			if (sqlObjs.Count > 0)
			{
				// The number of queued statements is logged before the batch runs.
				Logger.Info("BAS", string.Format("WarnSolution UpdateMessageSetCanProcessStatus:{0}",sqlObjs.Count));
				DBUtils.ExecuteBatch(ctx, sqlObjs);
			}
		}

		public List<HomeWarnMsgDataModel> GetHomeWarnMsgDataModels(Context ctx, int count)
		{
			// A positive count inserts "TOP n" into the select: count 10 gives "SELECT TOP 10
			// ...". Zero or a negative count returns every matching row.
			string topText = count > 0 ? "TOP " + count.ToString() : ""; //默认
			List<HomeWarnMsgDataModel> lstsort = new List<HomeWarnMsgDataModel>();

			// Lists the current user's merge messages with process status '0' or '2', newest
			// first, with the merge title and plan name in the user's locale and the can-process
			// flag from the plan's message setting.
			string sql = $@"SELECT {topText} T0.FWARNID, T0.FMESSAGEID, T0.FWARNLEVEL, T0.FCREATETIME, T0.FPROCESSSTATUS, 
T1.FMERGETITLE, T2.FNAME, T4.FCANPROCESSMSG FROM T_BAS_WARNMERGEMESSAGE T0 
LEFT JOIN T_BAS_WARNMERGEMESSAGE_L T1 ON T0.FMESSAGEID=T1.FMESSAGEID AND T1.FLOCALEID=@FLOCALEID 
LEFT JOIN T_BAS_WARNSOLUTION_L T2 ON T0.FWARNID=T2.FID AND T2.FLOCALEID=@FLOCALEID 
LEFT JOIN T_BAS_WARNSOLUTION T3 ON T0.FWARNID=T3.FID 
LEFT JOIN T_BAS_WARNMESSAGESET T4 ON T3.FWARNMSGID=T4.FID 
WHERE T0.FRECEIVERID=@FRECEIVERID AND T0.FPROCESSSTATUS IN('0','2') ORDER BY T0.FCREATETIME DESC";
			List<SqlParam> paras = new List<SqlParam> {
				new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID),
				new SqlParam("@FRECEIVERID", KDDbType.Int32, ctx.UserId) };

			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					HomeWarnMsgDataModel model = new HomeWarnMsgDataModel();
					model.FCreateTime = DateTime.Parse(ObjectUtils.GetString(rd["FCREATETIME"]));
					model.FMergeTitle = ObjectUtils.GetString(rd["FMERGETITLE"]);
					model.FMessageId = ObjectUtils.GetString(rd["FMESSAGEID"]);
					model.FProcessStatus = int.Parse(ObjectUtils.GetString(rd["FPROCESSSTATUS"]));
					model.FWarnId = ObjectUtils.GetString(rd["FWARNID"]);
					// int.Parse throws if the level or status text is blank or not a whole number,
					// which stops the whole listing.
					model.FWarnLevel = int.Parse(ObjectUtils.GetString(rd["FWARNLEVEL"]));
					model.FWarnName = ObjectUtils.GetString(rd["FNAME"]);
					// Only "1" enables processing; a plan without a message setting leaves the
					// flag false.
					model.IsShowProcess = ObjectUtils.GetString(rd["FCANPROCESSMSG"]) == "1";

					lstsort.Add(model);
				}
			}

			return lstsort;
		}

		/// <summary>
		/// 工作台消息总数
		/// </summary>
		public int GetWarnMergeMessageCount(Context ctx)
		{
			// Same receiver and status filter as GetHomeWarnMsgDataModels, so it equals that
			// list's length when no TOP limit is applied.
			var sql = $@"SELECT COUNT(1) FROM T_BAS_WARNMERGEMESSAGE WHERE FRECEIVERID=@FRECEIVERID AND FPROCESSSTATUS IN(0, 2)";
			var paras = new List<SqlParam>();
			paras.Add(new SqlParam("@FRECEIVERID", KDDbType.Int32, ctx.UserId));
			// ExecuteScalar is given 0 as its default value.
			return DBUtils.ExecuteScalar<int>(ctx, sql, 0, paras.ToArray());
		}
		/// <summary>
		/// 根据messageId返回单条记录
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="messageId"></param>
		/// <returns></returns>
		public HomeWarnMsgDataModel GetHomeWarnMsgDataModelByMessageId(Context ctx, string messageId)
		{
			// There is no receiver filter here, so any user's message can be read by id. A default
			// model is returned when none matches.
			HomeWarnMsgDataModel model = new HomeWarnMsgDataModel();

			string sql = $@"SELECT T0.FWARNID, T0.FMESSAGEID, T0.FWARNLEVEL, T0.FCREATETIME, T0.FPROCESSSTATUS, 
T1.FMERGETITLE, T2.FNAME, T4.FCANPROCESSMSG FROM T_BAS_WARNMERGEMESSAGE T0 
LEFT JOIN T_BAS_WARNMERGEMESSAGE_L T1 ON T0.FMESSAGEID=T1.FMESSAGEID AND T1.FLOCALEID=@FLOCALEID 
LEFT JOIN T_BAS_WARNSOLUTION_L T2 ON T0.FWARNID=T2.FID AND T2.FLOCALEID=@FLOCALEID 
LEFT JOIN T_BAS_WARNSOLUTION T3 ON T0.FWARNID=T3.FID 
LEFT JOIN T_BAS_WARNMESSAGESET T4 ON T3.FWARNMSGID=T4.FID 
WHERE T0.FMESSAGEID=@FMESSAGEID";
			List<SqlParam> paras = new List<SqlParam> {
				new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID),
				new SqlParam("@FMESSAGEID", KDDbType.AnsiString, messageId)};

			using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql, paras))
			{
				while (rd.Read())
				{
					model.FCreateTime = DateTime.Parse(ObjectUtils.GetString(rd["FCREATETIME"]));
					model.FMergeTitle = ObjectUtils.GetString(rd["FMERGETITLE"]);
					model.FMessageId = ObjectUtils.GetString(rd["FMESSAGEID"]);
					model.FProcessStatus = int.Parse(ObjectUtils.GetString(rd["FPROCESSSTATUS"]));
					model.FWarnId = ObjectUtils.GetString(rd["FWARNID"]);
					model.FWarnLevel = int.Parse(ObjectUtils.GetString(rd["FWARNLEVEL"]));
					model.FWarnName = ObjectUtils.GetString(rd["FNAME"]);
					model.IsShowProcess = ObjectUtils.GetString(rd["FCANPROCESSMSG"]) == "1";
				}
			}
			return model;
		}
		/// <summary>
		/// 批量更新消息状态
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="messageFids">消息Fid集合</param>
		/// <returns></returns>
		public ResultInfo UpdateProcessStatusByFid(Context ctx, List<string> messageFids)
		{
			// Starts as unsuccessful, so an empty or null list returns false without running SQL.
			ResultInfo resultInfo = new ResultInfo() { Successful = false };

			if (messageFids == null || messageFids.Count<1)
			{
				return resultInfo;
			}
			// The distinct message FIDs are bound as one table-valued parameter, and the current
			// user id is formatted into the statement as the processor.
			string strParameterNames = StringUtils.GetSqlWithCardinality(messageFids.Count, "@MSGFID", 3, false);
			string sqlDataSet = string.Format("UPDATE T_BAS_WARNINSIDEMESSAGE SET FPROCESSSTATUS='1',FPROCESSPERSONID={0} WHERE EXISTS ({1} WHERE B.FID=T_BAS_WARNINSIDEMESSAGE.FID)"
				, ctx.UserId, strParameterNames);
			List<SqlParam> parasDataSet = new List<SqlParam> { new SqlParam("@MSGFID",
				KDDbType.udt_nvarchartable, messageFids.Distinct().ToArray()) };
			int rtn = DBUtils.Execute(ctx, sqlDataSet, parasDataSet);
			// Success means at least one inside message row was updated; unknown ids alone give
			// false.
			if (rtn > 0)
			{
				resultInfo.Successful = true;
			}
			return resultInfo;
		}
		#endregion
	}
}
