// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessService.ClearItemClassCacheBusinessServiceMeta: a business service of a form operation, with its settings.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BusinessService
{
    public class ClearItemClassCacheBusinessServiceMeta : FormBusinessService
    {
        public List<ReferenceObjectType> ReferenceObjectTypes { get; set; } = new List<ReferenceObjectType>();
    }

    // A form whose cache is cleared with the item classes.
    public class ReferenceObjectType
    {
        public string ObjectTypeId { get; set; }
    }
}
