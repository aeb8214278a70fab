// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertOrderByPolicyElement: the order of source rows.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertOrderByPolicyElement : ConvertPolicyElement
    {
        public string OrderByField { get; set; }

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertOrderByPolicy"; }
        }
    }
}
