// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.PanelAppearance: the appearance of a Panel control on a form's layout.
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class PanelAppearance : ControlAppearance
    {
    }
}
