// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.IStateTrackerPlugIn: the events a state tracker raises to its plug-ins.
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    public interface IStateTrackerPlugIn
    {
        void BeforeStateTrackerApply(BeforeStateTrackerApplyEventArgs e);

        void BeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e);

        void BeforeWriteback(WriteBackEventArgs e);

        void AfterCustomReadFields(AfterCustomReadFieldsEventArgs e);

        void AfterConvertLinkWriteback(AfterConvertLinkWritebackEventArgs e);

        void BeforeCheckHighLimit(BeforeCanWritebackCheckEventArgs e);

        void BeforeCheckAutoClose(BeforeCanWritebackCheckEventArgs e);

        void AfterHighLimitEntityWriteback(AfterEntityWritebackEventArgs e);

        void AfterUnitTransEntityWriteback(AfterEntityWritebackEventArgs e);

        void AfterAutoCloseEntityWriteback(AfterEntityWritebackEventArgs e);

        void AfterSaveWritebackData(AfterSaveWritebackDataEventArgs e);
    }
}
