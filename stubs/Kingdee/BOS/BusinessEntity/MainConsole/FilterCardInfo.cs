// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.FilterCardInfo: a filtered card of a data-view card.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class FilterCardInfo
    {
        public string FormID { get; set; }

        public string FormName { get; set; }

        public string PermissionItemID { get; set; }

        public string FormDetailFuncId { get; set; }

        public string FilterSchemaID { get; set; }

        public string FilterSchemaName { get; set; }

        public string Customparams { get; set; }

        public string Color { get; set; }

        public string DetailTitle { get; set; }

        public long FEntiryID { get; set; }

        public string PLMRealFormID { get; set; }

        public int QuickViewId { get; set; }

        public int Seq { get; set; }

        public string StdFID { get; set; }

        public bool SumType { get; set; }
    }
}
