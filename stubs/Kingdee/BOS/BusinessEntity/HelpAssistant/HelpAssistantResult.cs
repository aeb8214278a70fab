// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.HelpAssistantResult<T>: a reply of the cloud help service.
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class HelpAssistantResult<T>
    {
        public bool success { get; set; }

        public int code { get; set; }

        public string message { get; set; }

        public T data { get; set; }
    }
}
