// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractDynamicFormPlugIn: base of a form's plug-ins.
namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractDynamicFormPlugIn
    {
        public Context Context { get; protected set; }

        public object View { get; protected set; }

        public virtual void SetContext(Context ctx, object view)
        {
            this.Context = ctx;
            this.View = view;
        }
    }
}
