// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.AfterConvertEventArgs: after a conversion made its target bills; Result is what the conversion returns.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class AfterConvertEventArgs : EventArgs
    {
        public AfterConvertEventArgs(Context context, BusinessInfo sourceBusinessInfo, BusinessInfo targetBusinessInfo, ExtendedDataEntitySet result, ConvertPolicyElement configuration)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.Result = result;
            this.Configuration = configuration;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public ExtendedDataEntitySet Result { get; set; }

        public ConvertPolicyElement Configuration { get; private set; }
    }
}
