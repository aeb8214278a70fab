// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.InitVariableEventArgs: when a conversion starts, with its rule and forms.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class InitVariableEventArgs : EventArgs
    {
        public InitVariableEventArgs(Context context, ConvertRuleElement rule, BusinessInfo sourceBusinessInfo, BusinessInfo targetBusinessInfo)
        {
            this.Context = context;
            this.Rule = rule;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.TargetBusinessInfo = targetBusinessInfo;
        }

        public Context Context { get; private set; }

        public ConvertRuleElement Rule { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }
    }
}
