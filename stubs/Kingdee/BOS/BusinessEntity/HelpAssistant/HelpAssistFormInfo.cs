// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.HelpAssistFormInfo: the form whose help is asked for.
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class HelpAssistFormInfo
    {
        public HelpType HelpType { get; set; }

        public string helpAssistId { get; set; }

        public string objectId { get; set; }

        public string subsystemId { get; set; }
    }
}
