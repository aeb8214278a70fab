// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.CreateTargetEventArgs: after a push made its target bills; a plug-in may replace them.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class CreateTargetEventArgs : EventArgs
    {
        public CreateTargetEventArgs(Context context, IEnumerable<object> groupingData, BusinessInfo targetBusinessInfo, ExtendedDataEntitySet targetExtendedDataEntities)
        {
            this.Context = context;
            this.GroupingData = groupingData;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.TargetExtendedDataEntities = targetExtendedDataEntities;
        }

        public Context Context { get; private set; }

        public IEnumerable<object> GroupingData { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }
    }
}
