// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.AfterConvertBusinessServiceEventArgs: after the form business services of a conversion ran.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class AfterConvertBusinessServiceEventArgs : EventArgs
    {
        public AfterConvertBusinessServiceEventArgs(Context context, BusinessInfo targetBusinessInfo, ExtendedDataEntitySet targetExtendedDataEntities)
        {
            this.Context = context;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.TargetExtendedDataEntities = targetExtendedDataEntities;
        }

        public Context Context { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public ExtendedDataEntitySet TargetExtendedDataEntities { get; private set; }
    }
}
