// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FormElementBase: the base of the form elements (Form).
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormElementBase : Element
    {
    }
}
