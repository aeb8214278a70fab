// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.ReadInstDatasWithHisResult: the flow instance rows read, current and archived.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class ReadInstDatasWithHisResult
    {
        public string TmpTableInst { get; set; }

        public string TmpTableEntry { get; set; }

        public string TmpTableAmount { get; set; }

        public string TmpTableMasterIds { get; set; }

        public int TmpTableMasterIdsCount { get; set; }
    }
}
