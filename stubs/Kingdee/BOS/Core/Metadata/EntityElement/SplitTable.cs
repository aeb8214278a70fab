// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.SplitTable: an extra table an entity's columns are split into (the entity's table name plus a suffix).
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class SplitTable
    {
        public string Suffix { get; set; }
    }
}
