// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.ReleaseParameter: a view of a released parameter object (BOS_ReleaseParameter) over its data.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class ReleaseParameter
    {
        public ReleaseParameter(DynamicObject dataEntity)
        {
            this.DataEntity = dataEntity;
        }

        public DynamicObject DataEntity { get; private set; }

        public string ObjectTypeId_Id
        {
            get { return Convert.ToString(this.DataEntity["ObjectTypeId_Id"]); }
        }

        public string PubClassId
        {
            get { return Convert.ToString(this.DataEntity["PubClassId"]); }
        }

        public static explicit operator ReleaseParameter(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new ReleaseParameter(dataEntity);
        }
    }
}
