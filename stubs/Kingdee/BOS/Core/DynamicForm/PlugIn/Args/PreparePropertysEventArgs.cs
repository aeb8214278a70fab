// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.PreparePropertysEventArgs: lets plug-ins name the fields an operation must load.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class PreparePropertysEventArgs : EventArgs
    {
        public PreparePropertysEventArgs(List<string> fieldKeys)
        {
            this.FieldKeys = fieldKeys;
        }

        public List<string> FieldKeys { get; private set; }
    }
}
