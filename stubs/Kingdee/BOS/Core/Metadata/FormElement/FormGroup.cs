// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FormGroup: a grouping of a base-data form by a group field and its group table.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormGroup : Element
    {
        public Field GroupField { get; set; }

        public string GroupTableName { get; set; }

        // Whether and how the groups may be edited (GroupAllowInputMode; 1 lets them be).
        public int AllowEidt { get; set; }

        public string StartGroupId { get; set; }
    }
}
