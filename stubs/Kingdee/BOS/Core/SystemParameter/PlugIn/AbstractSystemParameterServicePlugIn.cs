// Stand-in for the platform's Kingdee.BOS.Core.SystemParameter.PlugIn.AbstractSystemParameterServicePlugIn: base of the service plug-ins of a system parameter form; every event does nothing unless overridden.
using Kingdee.BOS.Core.SystemParameter.PlugIn.Args;

namespace Kingdee.BOS.Core.SystemParameter.PlugIn
{
    public abstract class AbstractSystemParameterServicePlugIn
    {
        public Context Context { get; set; }

        public virtual void BeforeVerify(BeforeVerifyEventArgs e)
        {
        }

        public virtual void Verify(VerifyEventArgs e)
        {
        }

        public virtual void BeforeSave(BeforeSaveEventArgs e)
        {
        }

        public virtual void SaveBillFailed(SaveBillFailedEventArgs e)
        {
        }

        public virtual void AfterSave(AfterSaveEventArgs e)
        {
        }
    }
}
