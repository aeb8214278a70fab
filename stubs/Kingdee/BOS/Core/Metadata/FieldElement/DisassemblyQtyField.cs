// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.DisassemblyQtyField: a quantity field that drives disassembly of rows.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class DisassemblyQtyField : QtyField
    {
        public string DisassemblyControlFieldAction { get; set; }

        public System.Collections.Generic.List<FormElement.FormBusinessService> DisassemblyConvertRulesActions { get; set; } = new System.Collections.Generic.List<FormElement.FormBusinessService>();

        public System.Collections.Generic.List<FormElement.FormBusinessService> MergeConvertRulesActions { get; set; } = new System.Collections.Generic.List<FormElement.FormBusinessService>();
    }
}
