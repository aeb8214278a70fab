// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertFormBusinessPolicyElement: the form business services a conversion runs on its target bills.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertFormBusinessPolicyElement : ConvertPolicyElement
    {
        public List<FormBusinessService> FormBusinessList { get; set; } = new List<FormBusinessService>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertFormBusinessPolicy"; }
        }
    }
}
