// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillMultiView: a view of a form (a row of T_META_OBJECTTYPEVIEW).
using System;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillMultiView : AbstractPreInsertData
    {
        public string DevType { get; set; }

        public string Version { get; set; }

        public string MainVersion { get; set; }

        public long ModifierId { get; set; }

        public string ComputerInfo { get; set; }

        public string BaseObjectId { get; set; }

        public DateTime ModifyDate { get; set; }

        public string SupplierName { get; set; }

        public string Password { get; set; }

        public string KernelXml { get; set; }

        public string DependencyObjectId { get; set; }

        public string InheritPath { get; set; }
    }
}
