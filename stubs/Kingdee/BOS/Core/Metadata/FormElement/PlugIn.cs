// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.PlugIn: a plug-in registered on a form or rule (its class, kind, order, and whether it is on).
using System;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    [Serializable]
    public class PlugIn : Element
    {
        public string ClassName { get; set; }

        // One of the EnumPlugInType values.
        public int PlugInType { get; set; }

        public int OrderId { get; set; }

        // What the plug-in does: the Description attribute of its class.
        public string Description { get; set; }

        public bool IsEnabled { get; set; } = true;

        // The script of a Python plug-in (PlugInType Py).
        public ScriptString PyScript { get; set; }

        public Microsoft.Scripting.Hosting.CompiledCode GenerateCompiledPython()
        {
            return Kingdee.BOS.Core.Util.PythonUtil.Compile(this.PyScript == null ? null : this.PyScript.Script);
        }

        // What every plug-in script runs first: the bridge to .NET.
        public Microsoft.Scripting.Hosting.CompiledCode GetBaseCode()
        {
            return Kingdee.BOS.Core.Util.PythonUtil.Compile("import clr\nimport System");
        }
    }
}
