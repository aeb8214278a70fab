// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.RelatedFlexGroupAttribute: marks a flex field's id property and names the reference property it loads through.
using System;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RelatedFlexGroupAttribute : Attribute
    {
        public RelatedFlexGroupAttribute(string referenceTo)
        {
            ReferenceTo = referenceTo;
        }

        public string ReferenceTo { get; private set; }
    }
}
