// Stand-in for the platform's Kingdee.BOS.Core.Base.Validation.BaseDataRefValidator: the rule that a base data record may not be deleted while others refer to it.
using System.Collections.Generic;
using Kingdee.BOS.Core.Base.Object;
using Kingdee.BOS.Core.Metadata.FormValidationElement;

namespace Kingdee.BOS.Core.Base.Validation
{
    public class BaseDataRefValidator : AbstractValidation
    {
        // The references the check leaves out.
        public List<ObjectTypeRef> ExceptRefItem { get; set; } = new List<ObjectTypeRef>();
    }
}
