// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModelSub: a sub model of a metadata model type, with its own classes.
namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class DomainModelSub
    {
        public int Id { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public string SubDesignerClass { get; set; }

        public string ImgKey { get; set; }

        public string ModelClass { get; set; }

        public string ViewClass { get; set; }

        public string Controller { get; set; }

        public string ModelEventProxy { get; set; }

        public string ViewEventProxy { get; set; }
    }
}
