/*
 * Carries one rule's outcome for a row: whether to warn, its level, rule id and send result.
 */
using Kingdee.BOS.MessageCenter.Model;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class RuleParserResult
    {
        public bool IsWarning { get; set; }

        public int Levle { get; set; }

        public string RuleId { get; set; }

        public MessageSendResultInfo SendMsgResult { get; set; }
    }
}
