// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.DynamicFormViewPlugInProxy: passes a form view's events to its plug-ins.
namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public class DynamicFormViewPlugInProxy
    {
    }
}
