// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.ObjectTypeNode: a form in the tree of a form and its extensions.
namespace Kingdee.BOS.Core.Objects.Metadata
{
    public class ObjectTypeNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string BaseObjectId { get; set; }
    }
}
