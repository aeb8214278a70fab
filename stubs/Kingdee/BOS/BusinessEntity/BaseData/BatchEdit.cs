// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BaseData.BatchEdit: one batch edit of a field of base data.
using System;

namespace Kingdee.BOS.BusinessEntity.BaseData
{
    public class BatchEdit
    {
        public string FormName { get; set; }

        public string FormID { get; set; }

        public string FieldName { get; set; }

        public string FieldKey { get; set; }

        public long ModifierID { get; set; }

        public DateTime ModifyDate { get; set; }
    }
}
