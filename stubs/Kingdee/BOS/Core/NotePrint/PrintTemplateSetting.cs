// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintTemplateSetting: the print templates a user's permission settings allow;
// when no setting applied to the user every template is allowed.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintTemplateSetting
    {
        public PrintTemplateSetting(bool achieved, HashSet<string> templateIds)
        {
            this.ValidateNotePermission = achieved;
            this.TemplateIds = templateIds ?? new HashSet<string>();
        }

        // Whether a permission setting applied to the user, so the templates are restricted.
        public bool ValidateNotePermission { get; private set; }

        public HashSet<string> TemplateIds { get; private set; }

        public bool NoteTemplateEnable(string templateId)
        {
            return !this.ValidateNotePermission || this.TemplateIds.Contains(templateId);
        }
    }
}
