// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.CreateDrawTargetEventArgs: after a draw made its target rows; a plug-in may replace them.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class CreateDrawTargetEventArgs : EventArgs
    {
        public CreateDrawTargetEventArgs(Context context, IEnumerable<object> groupingData, DynamicObject targetData, BusinessInfo targetBusinessInfo, ExtendedDataEntitySet targetExtendedDataEntities)
        {
            this.Context = context;
            this.GroupingData = groupingData;
            this.TargetData = targetData;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.TargetExtendedDataEntities = targetExtendedDataEntities;
        }

        public Context Context { get; private set; }

        public IEnumerable<object> GroupingData { get; private set; }

        public DynamicObject TargetData { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }
    }
}
