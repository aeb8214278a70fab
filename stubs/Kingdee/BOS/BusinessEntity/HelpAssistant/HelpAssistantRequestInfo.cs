// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.HelpAssistantRequestInfo: a request to the cloud help service for new help content.
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class HelpAssistantRequestInfo
    {
        public string Prod_inst_code { get; set; }

        public string DBId { get; set; }

        public string VersionId { get; set; }

        public string IncreDate { get; set; }
    }
}
