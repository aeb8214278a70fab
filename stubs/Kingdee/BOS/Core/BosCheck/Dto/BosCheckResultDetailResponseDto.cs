// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.Dto.BosCheckResultDetailResponseDto: the findings of a check task.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BosCheck.Dto
{
    public class BosCheckResultDetailResponseDto : ResponseDto
    {
        public List<BosCheckTaskDetail> TaskDetails { get; set; } = new List<BosCheckTaskDetail>();

        public class BosCheckTaskDetail
        {
            public string EntryId { get; set; }

            public string CheckItemId { get; set; }

            public BosCheckInfo.BosCheckType CheckType { get; set; }

            public string CheckItemName { get; set; }

            public string CheckItemDesc { get; set; }

            public string DetailId { get; set; }

            public string CheckObject { get; set; }

            public string CheckObjectName { get; set; }

            public string CheckPlugInName { get; set; }

            public string CheckSubItemCode { get; set; }

            public string CheckSubItemName { get; set; }

            public BosCheckInfo.BosCheckResultType CheckResultType { get; set; }

            public bool SupportRepair { get; set; }

            public string RepairParameters { get; set; }

            public string Message { get; set; }

            public int Seq { get; set; }
        }
    }
}
