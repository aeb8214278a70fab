// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.IsPushArgs: which bill row to ask whether it was pushed on.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class IsPushArgs
    {
        public IsPushArgs(BusinessInfo businessInfo, string entityKey, DynamicObject activeRow)
        {
            this.BusinessInfo = businessInfo;
            this.EntityKey = entityKey;
            this.ActiveRow = activeRow;
        }

        public BusinessInfo BusinessInfo { get; private set; }

        public string EntityKey { get; private set; }

        public DynamicObject ActiveRow { get; private set; }
    }
}
