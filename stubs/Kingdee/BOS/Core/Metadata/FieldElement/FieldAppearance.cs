// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.FieldAppearance: how a field is shown on a layout.
using Kingdee.BOS.Core.Metadata.ControlElement;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class FieldAppearance : ControlAppearance
    {
        public Field Field { get; set; }

        public int Tabindex { get; set; }

        public LocaleValue LabelWidth { get; set; } = new LocaleValue();

        public string DisplayFormatString { get; set; }

        public string Mask { get; set; }

        // Bit 0x1 of Visible: shown on the bill (-1: everywhere).
        public bool IsBillVisible()
        {
            return (this.Visible & 0x1) == 0x1;
        }

        // Bit 0x100 of Visible: shown among the filter's fields (-1: everywhere).
        public bool IsFilterVisible()
        {
            return (this.Visible & 0x100) == 0x100;
        }

        // What the filter's editor of the field is told: the field and its input mask.
        public Kingdee.BOS.JSON.JSONObject CreateFilterEditorControl()
        {
            Kingdee.BOS.JSON.JSONObject editor = new Kingdee.BOS.JSON.JSONObject();
            editor.Put("key", this.Key);
            if (!string.IsNullOrEmpty(this.Mask))
            {
                editor.Put("mask", this.Mask);
            }
            return editor;
        }

        // The quick filter's editor is told the same as the filter's.
        public Kingdee.BOS.JSON.JSONObject CreateQuickFilterEditorControl()
        {
            return this.CreateFilterEditorControl();
        }

        // The quick filter edits the field with the field's own element type.
        public int GetQuickFilterElementType()
        {
            return this.ElementType;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
