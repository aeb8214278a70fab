// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.PlugIn: a plug-in registered on a form or rule (its class, kind, order, and whether it is on).
using System;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    [Serializable]
    public class PlugIn : Element
    {
        // The stored properties that a comparison of an extension with its base names are marked as the ORM marks them.
        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public string ClassName { get; set; }

        // One of the EnumPlugInType values.
        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public int PlugInType { get; set; }

        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public int OrderId { get; set; }

        // What the plug-in does: the Description attribute of its class.
        public string Description { get; set; }

        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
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
