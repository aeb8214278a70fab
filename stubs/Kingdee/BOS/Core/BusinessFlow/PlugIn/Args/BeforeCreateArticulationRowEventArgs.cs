// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.BeforeCreateArticulationRowEventArgs: lets plug-ins skip the tracking of one bill row, or its amount redistribution.
using System;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class BeforeCreateArticulationRowEventArgs : EventArgs
    {
        public Entity Entity { get; set; }

        public DynamicObject ActiveRow { get; set; }

        public bool Cancel { get; set; }

        public bool CancelReDistributeAmount { get; set; }
    }
}
