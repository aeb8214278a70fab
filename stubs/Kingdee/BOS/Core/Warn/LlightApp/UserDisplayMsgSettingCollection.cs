// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.UserDisplayMsgSettingCollection: a user's light-app alert settings.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class UserDisplayMsgSettingCollection : List<DisplayAppMessageSetting>
    {
        public UserDisplayMsgSettingCollection(IEnumerable<DisplayAppMessageSetting> collection) : base(collection)
        {
        }
    }
}
