// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.NotePrintParameterBase: what the print engine is asked to print, traced by an id, from a view.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.NotePrint
{
    public class NotePrintParameterBase
    {
        public NotePrintParameterBase(string traceId, IDynamicFormView view)
        {
            this.TraceId = traceId;
            this.View = view;
        }

        public string TraceId { get; private set; }

        public IDynamicFormView View { get; private set; }

        public List<PrintJob> PrintJob { get; set; }
    }
}
