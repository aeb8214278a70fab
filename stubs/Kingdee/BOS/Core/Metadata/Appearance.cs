// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Appearance: the layout part of a metadata element (caption, size, place, visibility).
namespace Kingdee.BOS.Core.Metadata
{
    public class Appearance : AbstractElement
    {
        public LocaleValue Caption { get; set; } = new LocaleValue();

        public int Visible { get; set; } = -1;

        public int Locked { get; set; }

        public LocaleValue Width { get; set; } = new LocaleValue();

        public LocaleValue Height { get; set; } = new LocaleValue();

        public string Container { get; set; }

        public int Dock { get; set; }
    }
}
