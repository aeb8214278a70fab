// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.ScriptString: the Python text of a script plug-in.
using System;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    [Serializable]
    public class ScriptString
    {
        public ScriptString()
        {
        }

        public ScriptString(string script)
        {
            this.Script = script;
        }

        public string Script { get; set; }

        // Whether the script defines a function of that name.
        public bool HasPyDefMethod(string name)
        {
            return !string.IsNullOrEmpty(this.Script) && Regex.IsMatch(this.Script, @"^[ \t]*def[ \t]+" + Regex.Escape(name) + @"[ \t]*\(", RegexOptions.Multiline);
        }

        public override string ToString()
        {
            return this.Script;
        }
    }
}
