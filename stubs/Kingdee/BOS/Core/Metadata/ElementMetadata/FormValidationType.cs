// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.FormValidationType: a kind of form validation and the classes that run and design it.
namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class FormValidationType
    {
        public int Id { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public LocaleValue Description { get; set; } = new LocaleValue();

        public string RuntimeClass { get; set; }

        public string DesignerClass { get; set; }

        public string TimingPoint { get; set; }
    }
}
