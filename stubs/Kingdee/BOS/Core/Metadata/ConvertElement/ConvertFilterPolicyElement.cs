// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertFilterPolicyElement: the rule's source data filter.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertFilterPolicyElement : ConvertPolicyElement
    {
        public string CustFilter { get; set; }

        public string CustFilterDescView { get; set; }

        public string JsonSetting { get; set; }

        public List<TargetOrgBDFilterElement> TargetOrgBDFilterList { get; set; } = new List<TargetOrgBDFilterElement>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertFilterPolicy"; }
        }
    }
}
