// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.AbstractBusinessFlowServicePlugIn: base of business-flow plug-ins; every event does nothing unless overridden.
using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn
{
    public abstract class AbstractBusinessFlowServicePlugIn : IBusinessFlowServicePlugIn
    {
        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public DynamicObject[] DynamicObjects { get; set; }

        public string OperationNumber { get; set; }

        public OperateOption OperateOption { get; set; }

        public virtual void BeforeTrackBusinessFlow(BeforeTrackBusinessFlowEventArgs e)
        {
        }

        public virtual void BeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e)
        {
        }

        public virtual void BeforeWriteBack(BeforeWriteBackEventArgs e)
        {
        }

        public virtual void CancelWriteBackValuePrecision(WriteBackValuePrecisionEventArgs e)
        {
        }

        public virtual void AfterCustomReadFields(AfterCustomReadFieldsEventArgs e)
        {
        }

        public virtual void BeforeCheckHighLimit(BeforeCheckHighLimitEventArgs e)
        {
        }

        public virtual void AfterCheckHighLimit(AfterCheckHighLimitEventArgs e)
        {
        }

        public virtual void AfterCommitAmount(AfterCommitAmountEventArgs e)
        {
        }

        public virtual void BeforeCloseRow(BeforeCloseRowEventArgs e)
        {
        }

        public virtual void AfterCloseRow(AfterCloseRowEventArgs e)
        {
        }

        public virtual void BeforeSaveWriteBackData(BeforeSaveWriteBackDataEventArgs e)
        {
        }

        public virtual void AfterSaveWriteBackData(AfterSaveWriteBackDataEventArgs e)
        {
        }

        public virtual void FinishWriteBack(FinishWriteBackEventArgs e)
        {
        }
    }
}
