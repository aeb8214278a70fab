// Stand-in for the web layer's Kingdee.BOS.Web.Utils.WebServiceViewBuilder (assembly Kingdee.BOS.Web, resolved here by the host):
// the web client's form views are not here, so no view is rebuilt and the call is refused.
using System;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Web.Utils
{
    public class WebServiceViewBuilder
    {
        public IDynamicFormView CreateView(Context ctx, DynamicObject task, bool replaceCtx)
        {
            throw new NotSupportedException("stand-in: WebServiceViewBuilder.CreateView (the web layer is not here)");
        }
    }
}
