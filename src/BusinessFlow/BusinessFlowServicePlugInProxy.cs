using Kingdee.BOS.Core.BusinessFlow.PlugIn;
using Kingdee.BOS.Core.BusinessFlow.PlugIn.Args;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 业务流程插件事件代理: hands each event to the link entity's plug-ins in list order, all
    /// with the same event args.
    /// </summary>
    internal class BusinessFlowServicePlugInProxy
    {
        private List<IBusinessFlowServicePlugIn> _plugIns;

        public BusinessFlowServicePlugInProxy()
            : this(new List<IBusinessFlowServicePlugIn>())
        {
        }

        public BusinessFlowServicePlugInProxy(List<IBusinessFlowServicePlugIn> plugIns)
        {
            _plugIns = plugIns;
        }

        public void FireBeforeTrackBusinessFlow(BeforeTrackBusinessFlowEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeTrackBusinessFlow(e);
            }
        }

        public void FireBeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeCreateArticulationRow(e);
            }
        }

        public void FireBeforeWriteBack(BeforeWriteBackEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeWriteBack(e);
            }
        }

        public void FireCancelWriteBackValuePrecision(WriteBackValuePrecisionEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.CancelWriteBackValuePrecision(e);
            }
        }

        public void FireAfterCustomReadFields(AfterCustomReadFieldsEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.AfterCustomReadFields(e);
            }
        }

        public void FireBeforeCheckHighLimit(BeforeCheckHighLimitEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeCheckHighLimit(e);
            }
        }

        public void FireAfterCheckHighLimit(AfterCheckHighLimitEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.AfterCheckHighLimit(e);
            }
        }

        public void FireAfterCommitAmount(AfterCommitAmountEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.AfterCommitAmount(e);
            }
        }

        public void FireBeforeCloseRow(BeforeCloseRowEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeCloseRow(e);
            }
        }

        public void FireAfterCloseRow(AfterCloseRowEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.AfterCloseRow(e);
            }
        }

        public void FireBeforeSaveWriteBackData(BeforeSaveWriteBackDataEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.BeforeSaveWriteBackData(e);
            }
        }

        public void FireAfterSaveWriteBackData(AfterSaveWriteBackDataEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.AfterSaveWriteBackData(e);
            }
        }

        public void FireFinishWriteBack(FinishWriteBackEventArgs e)
        {
            foreach (IBusinessFlowServicePlugIn plugIn in _plugIns)
            {
                plugIn.FinishWriteBack(e);
            }
        }
    }
}
