// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.NewHelperRedInfo: the newest version of a help entry, which marks it unread.
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class NewHelperRedInfo
    {
        public long FID { get; set; }

        public int Version { get; set; }
    }
}
