// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.IBillServicePlugIn: the events a bill's operations raise to its service plug-ins.
using Kingdee.BOS.Core.Bill.PlugIn.Args;

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    public interface IBillServicePlugIn : IStateTrackerPlugIn
    {
        void BeforeVerify(BeforeVerifyEventArgs e);

        void Verify(VerifyEventArgs e);

        void BeforeSave(BeforeSaveEventArgs e);

        void SaveBillFailed(SaveBillFailedEventArgs e);

        void AfterSave(AfterSaveEventArgs e);

        void BeforeSubmit(BeforeSubmitEventArgs e);

        void AfterSubmit(AfterSubmitEventArgs e);

        void BeforeDelete(BeforeDeleteEventArgs e);

        void AfterDelete(AfterDeleteEventArgs e);

        void BeforeAllocate(BeforeAllocateEventArgs e);

        void AfterAllocate(AfterAllocateEventArgs e);

        void BeforeSetStatus(BeforeSetStatusEventArgs e);

        void AfterSetStatus(AfterSetStatusEventArgs e);

        void BeforeImportData(BeforeImportDataEventArgs e);
    }
}
