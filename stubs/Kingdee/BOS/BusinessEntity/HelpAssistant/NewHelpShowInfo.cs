// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.NewHelpShowInfo: whether a form has help and whether it shows as unread.
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class NewHelpShowInfo
    {
        public bool IsExist { get; set; }

        public long FID { get; set; }

        public bool IsShowRed { get; set; }

        public int Version { get; set; }
    }
}
