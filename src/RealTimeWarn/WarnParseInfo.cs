using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// Input handed to the warn parser: one business object's warn data, the operation that
    /// triggered it and the push channel.
    /// </summary>
    public class WarnParseInfo
    {
        /// <summary>
        /// 预警数据
        /// </summary>
        public RLWarnData WarnData { get; set; }

        /// <summary>
        /// 对象类型
        /// </summary>
        public string ObjectTypeId { get; set; }

        /// <summary>
        /// 消息推送渠道
        /// </summary>
        public int Model { get; set; }

        /// <summary>
        /// 操作代码
        /// </summary>
        public string OperationCode { get; set; }

        /// <summary>
        /// 操作事件
        /// </summary>
        public WarnOperationEvent OperationEvent { get; set; }
    }

    /// <summary>
    /// Batch form carrying several object ids with their warn data and loaded data objects in one
    /// call.
    /// </summary>
    public class BatchWarnParseInfo: WarnParseInfo
    {
        /// <summary>
        /// 业务对象ID组
        /// </summary>
        public string[] PkIds { get; set; }

        /// <summary>
        /// 预警数据集合
        /// </summary>
        public List<RLWarnData> WarnDatas { get; set; }

        /// <summary>
        /// 对象数据集合
        /// </summary>
        public DynamicObject[] DyObjDatas { get; set; }
    }
}
