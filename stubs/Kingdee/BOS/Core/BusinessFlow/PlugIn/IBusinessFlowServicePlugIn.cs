// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.IBusinessFlowServicePlugIn: the events business-flow tracking and write-back raise to a link entity's plug-ins.
using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn
{
    public interface IBusinessFlowServicePlugIn
    {
        DynamicObject[] DynamicObjects { get; set; }

        string OperationNumber { get; set; }

        OperateOption OperateOption { get; set; }

        void BeforeTrackBusinessFlow(BeforeTrackBusinessFlowEventArgs e);

        void BeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e);

        void BeforeWriteBack(BeforeWriteBackEventArgs e);

        void CancelWriteBackValuePrecision(WriteBackValuePrecisionEventArgs e);

        void AfterCustomReadFields(AfterCustomReadFieldsEventArgs e);

        void BeforeCheckHighLimit(BeforeCheckHighLimitEventArgs e);

        void AfterCheckHighLimit(AfterCheckHighLimitEventArgs e);

        void AfterCommitAmount(AfterCommitAmountEventArgs e);

        void BeforeCloseRow(BeforeCloseRowEventArgs e);

        void AfterCloseRow(AfterCloseRowEventArgs e);

        void BeforeSaveWriteBackData(BeforeSaveWriteBackDataEventArgs e);

        void AfterSaveWriteBackData(AfterSaveWriteBackDataEventArgs e);

        void FinishWriteBack(FinishWriteBackEventArgs e);
    }
}
