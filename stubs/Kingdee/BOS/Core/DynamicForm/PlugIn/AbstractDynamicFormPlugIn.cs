// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractDynamicFormPlugIn: base of a form's plug-ins.
namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractDynamicFormPlugIn
    {
    }
}
