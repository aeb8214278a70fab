// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.ConvertBusinessServiceEventArgs: the form business services a conversion is about to run; a plug-in may change the list.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class ConvertBusinessServiceEventArgs : EventArgs
    {
        public ConvertBusinessServiceEventArgs(Context context, List<FormBusinessService> formBusinessServices, BusinessInfo targetBusinessInfo)
        {
            this.Context = context;
            this.FormBusinessServices = formBusinessServices;
            this.TargetBusinessInfo = targetBusinessInfo;
        }

        public Context Context { get; private set; }

        public List<FormBusinessService> FormBusinessServices { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }
    }
}
