// Stand-in for the platform's Kingdee.BOS.Apm.DataChange.DispatcherParameterChangeRequest: a logged change of system parameters, for the monitoring server.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Apm.DataChange
{
    public class DispatcherParameterChangeRequest : IDispatcherRequest
    {
        public DispatcherParameterChangeRequest(IDbInfo dbInfo)
        {
            this.DbInfo = dbInfo;
        }

        public IDbInfo DbInfo { get; private set; }

        public ParameterChangeEntity ParaChangeEntity { get; } = new ParameterChangeEntity();

        public class ParameterChangeEntity
        {
            public DynamicObject CurrentObject { get; set; }

            public DynamicObject PreviewObject { get; set; }

            public string BatchGuid { get; set; }

            public string FormId { get; set; }

            public DataOperateType OperateType { get; set; }

            public bool IsNew { get; set; }

            public long OrgnazationId { get; set; }

            public long AccountBookId { get; set; }
        }
    }
}
