// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.HeadEntityAppearance: the appearance of a HeadEntity on a form's layout.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class HeadEntityAppearance : EntityAppearance
    {
    }
}
