/*
 * Returns the first field in the business metadata that is an OrgField marked as the main org
 * field, or null when there is none.
 */
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core.Warn
{
    public class MetadataHelper
    {
        public static OrgField GetBusinessDefaultOrgField(BusinessInfo businessInfo)
        {
            return businessInfo.GetFieldList().Where(c => c is OrgField && (c as OrgField).IsMainOrgField()).FirstOrDefault() as OrgField;
        }
    }
}
