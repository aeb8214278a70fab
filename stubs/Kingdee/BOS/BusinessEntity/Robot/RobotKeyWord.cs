// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Robot.RobotKeyWord: a robot keyword read from its data object.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.Robot
{
    public class RobotKeyWord
    {
        public RobotKeyWord(DynamicObject obj)
        {
            Id = ObjectUtils.Object2Int64(obj["Id"]);
            Service = obj.Contains("Service") ? ObjectUtils.GetString(obj["Service"]) : null;
        }

        public long Id { get; set; }

        public string Service { get; set; }
    }
}
