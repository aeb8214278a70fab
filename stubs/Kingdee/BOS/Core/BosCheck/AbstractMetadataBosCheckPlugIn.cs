// Stand-in for the platform's Kingdee.BOS.Core.BosCheck.AbstractMetadataBosCheckPlugIn: the base of a check plug-in that a form registers for itself.
using System.Linq;

namespace Kingdee.BOS.Core.BosCheck
{
    public abstract class AbstractMetadataBosCheckPlugIn : AbstractMetadataBosCheck
    {
        // The id of the (first) form being checked.
        public string CheckedObjectFormId
        {
            get
            {
                var metadata = this.CheckedObjects == null ? null : this.CheckedObjects.FirstOrDefault();
                return metadata == null ? null : metadata.Id;
            }
        }
    }
}
