// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModleDcxmlBinder: binds the XML element names of metadata to the element classes of a model type.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class DomainModleDcxmlBinder : DcxmlBinder
    {
        public DomainModleDcxmlBinder(DomainModel domainModel)
        {
            this.DomainModel = domainModel;
        }

        public DomainModel DomainModel { get; private set; }

        public bool IsRuntime { get; set; }

        public bool IsInheritElement { get; set; }

        // Keep the texts of every language, not only the current one.
        public bool FullLocaleValue { get; set; }

        // An element name is the short name of an element or appearance class of the model.
        public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
        {
            result = null;
            if (this.DomainModel != null)
            {
                foreach (ElementType elementType in this.DomainModel.ElementTypes)
                {
                    foreach (string className in new[] { elementType.ElementClass, elementType.AppearanceClass })
                    {
                        Type type = TypesContainer.GetOrRegister(className);
                        if (type != null && string.Equals(type.Name, elementName, StringComparison.Ordinal))
                        {
                            result = OrmUtils.GetDataEntityType(type);
                            return true;
                        }
                    }
                }
            }
            return base.TryBindToType(elementName, attributes, out result);
        }
    }
}
