// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.StdConsoleInfo: the standard console of a layout solution.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class StdConsoleInfo
    {
        public long Id { get; set; }

        public string StdConsoleFormId { get; set; }

        public string StdNodeID { get; set; }

        public long CreateUserId { get; set; }

        public bool IsStdConsole { get; set; }

        public bool IsSysSet { get; set; }
    }
}
