// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.ElementPropertySpec: how one element type of a model shows one property.
namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class ElementPropertySpec
    {
        public ElementPropertySpec(int modelTypeId, int elementTypeId, string propertyId, int seq, string defaultValue)
        {
            this.ModelTypeId = modelTypeId;
            this.ElementTypeId = elementTypeId;
            this.PropertyId = propertyId;
            this.Seq = seq;
            this.DefaultValue = defaultValue;
        }

        public int ModelTypeId { get; private set; }

        public int ElementTypeId { get; private set; }

        public string PropertyId { get; private set; }

        public int Seq { get; private set; }

        public string DefaultValue { get; private set; }
    }
}
