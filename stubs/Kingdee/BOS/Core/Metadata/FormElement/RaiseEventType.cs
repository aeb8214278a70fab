// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.RaiseEventType: when a form business service is raised; its values are the numbers stored with the service type.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public enum RaiseEventType
    {
    }
}
