// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.AbstractDynamicFormMetaServicePlugIn: an extension plug-in registered for one form, called after its metadata is read at run time.
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn
{
    public abstract class AbstractDynamicFormMetaServicePlugIn
    {
        public virtual void AfterRead(AfterMetaReadArgs e)
        {
        }
    }
}
