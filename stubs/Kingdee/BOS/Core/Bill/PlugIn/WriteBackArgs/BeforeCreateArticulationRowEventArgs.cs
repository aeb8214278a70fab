// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs.BeforeCreateArticulationRowEventArgs: lets plug-ins skip the articulation of one bill row.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs
{
    public class BeforeCreateArticulationRowEventArgs : EventArgs
    {
        public BeforeCreateArticulationRowEventArgs(Context context, BusinessInfo businessInfo, DynamicObject dataObject, BillTrackerElement billTracker)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this.DataObject = dataObject;
            this.BillTracker = billTracker;
        }

        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public DynamicObject DataObject { get; private set; }

        public BillTrackerElement BillTracker { get; private set; }

        public bool IsCancel { get; set; }
    }
}
