// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.AbstractStateTrackerPlugIn: base of a state tracker's plug-ins; every event does nothing unless overridden.
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    public abstract class AbstractStateTrackerPlugIn : IStateTrackerPlugIn
    {
        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public DynamicObject[] DynamicObjects { get; set; }

        public virtual void BeforeStateTrackerApply(BeforeStateTrackerApplyEventArgs e)
        {
        }

        public virtual void BeforeCreateArticulationRow(BeforeCreateArticulationRowEventArgs e)
        {
        }

        public virtual void BeforeWriteback(WriteBackEventArgs e)
        {
        }

        public virtual void AfterCustomReadFields(AfterCustomReadFieldsEventArgs e)
        {
        }

        public virtual void AfterConvertLinkWriteback(AfterConvertLinkWritebackEventArgs e)
        {
        }

        public virtual void BeforeCheckHighLimit(BeforeCanWritebackCheckEventArgs e)
        {
        }

        public virtual void BeforeCheckAutoClose(BeforeCanWritebackCheckEventArgs e)
        {
        }

        public virtual void AfterHighLimitEntityWriteback(AfterEntityWritebackEventArgs e)
        {
        }

        public virtual void AfterUnitTransEntityWriteback(AfterEntityWritebackEventArgs e)
        {
        }

        public virtual void AfterAutoCloseEntityWriteback(AfterEntityWritebackEventArgs e)
        {
        }

        public virtual void AfterSaveWritebackData(AfterSaveWritebackDataEventArgs e)
        {
        }
    }
}
