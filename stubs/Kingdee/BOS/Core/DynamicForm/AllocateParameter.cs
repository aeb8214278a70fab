// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AllocateParameter: which base data to allocate from which organisation to which, and how.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class AllocateParameter
    {
        public AllocateParameter(BusinessInfo businessInfo, string inheritPath, long createOrgId, BOSEnums.Enu_AllocateType allocateType, string operationNumber)
        {
            this.BusinessInfo = businessInfo;
            this.InheritPath = inheritPath;
            this.CreateOrgId = createOrgId;
            this.AllocateType = allocateType;
            this.OperationNumber = operationNumber;
            this.PkId = new List<object>();
            this.IsLogResult = true;
            this.CreateTime = DateTime.Now;
        }

        public BusinessInfo BusinessInfo { get; private set; }

        public string InheritPath { get; private set; }

        public long CreateOrgId { get; private set; }

        public BOSEnums.Enu_AllocateType AllocateType { get; private set; }

        public string OperationNumber { get; private set; }

        public List<object> PkId { get; set; }

        public long DestOrgId { get; set; }

        public string DestOrgName { get; set; }

        public bool IsLogResult { get; set; }

        public bool AutoSubmitAndAudit { get; set; }

        public long AllocateUserId { get; set; }

        public int AllocateLogId { get; set; }

        public DateTime CreateTime { get; private set; }

        // How the allocation was started: "A" automatically, "M" by hand.
        public string RunWay { get; set; }
    }
}
