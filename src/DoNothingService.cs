/*
 * Runs a named form operation through the DoNothing operation object, either on documents given by
 * ID or on in-memory DynamicObjects; both methods initialize the operation with metadata,
 * operation number and option, then execute it and return its result.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 实现BOS标准的单据操作服务，用于处理业务单据
    /// </summary>
    public class DoNothingService : OperationService, IDoNothingService
    {
        /// <summary>
        /// 对单据做指定的操作
        /// </summary>
        /// <returns></returns>
        public virtual IOperationResult DoNothing(Kingdee.BOS.Context ctx, BusinessInfo info, object[] Ids, string operationNumber, Kingdee.BOS.Orm.OperateOption option = null)
        {
            // No checks happen here: null or empty Ids and a null info go straight to the
            // operation object.
            DoNothing operation = new DoNothing(ctx);
            operation.Initialize(info, operationNumber, option);
            return operation.Excute(Ids);
        }

        /// <summary>
        /// 对单据做指定的操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="dataEntities"></param>
        /// <param name="operationNumber"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        public virtual IOperationResult DoNothingWithDataEntity(Kingdee.BOS.Context ctx, BusinessInfo info, DynamicObject[] dataEntities, string operationNumber, Kingdee.BOS.Orm.OperateOption option = null)
        {

            // The data check runs before the metadata check, so a call with no entities and no
            // metadata reports the missing data first.
            if (dataEntities == null || dataEntities.Length==0)
            {
                throw new ApplicationException(ResManager.LoadKDString("没有数据需要处理。", "002002030002413", SubSystemType.SCP));
            }

            if (info == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("未定义业务元数据，不能进行操作。", "002002030002416", SubSystemType.SCP));
            }
            //得到具体的操作对象
            DoNothing operation = new DoNothing(ctx);
            // option may be null, as its default allows, and is handed to Initialize unchanged.
            operation.Initialize(info, operationNumber, option);
            return operation.Excute(dataEntities);
        }
    }
}
