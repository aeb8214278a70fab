// Stand-in for the platform's Kingdee.BOS.Core.List.PlugIn.ListModelPlugInProxy: passes a list model's events to its plug-ins.
using Kingdee.BOS.Core.DynamicForm.PlugIn;

namespace Kingdee.BOS.Core.List.PlugIn
{
    public class ListModelPlugInProxy : DynamicFormModelPlugInProxy
    {
    }
}
