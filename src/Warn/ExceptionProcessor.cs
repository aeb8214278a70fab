/*
 * Turns a failed business-monitoring run into a status, a user-facing message and, on most paths,
 * a message code and parameters. Each parse method switches on the string Code of a KDException.
 * The out-parameter ParseKDException returns a status and composed text, and ParseKDExceptionOld
 * copies that pair into a WarnParseRunResult. The [Obsolete] overload and ParseKDExceptionMutil
 * write into the run result directly, and Mutil also fills the multi-language Message_L. No state
 * is kept between calls: each run-result method mutates the instance it receives and returns that
 * same instance.
 */
using System;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.BizTipsInfo;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 异常解析器
    /// </summary>
    public class ExceptionProcessor
    {

        /// <summary>
        /// 解析业务异常
        /// </summary>
        /// <param name="kdErr"></param>
        /// <param name="warnMessage"></param>
        /// <param name="runResult"></param>
        /// <returns></returns>
        public WarnParseRunResult ParseKDExceptionOld(KDException kdErr,WarnMessage warnMessage, WarnParseRunResult runResult)
        {
            // Wraps the out-parameter overload and copies its status and text into runResult.
            // MessageCode, MessageParameters and Message_L are left as the caller set them.
            string executeMsg = string.Empty;
            WarnEnums.ExecuteStatus status = ParseKDException(kdErr, warnMessage, out executeMsg);
            runResult.ExecuteStatus = status;
            runResult.Message = executeMsg;
            return runResult;
        }

        /// <summary>
        /// 解析业务异常
        /// </summary>
        /// <param name="err"></param>
        /// <param name="warnMessage"></param>
        /// <param name="executeMsg"></param>
        /// <returns></returns>
        public WarnEnums.ExecuteStatus ParseKDException(KDException err, WarnMessage warnMessage, out string executeMsg)
        {
            // Assigned before the null check so the out parameter is set on every path. A null
            // exception yields SendOk with an empty message.
            executeMsg = string.Empty;
            WarnEnums.ExecuteStatus result = WarnEnums.ExecuteStatus.SendOk;
            if (err == null)
            {
                return result;
            }
            // A null exception message becomes empty, so the Contains test and the emptiness check
            // further down never see null.
            executeMsg = err.Message ?? "";
            // The generic failure text stays as msg only when the default branch is taken; every
            // recognised code replaces it.
            string msg = ResManager.LoadKDString("业务监控执行失败", "002002030024346", Kingdee.BOS.Resource.SubSystemType.Common);
            switch (err.Code)
            {
                case "Timeout":
                    result = WarnEnums.ExecuteStatus.Timeout;
                    msg = ResManager.LoadKDString("业务监控执行超时", "002002030024347", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "OutOfSendMsgNumber":
                    result = WarnEnums.ExecuteStatus.OutOfSendMsgNumber;
                    msg = ResManager.LoadKDString("发送消息超出上限", "002002030013324", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "OutOfWarnNumber":
                    result = WarnEnums.ExecuteStatus.OutOfWarnNumber;
                    // This branch dereferences warnMessage.MessageSetting.SendMessageRule without
                    // checks, so callers must supply all three when raising this code. An empty
                    // OutOffTitleSetting falls back to the localized text; otherwise the
                    // configured title is used verbatim.
                    if (StringUtils.IsEmpty(warnMessage.MessageSetting.SendMessageRule.OutOffTitleSetting))
                    {
                        msg = ResManager.LoadKDString("监控消息条数超出上限", "002002030024348", Kingdee.BOS.Resource.SubSystemType.Common);
                    }
                    else
                    {
                        msg = warnMessage.MessageSetting.SendMessageRule.OutOffTitleSetting;
                    }
                    break;
                case "SettingMissing":
                    result = WarnEnums.ExecuteStatus.SettingMissing;
                    msg = ResManager.LoadKDString("消息设置缺失", "002002030013330", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "ReceiverMissing":
                    result = WarnEnums.ExecuteStatus.ReceiverMissing;
                    msg = ResManager.LoadKDString("接收人为空或已被禁用，无法发送消息", "002002000020490", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "CatchNoWarn":
                    result = WarnEnums.ExecuteStatus.CatchNoWarn;
                    msg = ResManager.LoadKDString("没有满足监控条件的数据记录，无需发送消息", "002002030027395", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "Interrupt":
                    result = WarnEnums.ExecuteStatus.Interrupt;
                    msg = ResManager.LoadKDString("插件取消解析监控消息", "002002030024350", Kingdee.BOS.Resource.SubSystemType.Common);

                    break;
                case "PartSuccess":
                    result = WarnEnums.ExecuteStatus.PartSuccess;
                    msg = ResManager.LoadKDString("部分发送成功，详情请看记录明细", "002002030022582", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "AnalyzeExpressError":
                    // Both expression-error codes map to SendFailed and differ only in their text.
                    result = WarnEnums.ExecuteStatus.SendFailed;
                    msg = ResManager.LoadKDString("解析四则运算表达式时出错！", "002002030026729", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "CalculateExpressError":
                    result = WarnEnums.ExecuteStatus.SendFailed;
                    msg = ResManager.LoadKDString("计算四则运算表达式时出错！", "002002030026730", Kingdee.BOS.Resource.SubSystemType.Common);
                    break;
                case "OutOfMobileMsgNumber":
                    result = WarnEnums.ExecuteStatus.MobileOutOfSendMsgNumber;
                    string messageFormat2 = ResManager.LoadKDString("监控消息发送的短信条数超出上限:{0}条", "002002030033419", Kingdee.BOS.Resource.SubSystemType.Common);
                    // The {0} slot in the localized format receives MobileMsgNumber from the
                    // message settings, so a setting of 200 shows 200 in the text.
                    msg = string.Format(messageFormat2, warnMessage.MessageSetting.MobileMsgNumber);
                    break;
                default:
                    // Unrecognised codes map to SendFailed and keep the generic failure text in
                    // msg.
                    result = WarnEnums.ExecuteStatus.SendFailed;
                    break;
            }
            // The status text is prefixed only if the exception text does not already contain it,
            // which prevents doubling. With code Timeout and exception message "abc", the result
            // is the timeout text, the separator, then "abc". With an empty exception message,
            // only the timeout text remains.
            if (!executeMsg.Contains(msg))
            {
                // The separator is itself a resource string, so it follows the current language.
                executeMsg = msg + (StringUtils.IsEmpty(executeMsg) ? "" : ResManager.LoadKDString("：", "002002030013315", Kingdee.BOS.Resource.SubSystemType.Common) + executeMsg);
            }

            return result;
        }

        /// <summary>
        /// 尝试解析异常
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="runResult"></param>
        /// <returns></returns>
        public bool TryParseException(Exception ex, WarnParseRunResult runResult)
        {
            // Only thread aborts are handled. Any other exception type returns false and leaves
            // runResult untouched for the caller to deal with.
            if (ex is System.Threading.ThreadAbortException)
            {
                // An abort counts as a timeout only when the measured run time exceeds 50 seconds.
                // An abort at 49 seconds returns false and sets nothing.
                if (runResult.TimeSpan.RealTimeSpan.TotalSeconds > 50)
                {
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_TIMEOUT";
                    runResult.Message = ResManager.LoadKDString("业务监控执行失败,原因可能是方案执行超时，当前监控方案的数据量过大，请调整监控条件缩小监控数据量后重新执行！", "002002030034886", SubSystemType.Common);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 尝试解析异常
        /// </summary>
        /// <param name="kdErr"></param>
        /// <param name="runResult"></param>
        /// <param name="warnMessage"></param>
        /// <returns></returns>
        [Obsolete]
        public WarnParseRunResult ParseKDException(KDException kdErr, WarnMessage warnMessage, WarnParseRunResult runResult)
        {
            // The status is reset to SendOk before inspection. On a null exception, Message,
            // MessageCode and MessageParameters keep their incoming values.
            runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendOk;
            if (kdErr == null)
            {
                return runResult;
            }

            // Falls back to 10000 when the settings or the send rule are missing. The value is
            // reported as W.FCOUNT for both count-overflow codes.
            int maxNum = 10000;
            if (warnMessage.MessageSetting != null && warnMessage.MessageSetting.SendMessageRule != null)
            {
                maxNum = warnMessage.MessageSetting.SendMessageRule.ResultMaxNum;
            }

            // The generic failure text plus the separator is used only by the default branch,
            // which prefixes it to the raw exception message.
            string defaultMsg = ResManager.LoadKDString("业务监控执行失败", "002002030024346", SubSystemType.Common) + ResManager.LoadKDString("：", "002002030013315", SubSystemType.Common);
            switch (kdErr.Code)
            {
                case "Timeout":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.Timeout;
                    runResult.Message = ResManager.LoadKDString("业务监控执行超时", "002002030024347", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_TIMEOUT2";
                    break;
                case "OutOfSendMsgNumber":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.OutOfSendMsgNumber;
                    runResult.Message = ResManager.LoadKDString("发送消息超出上限", "002002030013324", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGCOUNTOUT";
                    // The limit is reported as text; a ResultMaxNum of 500 adds W.FCOUNT = "500".
                    runResult.MessageParameters.Add("W.FCOUNT", maxNum.ToString());
                    break;
                case "OutOfWarnNumber":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.OutOfWarnNumber;
                    // Unlike the out-parameter overload, this overload does not consult
                    // OutOffTitleSetting and always uses the localized text.
                    runResult.Message = ResManager.LoadKDString("监控消息条数超出上限", "002002030024348", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGCOUNTOUT";
                    runResult.MessageParameters.Add("W.FCOUNT", maxNum.ToString());
                    break;
                case "SettingMissing":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SettingMissing;
                    runResult.Message = ResManager.LoadKDString("消息设置缺失", "002002030013330", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGSETEMPTY";
                    break;
                case "ReceiverMissing":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.ReceiverMissing;
                    runResult.Message = ResManager.LoadKDString("接收人为空或已被禁用，无法发送消息", "002002000020490", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGRECEIVEREMPTY";
                    break;
                case "CatchNoWarn":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.CatchNoWarn;
                    runResult.Message = ResManager.LoadKDString("没有满足监控条件的数据记录，无需发送消息", "002002030027395", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGEMPTY";
                    break;
                case "Interrupt":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.Interrupt;
                    runResult.Message = ResManager.LoadKDString("插件取消解析监控消息", "002002030024350", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_PLUGINCANCLE";
                    break;
                case "PartSuccess":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.PartSuccess;
                    runResult.Message = ResManager.LoadKDString("部分发送成功，详情请看记录明细", "002002030022582", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_RUNPARTERR";
                    break;
                case "AnalyzeExpressError":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                    runResult.Message = ResManager.LoadKDString("解析四则运算表达式时出错！", "002002030026729", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_EXPPARSEERROR";
                    break;
                case "CalculateExpressError":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                    runResult.Message = ResManager.LoadKDString("计算四则运算表达式时出错！", "002002030026730", SubSystemType.Common);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_EXPERROR";
                    break;
                case "OutOfMobileMsgNumber":
                    // In this overload, mobile overflow maps to SendFailed. The other two parse
                    // methods map it to MobileOutOfSendMsgNumber, so status consumers see
                    // different values depending on which method ran.
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                    string messageFormat2 = ResManager.LoadKDString("监控消息发送的短信条数超出上限:{0}条", "002002030033419", SubSystemType.Common);
                    // 200 is used only when MessageSetting is null; otherwise the configured
                    // MobileMsgNumber is shown and reported.
                    int mobileCountOut = 200;
                    if (warnMessage.MessageSetting != null)
                    {
                        mobileCountOut = warnMessage.MessageSetting.MobileMsgNumber;
                    }
                    runResult.Message = string.Format(messageFormat2, mobileCountOut);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGMOBILECOUNTOUT";
                    runResult.MessageParameters.Add("W.FCOUNT", mobileCountOut.ToString());
                    break;
                default:
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                    // Unrecognised codes get no MessageCode. An exception message "abc" becomes
                    // the generic failure text, the separator, then "abc".
                    runResult.Message = defaultMsg + kdErr.Message;
                    break;
            }

            return runResult;
        }
        /// <summary>
        /// 解析业务异常
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="kdErr"></param>
        /// <param name="warnMessage"></param>
        /// <param name="runResult"></param>
        /// <returns></returns>
        public WarnParseRunResult ParseKDExceptionMutil(Context ctx, KDException kdErr, WarnMessage warnMessage, WarnParseRunResult runResult)
        {
            // Same reset and null handling as the obsolete overload. This version also fills
            // Message_L for the per-language display.
            runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendOk;
            if (kdErr == null) return runResult;

            // The fallback here is 1000, not the 10000 used by the obsolete overload, and applies
            // only when the settings or the send rule are missing.
            int maxNum = 1000;
            if (warnMessage.MessageSetting != null && warnMessage.MessageSetting.SendMessageRule != null) maxNum = warnMessage.MessageSetting.SendMessageRule.ResultMaxNum;

            // totalMaxNum mirrors maxNum only when there is no rule; with a rule it comes from
            // TotalResultMaxNum. Only the OutOfWarnMsgTotalNumber branch reports it.
            int totalMaxNum = maxNum;
            if (warnMessage.MessageSetting != null && warnMessage.MessageSetting.SendMessageRule != null)
            {
                totalMaxNum = warnMessage.MessageSetting.SendMessageRule.TotalResultMaxNum;
            }
            // This is the Message_L key written by the default branch when no biz tip matches. It
            // falls back to 2052 when the context has no user locale.
            int defaultLocal = 2052;
            if (ctx.UserLocale != null)
            {
                defaultLocal = ctx.UserLocale.LCID;
            }

            switch (kdErr.Code)
            {
                case "Timeout":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.Timeout;
                    runResult.Message = ResManager.LoadKDString("业务监控执行超时", "002002030024347", SubSystemType.Common);
                    // Message holds the current-language text, while Message_L is built by
                    // WarnParserHelper from the same source text and resource id. Most branches
                    // below follow this pairing.
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "业务监控执行超时", "002002030024347");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_TIMEOUT2";
                    break;
                case "OutOfSendMsgNumber":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.OutOfSendMsgNumber;
                    runResult.Message = ResManager.LoadKDString("发送消息超出上限", "002002030013324", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "发送消息超出上限", "002002030013324");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGCOUNTOUT";
                    runResult.MessageParameters.Add("W.FCOUNT", maxNum.ToString());
                    break;
                case "OutOfWarnNumber":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.OutOfWarnNumber;
                    //方案执行失败，每人接收监控消息条数超出了上限{0}（当前有{1}条监控消息），监控方案设置不合理导致，建议调整监控方案的监控条件
                    var runResultMessage = string.Format(ResManager.LoadKDString("方案执行失败，每人接收监控消息条数超出了上限{0}（当前有{1}条监控消息），监控方案设置不合理导致，建议调整监控方案的监控条件", "002002030033042", SubSystemType.Common), maxNum, warnMessage.WarnResulCount);
                    runResult.Message = runResultMessage;
                    // Here the already formatted text is passed as the source to the helper,
                    // rather than the raw resource text used by the other branches.
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, runResultMessage, "002002030033042");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGCOUNTOUT";
                    runResult.MessageParameters.Add("W.FCOUNT", maxNum.ToString());
                    break;
                case "OutOfWarnMsgTotalNumber":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.OutOfWarnMsgTotalNumber;
                    // This branch sets no Message of its own. The helper receives whatever
                    // runResult.Message held on entry, together with its resource id.
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx,runResult.Message,"002002030033050");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGCOUNTOUT";
                    runResult.MessageParameters.Add("W.FCOUNT", totalMaxNum.ToString());
                    break;
                case "SettingMissing":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SettingMissing;
                    runResult.Message = ResManager.LoadKDString("消息设置缺失", "002002030013330", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "消息设置缺失", "002002030013330");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGSETEMPTY";
                    break;
                case "ReceiverMissing":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.ReceiverMissing;
                    runResult.Message = ResManager.LoadKDString("接收人为空或已被禁用，无法发送消息", "002002000020490", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "接收人为空或已被禁用，无法发送消息", "002002000020490");
                    // Runs after the generic receiver text is set, so a non-empty Note on the
                    // warning message overrides it. Calling it before the assignments above would
                    // let them overwrite the note.
                    SetRealMessage(ctx,warnMessage,runResult);
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGRECEIVEREMPTY";
                    break;
                case "CatchNoWarn":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.CatchNoWarn;
                    runResult.Message = ResManager.LoadKDString("没有满足监控条件的数据记录，无需发送消息", "002002030027395", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "没有满足监控条件的数据记录，无需发送消息", "002002030027395");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGEMPTY";
                    break;
                case "Interrupt":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.Interrupt;
                    runResult.Message = ResManager.LoadKDString("插件取消解析监控消息", "002002030024350", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "插件取消解析监控消息", "002002030024350");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_PLUGINCANCLE";
                    break;
                case "PartSuccess":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.PartSuccess;
                    runResult.Message = ResManager.LoadKDString("部分发送成功，详情请看记录明细", "002002030022582", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "部分发送成功，详情请看记录明细", "002002030022582");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_RUNPARTERR";
                    break;
                case "AnalyzeExpressError":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                    runResult.Message = ResManager.LoadKDString("解析四则运算表达式时出错！", "002002030026729", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "解析四则运算表达式时出错！", "002002030026729");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_EXPPARSEERROR";
                    break;
                case "CalculateExpressError":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                    runResult.Message = ResManager.LoadKDString("计算四则运算表达式时出错！", "002002030026730", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, "计算四则运算表达式时出错！", "002002030026730");
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_EXPERROR";
                    break;
                case "OutOfMobileMsgNumber":
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.MobileOutOfSendMsgNumber;
                    string messageFormat2 = ResManager.LoadKDString("监控消息发送的短信条数超出上限:{0}条", "002002030033419", SubSystemType.Common);
                    int mobileCountOut = 200;
                    if (warnMessage.MessageSetting != null)
                    {
                        mobileCountOut = warnMessage.MessageSetting.MobileMsgNumber;
                    }
                    runResult.Message = string.Format(messageFormat2, mobileCountOut);
                    // The count is passed as a format argument, so every language version gets the
                    // number. The parameter key here is W.FMOBILCOUNTOUT, not W.FCOUNT.
                    LocaleValue temp = WarnParserHelper.FormatAllLanguageValue(ctx,"监控消息发送的短信条数超出上限:{0}条", "002002030033419",new object[] { mobileCountOut});
                    runResult.Message_L = temp;
                    runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_MSGMOBILECOUNTOUT";
                    runResult.MessageParameters.Add("W.FMOBILCOUNTOUT", mobileCountOut.ToString());
                    break;
                case "IsDisableSendEmailDxYzj":
                    // No MessageCode is set for this code, so the field keeps the value it had on
                    // entry.
                    runResult.ExecuteStatus = WarnEnums.ExecuteStatus.IsDisableSendEmailDxYzj;
                    runResult.Message = ResManager.LoadKDString("未启用发送邮件、短信、云之家、企业微信&钉钉消息。如需发送以上消息，请启用服务，路径：【基础管理】-【公共设置】-【参数设置】-【基础管理】-【业务监控】", "002002030034277", SubSystemType.Common);
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx,runResult.Message,"002002030034277");
                    break;
                default:
                    // Before falling back to generic text, the method asks KDBizTipsManager for a
                    // registered tip matching this exception under "BAS_WARN", with the
                    // monitoring-solution form id. On success, the tip is returned through def.
                    IBizTipsInfo def = null;
                    KDBizTipsMsgArgs args = new KDBizTipsMsgArgs()
                    {
                        FormId = "BAS_WarnSolution",
                        MethodName = ""
                    };
                    if (KDBizTipsManager.TryGetBizTipsInfoWithException("BAS_WARN", kdErr, args, ref def))
                    {
                        runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                        // The tip's Message is taken with "as string", so a non-string message
                        // yields null. This branch does not touch Message_L.
                        runResult.Message = def.Message as string;
                        runResult.MessageCode = def.Number;
                    }
                    else
                    {
                        // The fallback writes the composed text into Message and into Message_L
                        // only under the defaultLocal key, leaving other language entries as they
                        // were. No MessageCode is set.
                        string defaultMsg = ResManager.LoadKDString("业务监控执行失败", "002002030024346", SubSystemType.Common) + ResManager.LoadKDString("：", "002002030013315", SubSystemType.Common);
                        runResult.ExecuteStatus = WarnEnums.ExecuteStatus.SendFailed;
                        runResult.Message_L[defaultLocal] = defaultMsg + kdErr.Message;
                        runResult.Message = defaultMsg + kdErr.Message;
                    }
                    break;
            }

            return runResult;
        }

        /// <summary>
        /// 设置真正的异常消息
        /// </summary>
        private void SetRealMessage(Context ctx,WarnMessage warnMessage, WarnParseRunResult runResult)
        {
            // Acts only when Note has content, and then replaces Message with the note text.
            if(!ObjectUtils.IsNullOrEmpty(warnMessage.Note))
            {
                runResult.Message = warnMessage.Note;
                // Note is compared with the current-language text of two known messages; a match
                // rebuilds Message_L through the helper. Any other note leaves Message_L as the
                // receiver-missing text set by the caller.
                if(warnMessage.Note== ResManager.LoadKDString("没有有效的接收用户，请检查以下内容：\n1、员工是否关联了用户；\n2、用户关联的员工是否被禁用；\n3、员工关联的用户是否被禁用；\n4、员工关联的用户是否有权限。", "002002000020649", SubSystemType.Common))
                {
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, warnMessage.Note, "002002030039669");
                }
                else if (warnMessage.Note == ResManager.LoadKDString("接收用户没有权限，请根据需要设置用户的业务数据查看权限","002002030039673", SubSystemType.Common))
                {
                    runResult.Message_L = WarnParserHelper.LoadAllLanguageValue(ctx, warnMessage.Note, "002002030039673");
                }
            }
        }
    }
}
