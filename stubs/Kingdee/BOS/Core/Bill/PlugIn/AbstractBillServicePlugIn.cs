// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.AbstractBillServicePlugIn: base of a bill's service plug-ins; every event does nothing unless overridden.
using Kingdee.BOS.Core.Bill.PlugIn.Args;

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    public abstract class AbstractBillServicePlugIn : AbstractStateTrackerPlugIn, IBillServicePlugIn
    {
        public System.Type ModelProxyType { get; private set; }

        public void SetContext(Context context, Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo, System.Type modelProxyType)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this.ModelProxyType = modelProxyType;
        }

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

        public virtual void BeforeSubmit(BeforeSubmitEventArgs e)
        {
        }

        public virtual void AfterSubmit(AfterSubmitEventArgs e)
        {
        }

        public virtual void BeforeDelete(BeforeDeleteEventArgs e)
        {
        }

        public virtual void AfterDelete(AfterDeleteEventArgs e)
        {
        }

        public virtual void BeforeAllocate(BeforeAllocateEventArgs e)
        {
        }

        public virtual void AfterAllocate(AfterAllocateEventArgs e)
        {
        }

        public virtual void BeforeSetStatus(BeforeSetStatusEventArgs e)
        {
        }

        public virtual void AfterSetStatus(AfterSetStatusEventArgs e)
        {
        }

        public virtual void BeforeImportData(BeforeImportDataEventArgs e)
        {
        }
    }
}
