// Stand-in for the web layer's Kingdee.BOS.Web.List.ListView (assembly Kingdee.BOS.Web, resolved here by the host): the web client's list
// view, handed to the list engine among a list's services; the client's views are not here.
using System;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Web.List
{
    public class ListView : IDynamicFormView
    {
        public Context Context
        {
            get { throw new NotSupportedException("stand-in: ListView.Context"); }
        }

        public BusinessInfo BusinessInfo
        {
            get { throw new NotSupportedException("stand-in: ListView.BusinessInfo"); }
        }

        public BusinessInfo BillBusinessInfo
        {
            get { throw new NotSupportedException("stand-in: ListView.BillBusinessInfo"); }
        }

        public IDynamicFormModel Model
        {
            get { throw new NotSupportedException("stand-in: ListView.Model"); }
        }
    }
}
