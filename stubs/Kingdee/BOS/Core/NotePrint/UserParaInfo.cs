// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.UserParaInfo: whose print page setting of which form is asked.
namespace Kingdee.BOS.Core.NotePrint
{
    public class UserParaInfo
    {
        public string FormId { get; set; }

        public long CurUserId { get; set; }
    }
}
