// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.AfterFieldMappingEventArgs: after fields were mapped; a plug-in may replace the target rows.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class AfterFieldMappingEventArgs : EventArgs
    {
        public AfterFieldMappingEventArgs(ExtendedDataEntitySet targetExtendDataEntitySet, BusinessInfo targetBusinessInfo)
        {
            this.TargetExtendDataEntitySet = targetExtendDataEntitySet;
            this.TargetBusinessInfo = targetBusinessInfo;
        }

        public ExtendedDataEntitySet TargetExtendDataEntitySet { get; set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }
    }
}
