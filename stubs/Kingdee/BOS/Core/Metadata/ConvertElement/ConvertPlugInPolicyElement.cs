// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertPlugInPolicyElement: the plug-ins a conversion rule loads.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertPlugInPolicyElement : ConvertPolicyElement
    {
        public List<FormElement.PlugIn> Plugs { get; set; } = new List<FormElement.PlugIn>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertPlugInPolicy"; }
        }
    }
}
