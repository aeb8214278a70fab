// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.NotePrintMetadata: the metadata of a print template (its design kept as XML).
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.NotePrint
{
    public class NotePrintMetadata : AbstractBusinessMetadata
    {
        // The template's design document.
        public string Xml { get; set; }

        public long NewVersionId { get; set; }

        public string ExtID { get; set; }

        public int LocaleID { get; set; }

        public int Status { get; set; }

        public int Disabled { get; set; }
    }
}
