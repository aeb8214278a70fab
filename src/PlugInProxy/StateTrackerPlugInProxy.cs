/*
 * Forwards state-tracking and write-back events to a list of AbstractStateTrackerPlugIn instances,
 * implementing IStateTrackerPlugInProxy. Each Fire method calls the hook of the same name on each
 * plug-in in list order with one shared argument object, so later plug-ins see what earlier ones
 * set. An exception ends the pass.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 状态跟踪器，业务单据状态事件代理
    /// </summary>
    internal class StateTrackerPlugInProxy : IStateTrackerPlugInProxy
    {
        /// <summary>
        /// Held by reference from the constructor; the proxy never adds or removes plug-ins itself,
        /// so the caller's list decides which ones run, and an empty list makes every Fire method
        /// do nothing.
        /// </summary>
        private List<AbstractStateTrackerPlugIn> _plugIns;

        #region 构造
        public StateTrackerPlugInProxy(List<AbstractStateTrackerPlugIn> plugIns)
        {
            _plugIns = plugIns;
        }
        #endregion

        #region 回写过程中事件代理
        public void FireBeforeStateTrackerApply(BeforeStateTrackerApplyEventArgs e)
        {
            // Each element is called through the IStateTrackerPlugIn interface, so an element that
            // does not implement it would fail the cast in the foreach.
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.BeforeStateTrackerApply(e);
            }
        }

        public void FireBeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.BeforeCreateArticulationRow(e);
            }
        }

        public void FireBeforeWriteback(WriteBackEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.BeforeWriteback(e);
            }
        }

        public void FireAfterCustomReadFields(AfterCustomReadFieldsEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.AfterCustomReadFields(e);
            }
        }

        public void FireAfterConvertLinkWriteback(AfterConvertLinkWritebackEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.AfterConvertLinkWriteback(e);
            }
        }

        /// <summary>
        /// The high-limit and auto-close checks share BeforeCanWritebackCheckEventArgs, so one
        /// argument type reaches two different hooks.
        /// </summary>
        public void FireBeforeCheckHighLimit(BeforeCanWritebackCheckEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.BeforeCheckHighLimit(e);
            }
        }

        public void FireBeforeCheckAutoClose(BeforeCanWritebackCheckEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.BeforeCheckAutoClose(e);
            }
        }

        /// <summary>
        /// The three after-entity write-back events here all take AfterEntityWritebackEventArgs and
        /// differ only in which hook is called.
        /// </summary>
        public void FireAfterHighLimitEntityWriteback(AfterEntityWritebackEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.AfterHighLimitEntityWriteback(e);
            }
        }

        public void FireAfterUnitTransEntityWriteback(AfterEntityWritebackEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.AfterUnitTransEntityWriteback(e);
            }
        }

        public void FireAfterAutoCloseEntityWriteback(AfterEntityWritebackEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.AfterAutoCloseEntityWriteback(e);
            }
        }

        public void FireAfterSaveWritebackData(AfterSaveWritebackDataEventArgs e)
        {
            foreach (IStateTrackerPlugIn plugIn in _plugIns)
            {
                plugIn.AfterSaveWritebackData(e);
            }
        }

        #endregion
    }
}
