// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.WaterMarkAppearance: the appearance of a WaterMark control on a form's layout.
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class WaterMarkAppearance : ControlAppearance
    {
    }
}
