// Stand-in for the platform's Kingdee.BOS.Core.Metadata.DTOType: the data transfer type of a form's records (its name, namespaces and data type).
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class DTOType
    {
        public string Name { get; set; }

        public string Namespace { get; set; }

        public string ServiceNamespace { get; set; }

        public DynamicObjectType DynamicObjectType { get; set; }
    }
}
