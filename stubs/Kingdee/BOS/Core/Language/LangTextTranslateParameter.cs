// Stand-in for the platform's Kingdee.BOS.Core.Language.LangTextTranslateParameter: the parameter of a form's text translation operation, naming its plug-ins.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Language
{
    public class LangTextTranslateParameter
    {
        public List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn> ServicePlugins { get; set; } = new List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn>();
    }
}
