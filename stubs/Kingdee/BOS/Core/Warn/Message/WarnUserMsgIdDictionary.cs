// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnUserMsgIdDictionary: message ids of one alert item, by user.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnUserMsgIdDictionary : Dictionary<long, UserMsgIdCollection<string>>
    {
    }
}
