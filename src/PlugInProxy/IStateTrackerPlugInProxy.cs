/*
 * Declares the hook points that a state-tracking plugin proxy raises around write-back, each
 * taking its own event-args object. The two high-limit and auto-close check hooks share
 * BeforeCanWritebackCheckEventArgs. The three entity write-back hooks share
 * AfterEntityWritebackEventArgs, so handlers written for one of these signatures fit the others.
 */
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 状态追踪插件代理接口
    /// </summary>
    internal interface IStateTrackerPlugInProxy
    {
        void FireBeforeStateTrackerApply(BeforeStateTrackerApplyEventArgs e);

        void FireBeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e);

        void FireBeforeWriteback(WriteBackEventArgs e);

        void FireAfterCustomReadFields(AfterCustomReadFieldsEventArgs e);

        void FireAfterConvertLinkWriteback(AfterConvertLinkWritebackEventArgs e);

        void FireBeforeCheckHighLimit(BeforeCanWritebackCheckEventArgs e);

        void FireBeforeCheckAutoClose(BeforeCanWritebackCheckEventArgs e);

        void FireAfterHighLimitEntityWriteback(AfterEntityWritebackEventArgs e);

        void FireAfterUnitTransEntityWriteback(AfterEntityWritebackEventArgs e);

        void FireAfterAutoCloseEntityWriteback(AfterEntityWritebackEventArgs e);

        void FireAfterSaveWritebackData(AfterSaveWritebackDataEventArgs e);
    }
}
