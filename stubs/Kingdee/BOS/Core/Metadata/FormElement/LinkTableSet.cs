// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.LinkTableSet: a form's link settings (its link entities and the services run on push).
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class LinkTableSet
    {
        public bool IsNeedLinkTable { get; set; }

        public List<LinkEntity> LinkEntitys { get; set; } = new List<LinkEntity>();

        public List<FormBusinessService> ConvertFormBusinessServices { get; set; } = new List<FormBusinessService>();
    }
}
