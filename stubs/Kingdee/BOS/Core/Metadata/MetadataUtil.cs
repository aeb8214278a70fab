// Stand-in for the platform's Kingdee.BOS.Core.Metadata.MetadataUtil: metadata checks that depend on the product edition.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata
{
    public static class MetadataUtil
    {
        // Whether the field shows in this edition; fields here carry no edition marking, so every field shows.
        public static bool IsVisible4StandardEdition(Field field, Context ctx)
        {
            return field != null;
        }
    }
}
