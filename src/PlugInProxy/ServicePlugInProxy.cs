/*
 * Fans each bill service event out to a list of service plug-ins, in list order, passing the same
 * event args object to each. A later plug-in therefore sees changes made by earlier ones. The
 * before-verify, before-save, before-submit, before-delete and before-set-status events stop after
 * the first plug-in that sets Cancel. Every other non-empty Fire method calls all plug-ins unless
 * one throws. The two state-tracker events cast each plug-in to IStateTrackerPlugIn, and
 * FireAfterSaveWritebackData does nothing.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 插件代理类
    /// </summary>
    public class ServicePlugInProxy : IStateTrackerPlugInProxy
    {
        /// <summary>
        /// The list reference is stored as given. Its order is the call order for every event.
        /// </summary>
        private List<AbstractBillServicePlugIn> _plugIns;

        public ServicePlugInProxy(List<AbstractBillServicePlugIn> plugIns)
        {
            _plugIns = plugIns;
        }

        public void FireBeforeVerify(BeforeVerifyEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                // Cancel is checked after each call, so the plug-in that cancels still finishes.
                // For example, with three plug-ins where the second sets Cancel, the third is
                // never called.
                servicePlugIn.BeforeVerify(e);
                //性能优化，如果被插件中断，则退出
                if (e.Cancel)
                    break;
            }
        }

        /// <summary>
        /// There is no Cancel check here. Every plug-in is called, whatever earlier ones recorded
        /// in e.
        /// </summary>
        public void FireVerify(VerifyEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.Verify(e);
            }
        }

        public void FireBeforeSave(BeforeSaveEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeSave(e);
                //性能优化，如果被插件中断，则退出
                if (e.Cancel)
                    break;
            }
        }

        /// <summary>
        /// Every plug-in is told about the failure, with no early exit.
        /// </summary>
        public void FireSaveBillFailed(SaveBillFailedEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.SaveBillFailed(e);
            }
        }

        public void FireAfterSave(AfterSaveEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterSave(e);
            }
        }

        public void FireBeforeSubmit(BeforeSubmitEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeSubmit(e);
                //性能优化，如果被插件中断，则退出
                if (e.Cancel)
                    break;
            }
        }

        public void FireAfterSubmit(AfterSubmitEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterSubmit(e);
            }
        }

        public void FireBeforeDelete(BeforeDeleteEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeDelete(e);
                //性能优化，如果被插件中断，则退出
                if (e.Cancel)
                    break;
            }
        }

        /// <summary>
        /// Allocation events have no Cancel check. Each plug-in receives the same args in turn.
        /// </summary>
        public void FireBeforeAllocate(BeforeAllocateEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeAllocate(e);
            }
        }

        public void FireAfterAllocate(AfterAllocateEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterAllocate(e);
            }
        }
        public void FireAfterDelete(AfterDeleteEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterDelete(e);
            }
        }

        public void FireBeforeSetStatus(BeforeSetStatusEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeSetStatus(e);
                //性能优化，如果被插件中断，则退出
                if (e.Cancel)
                    break;
            }
        }

        public void FireAfterSetStatus(AfterSetStatusEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterSetStatus(e);
            }
        }

        public void FireBeforeStateTrackerApply(BeforeStateTrackerApplyEventArgs e)
        {
            foreach (AbstractBillServicePlugIn servicePlugIn in _plugIns)
            {
                // A direct cast, so every plug-in in the list must implement IStateTrackerPlugIn.
                // Otherwise an InvalidCastException ends the loop at that plug-in.
                IStateTrackerPlugIn plugIn = (IStateTrackerPlugIn)servicePlugIn;
                plugIn.BeforeStateTrackerApply(e);
            }
        }

        public void FireBeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeCreateArticulationRow(e);
            }
        }

        public void FireBeforeWriteback(WriteBackEventArgs e)
        {
            foreach (AbstractBillServicePlugIn servicePlugIn in _plugIns)
            {
                // The same cast rule applies to write-back: each plug-in must implement
                // IStateTrackerPlugIn.
                IStateTrackerPlugIn plugIn = (IStateTrackerPlugIn)servicePlugIn;
                plugIn.BeforeWriteback(e);
            }
        }

        public void FireAfterCustomReadFields(AfterCustomReadFieldsEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterCustomReadFields(e);
            }
        }

        public void FireAfterConvertLinkWriteback(AfterConvertLinkWritebackEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterConvertLinkWriteback(e);
            }
        }

        /// <summary>
        /// The high-limit and auto-close checks share one args type. Each hook passes the same
        /// object through all plug-ins before the caller reads it.
        /// </summary>
        public void FireBeforeCheckHighLimit(BeforeCanWritebackCheckEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeCheckHighLimit(e);
            }
        }

        public void FireBeforeCheckAutoClose(BeforeCanWritebackCheckEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeCheckAutoClose(e);
            }
        }

        /// <summary>
        /// The three entity write-back notifications share AfterEntityWritebackEventArgs, and each
        /// calls all plug-ins.
        /// </summary>
        public void FireAfterHighLimitEntityWriteback(AfterEntityWritebackEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterHighLimitEntityWriteback(e);
            }
        }

        public void FireAfterUnitTransEntityWriteback(AfterEntityWritebackEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterUnitTransEntityWriteback(e);
            }
        }

        public void FireAfterAutoCloseEntityWriteback(AfterEntityWritebackEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.AfterAutoCloseEntityWriteback(e);
            }
        }

        /// <summary>
        /// Has an empty body, so no plug-in receives this event.
        /// </summary>
        public void FireAfterSaveWritebackData(AfterSaveWritebackDataEventArgs e)
        {
        }

        /// <summary>
        /// Every plug-in is called in list order before the import proceeds.
        /// </summary>
        public void FireBeforeImportData(BeforeImportDataEventArgs e)
        {
            foreach (IBillServicePlugIn servicePlugIn in _plugIns)
            {
                servicePlugIn.BeforeImportData(e);
            }
        }
    }
}
