// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.UserParaSaveInfo: a print page setting to save, and for which users.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class UserParaSaveInfo : UserParaInfo
    {
        public SaveUserOption UserOption { get; set; }

        public List<long> UserIdList { get; set; }

        // The setting, as text.
        public string ParaSetting { get; set; }

        // The form operation the save is logged under.
        public string OperationKey { get; set; }
    }
}
