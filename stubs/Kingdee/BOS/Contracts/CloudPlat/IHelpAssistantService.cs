// Stand-in for the platform's Kingdee.BOS.Contracts.CloudPlat.IHelpAssistantService, a service contract of this library.
namespace Kingdee.BOS.Contracts.CloudPlat
{
    public interface IHelpAssistantService
    {
    }
}
