// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.TabControlAppearance: the appearance of a TabControl control on a form's layout.
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class TabControlAppearance : ControlAppearance
    {
    }
}
