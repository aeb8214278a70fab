// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.AbstractWarnSolutionEditPlugIn: base of the plug-ins of the alert plan editor.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public abstract class AbstractWarnSolutionEditPlugIn
    {
        public Context Context { get; private set; }

        public FormMetadata DataSourceMetadata { get; private set; }

        public IDynamicFormView View { get; private set; }

        public void SetContext(Context context, FormMetadata dataSourceMetadata, IDynamicFormView view)
        {
            this.Context = context;
            this.DataSourceMetadata = dataSourceMetadata;
            this.View = view;
        }
    }
}
