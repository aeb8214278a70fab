// Stand-in for the platform's Kingdee.BOS.DataEntity.KDH5Card.H5LayoutSolution: a layout solution of the mobile console.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.DataEntity.KDH5Card
{
    public class H5LayoutSolution
    {
        public long SoultionID { get; set; }

        public string BillStatus { get; set; }

        public bool ForbidStatus { get; set; }

        public string WorkName { get; set; }

        public LocaleValue WorkNames { get; set; }

        public bool IsFirstDefalut { get; set; }

        public bool IsShowedGuideStdConsole { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifyTime { get; set; }

        public DynamicObject DynamicObjct { get; set; }

        public bool IsDefaultLayout { get; set; }

        public bool IsFromCopy { get; set; }

        public bool IsStdConsole { get; set; }

        public string PermissionId { get; set; }

        public string StdConsoleFormId { get; set; }
    }
}
