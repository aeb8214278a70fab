// Stand-in for the web layer's Kingdee.BOS.Web.Printing.NotePrintService (assembly Kingdee.BOS.Web, resolved here by the host):
// the web client's note-print engine is not here, so no page is made and the call is refused.
using System;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Web.Printing
{
    public class NotePrintService
    {
        public JSONObject GenerateJsonPage(NotePrintParameterBase parameter)
        {
            throw new NotSupportedException("stand-in: NotePrintService.GenerateJsonPage (the web layer is not here)");
        }
    }
}
