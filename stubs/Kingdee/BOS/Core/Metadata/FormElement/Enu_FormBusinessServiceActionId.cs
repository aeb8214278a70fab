// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.Enu_FormBusinessServiceActionId: the actions of form business services (FormBusinessService.ActionId); the numbers are this stand-in's own.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public enum Enu_FormBusinessServiceActionId : long
    {
        Set = 1,
        RunFL = 2
    }
}
