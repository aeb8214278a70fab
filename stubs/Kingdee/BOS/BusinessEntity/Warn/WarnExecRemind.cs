// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Warn.WarnExecRemind: a reminder that an alert run hit a limit, a data row.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.Warn
{
    public class WarnExecRemind : DynamicObject
    {
        public WarnExecRemind(DynamicObjectType dt) : base(dt)
        {
        }
    }
}
