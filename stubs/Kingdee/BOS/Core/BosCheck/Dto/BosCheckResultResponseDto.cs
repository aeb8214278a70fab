// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.Dto.BosCheckResultResponseDto: a check task's status, progress and entries.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BosCheck.Dto
{
    public class BosCheckResultResponseDto : ResponseDto
    {
        public BosCheckInfo.BosCheckTaskStatus Status { get; set; }

        public int Progress { get; set; }

        public List<BosCheckTaskEntry> TaskEntrys { get; set; } = new List<BosCheckTaskEntry>();

        public class BosCheckTaskEntry
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public string Desc { get; set; }

            public BosCheckInfo.BosCheckType CheckType { get; set; }

            public BosCheckInfo.BosCheckPriority Priority { get; set; }

            public BosCheckInfo.BosCheckResultType CheckResultType { get; set; }

            public int ErrorCount { get; set; }

            public string TaskId { get; set; }

            public string TaskEntryId { get; set; }
        }
    }
}
