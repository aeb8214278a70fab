// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.BeforeStateTrackerApplyEventArgs: lets plug-ins cancel the state tracking of a bill's data.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class BeforeStateTrackerApplyEventArgs : EventArgs
    {
        public BeforeStateTrackerApplyEventArgs(Context context, BusinessInfo businessInfo, DynamicObject[] dataObjects, BillTrackerElement billTracker)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this.DataObjects = dataObjects;
            this.BillTracker = billTracker;
        }

        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public DynamicObject[] DataObjects { get; private set; }

        public BillTrackerElement BillTracker { get; private set; }

        public bool IsCancel { get; set; }
    }
}
