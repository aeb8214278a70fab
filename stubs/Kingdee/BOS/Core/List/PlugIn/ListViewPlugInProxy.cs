// Stand-in for the platform's Kingdee.BOS.Core.List.PlugIn.ListViewPlugInProxy: passes a list view's events to its plug-ins.
using Kingdee.BOS.Core.DynamicForm.PlugIn;

namespace Kingdee.BOS.Core.List.PlugIn
{
    public class ListViewPlugInProxy : DynamicFormViewPlugInProxy
    {
    }
}
