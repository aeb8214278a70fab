// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.TabPageAppearance: the appearance of a TabPage control on a form's layout.
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class TabPageAppearance : ControlAppearance
    {
    }
}
