// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.MetaChangeParameter: what a metadata comparison compares against.
namespace Kingdee.BOS.Core.Objects.Metadata
{
    public class MetaChangeParameter
    {
        // Compare the form with its own base instead of the base's extensions.
        public bool IsBaseObjectModel { get; set; }

        public string BaseObjectId { get; set; }
    }
}
