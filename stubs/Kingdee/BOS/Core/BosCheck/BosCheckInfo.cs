// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.BosCheckInfo: one check item (its id, class, texts, kind and priority) and the enums of the check tasks.
namespace Kingdee.BOS.Core.BosCheck
{
    public class BosCheckInfo
    {
        public string Id { get; set; }

        public string ClassName { get; set; }

        public string Parameters { get; set; }

        public string Name { get; set; }

        public string Desc { get; set; }

        public BosCheckType CheckType { get; set; }

        public BosCheckPriority Priority { get; set; }

        public string TaskId { get; set; }

        public string TaskEntryId { get; set; }

        public enum BosCheckDomain
        {
            Metadata = 1,
            Data = 2
        }

        public enum BosCheckType
        {
            Integrity = 1,
            Correctness = 2,
            Performance = 3
        }

        public enum BosCheckPriority
        {
            Low = 1,
            Middle = 2,
            High = 3
        }

        public enum BosCheckTaskStatus
        {
            Waiting = 0,
            Doing = 1,
            Checking = 2,
            Done = 3,
            Cancel = 4,
            Error = 5
        }

        // A larger value is a graver result; 0 is a passed check.
        public enum BosCheckResultType
        {
            Success = 0,
            CORRECT = Success,
            Info = 1,
            Suggest = 2,
            OptimizeAdvise = 3,
            Question = 4,
            Warning = 5,
            WARNING = Warning,
            Wran = Warning,
            Risk = 6,
            ProblemNeedCareful = 7,
            Error = 8,
            ERROR = Error,
            BAD = Error,
            ApplicationBug = 9,
            Critical = 10,
            Fatal = 11
        }
    }
}
