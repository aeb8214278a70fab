// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.LogServices.WFExceptionHelper: the workflow engine's failed chat platform messages; no workflow engine runs here, so there are none.
using System.Collections.Generic;
using Kingdee.BOS.Msg;

namespace Kingdee.BOS.Core.YunZhiJia.LogServices
{
    public static class WFExceptionHelper
    {
        public static List<XTLogMessageInfo> GetWfExceptionList(Context ctx)
        {
            return new List<XTLogMessageInfo>();
        }
    }
}
