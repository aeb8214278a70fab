// Stand-in for the platform's Kingdee.BOS.Core.Objects.BaseData.BaseDataQueryObject: which base data a field's look-up lists, and which page of it.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Objects.BaseData
{
    public class BaseDataQueryObject
    {
        public BaseDataQueryObject(BusinessInfo info, BaseDataField baseField)
        {
            this.Info = info;
            this.BaseField = baseField;
            this.IsolationOrgList = new List<long>();
        }

        public BusinessInfo Info { get; private set; }

        public BaseDataField BaseField { get; private set; }

        public int StartIndex { get; set; }

        public int Limit { get; set; }

        public string QueryValue { get; set; }

        public bool RequiresDataPermission { get; set; }

        public string ParentFormId { get; set; }

        public List<long> IsolationOrgList { get; set; }
    }
}
