// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.SummaryMessageCollection: a user's light-app alert summaries.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class SummaryMessageCollection : List<SummaryMessage>
    {
    }
}
