// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormModelPlugInProxy: passes a form model's events to its plug-ins.
namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public class DynamicFormModelPlugInProxy
    {
    }
}
