// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.SubHeadEntityAppearance: the appearance of a SubHeadEntity on a form's layout.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class SubHeadEntityAppearance : EntityAppearance
    {
    }
}
