// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntityServiceRule: a rule of an entity that runs business services when its condition holds or not.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntityServiceRule
    {
        public string Id { get; set; }

        public LocaleValue Description { get; set; } = new LocaleValue();

        public string PreCondition { get; set; }

        public List<FormBusinessService> WhenTrueBusinessServices { get; set; } = new List<FormBusinessService>();

        public List<FormBusinessService> WhenFalseBusinessServices { get; set; } = new List<FormBusinessService>();
    }
}
