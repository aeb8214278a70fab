// Stand-in for the platform's Kingdee.BOS.Contracts.DataTemplate.IBillDataTemplateService, a service contract of this library.
namespace Kingdee.BOS.Contracts.DataTemplate
{
    public interface IBillDataTemplateService
    {
    }
}
