// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterCustomReadFieldsEventArgs: the live list of source field keys a write-back reads; plug-ins may add to it.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class AfterCustomReadFieldsEventArgs : EventArgs
    {
        public AfterCustomReadFieldsEventArgs(BusinessInfo sourceBusinessInfo, WriteBackRuleElement rule, List<string> customReadFields)
        {
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.Rule = rule;
            this.CustomReadFields = customReadFields;
        }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public WriteBackRuleElement Rule { get; private set; }

        public List<string> CustomReadFields { get; private set; }
    }
}
