// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Robot.RobotTask: a robot message task read from its data object.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.Robot
{
    public class RobotTask
    {
        public RobotTask(DynamicObject obj)
        {
            Id = ObjectUtils.Object2Int64(obj["Id"]);
            DynamicObject keyWord = obj.Contains("KeyWordId") ? obj["KeyWordId"] as DynamicObject : null;
            KeyWordId = keyWord == null ? null : new RobotKeyWord(keyWord);
        }

        public long Id { get; set; }

        public RobotKeyWord KeyWordId { get; set; }
    }
}
