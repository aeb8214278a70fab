// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessService.TailDiffServiceMeta: a business service of a form operation, with its settings.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BusinessService
{
    public class TailDiffServiceMeta : FormBusinessService
    {
    }
}
