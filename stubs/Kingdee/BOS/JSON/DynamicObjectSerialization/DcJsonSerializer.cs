// Stand-in for the platform's Kingdee.BOS.JSON.DynamicObjectSerialization.DcJsonSerializer: the binary metadata cache format, which this stand-in does not have; callers fall back to loading the metadata.
using System;

namespace Kingdee.BOS.JSON.DynamicObjectSerialization
{
    public class DcJsonSerializer
    {
        public DcJsonSerializer(object binder)
        {
            this.Binder = binder;
        }

        public object Binder { get; private set; }

        public bool SerializeComplexProperty { get; set; }

        public bool IsLocaleValueFull { get; set; }

        public byte[] SerializeToBSON(object value, object context)
        {
            throw new NotSupportedException("stand-in: DcJsonSerializer.SerializeToBSON");
        }

        public object DeserializeFromBSON(byte[] data, object context)
        {
            throw new NotSupportedException("stand-in: DcJsonSerializer.DeserializeFromBSON");
        }
    }
}
