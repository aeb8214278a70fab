// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.SubHeadEntity: a one-to-one extension table of the head.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class SubHeadEntity : Entity
    {
    }
}
