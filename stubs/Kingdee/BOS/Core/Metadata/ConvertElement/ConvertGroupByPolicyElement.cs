// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertGroupByPolicyElement: how source rows are merged into target bills.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertGroupByPolicyElement : ConvertPolicyElement
    {
        public GroupByMode GroupByMode { get; set; }

        public string GroupByField { get; set; }

        public string GroupByField2 { get; set; }

        public string GroupByField3 { get; set; }

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertGroupByPolicy"; }
        }
    }
}
