// Stand-in for the platform's Kingdee.BOS.Core.Warn.Enums.WarnEnums: the alert enums.
using System;

namespace Kingdee.BOS.Core.Warn.Enums
{
    public class WarnEnums
    {
        public enum ExecuteStatus
        {
            None = 0,
            Succeed = 1,
            Failed = 2,
            PartSucceed = 3,
            Cancel = 4,
            CatchNoWarn = 5,
            Interrupt = 6,
            NoData = 7,
            HasNotMessage = 8,
            OutOfWarnNumber = 9,
            OutOfSendMsgNumber = 10,
            OutOfWarnMsgTotalNumber = 11,
            OutOfWarnTotalNumber = 12,
            MobileOutOfSendMsgNumber = 13,
            NoMobileMessageSendConfig = 14,
            NoReceiver = 15,
            ReceiverMissing = 16,
            SettingMissing = 17,
            SchduleDataError = 18,
            SendFailed = 19,
            SendOk = 20,
            PluginCancelParseWarnMessage = 21,
            Timeout = 22,
            WarnOut = 23,
            OutOff = 24,
            PartSuccess = 25,
            Success = 26,
            Successful = 27,
            Finished = 28,
            AllFailExecute = 29,
            AlreadyExecute = 30,
            Correct = 31,
            Empty = 32,
            Error = 33,
            ExpressionError = 34,
            FormatStringError = 35,
            GoalEvalDataFailed = 36,
            GoalEvalFormulaFailed = 37,
            IsDisableSendEmailDxYzj = 38,
            // A plan row in the scheduler's idle status (0, where Initialize puts it back) is one the precise service picks up.
            Local = 0,
            MessageEmpty = 40,
            Reached = 41,
            ReceivedAndDone = 42,
            RuleError = 43,
            Terminate = 44,
            MessageSettingMissing = 45,
            MessageItemMissing = 46,
            OutputQuantity = 47,
            WarnDataMissing = 48
        }

        public enum ExecuteType
        {
            WarnPlan = 0,
            WarnTest = 1,
            Precisely = 2,
            Schedule = 3
        }

        [Flags]
        public enum SendModes
        {
            message = 1
        }

        public enum WarnLevel
        {
            Normal = 0,
            Notify = 1,
            blue = 2
        }
    }
}
