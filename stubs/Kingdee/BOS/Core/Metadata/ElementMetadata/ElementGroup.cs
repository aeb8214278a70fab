// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.ElementGroup: a group of element types in the designer's toolbox.
namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class ElementGroup
    {
        public ElementGroup(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string ImgKey { get; set; }
    }
}
