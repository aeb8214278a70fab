/*
 * Computes accumulated write-back quantities between two business states of a state tracker by
 * summing FAmount in the tracker's link table. The bill-level GetStateLinkAmount checks its
 * arguments, loads the tracker definition onto the BillTrackerElement when it is absent, picks the
 * source and target states, then gathers source IDs through GetSourceIds and passes them to the
 * state-level overload. That overload builds a grouped SQL query and runs it through DBUtils.
 * AddIdOfLink collects SId values from a link entity's rows into a caller-supplied list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using System.Reflection;
using Kingdee.BOS.JSON;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.App.Core.StateTracker;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Enums;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 状态追踪器数据服务类
    /// </summary>
    internal class TrackerDataService : AppServerObject
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        internal TrackerDataService(Context ctx) : base(ctx)
        {

        }

        #region 反写数量累计

        /// <summary>
        /// 获取反写转换后的数量
        /// </summary>
        /// <param name="entityData">单据数据包</param>
        /// <param name="businessInfo">业务对象模型信息</param>
        /// <param name="billTracker">状态追踪器定义</param>
        /// <param name="targetStateKey">目标状态标识</param>
        internal DynamicObjectCollection GetStateLinkAmount(DynamicObject entityData, BusinessInfo businessInfo, BillTrackerElement billTracker,string targetStateKey)
        {
            // Arguments are checked in order, so the first missing one decides which exception is
            // raised.
            if (entityData == null)
            {
                throw new Exception("entityData==null");
            }
            if (billTracker == null)
            {
                throw new Exception("billTracker==null");
            }
            // The rule needs both a state key and a write field key; whitespace-only values count
            // as missing and get the localized invalid-rule message.
            if (string.IsNullOrWhiteSpace(billTracker.StateKey) || string.IsNullOrWhiteSpace(billTracker.WriteFieldKey))
            {
                throw new Exception(ResManager.LoadKDString("无效反写规则", "002002030008152", SubSystemType.STAND));
            }
            // Unlike the keys above, a whitespace-only target key passes this check and is left to
            // the States lookup below.
            if (string.IsNullOrEmpty(targetStateKey))
            {
                throw new Exception("targetStateKey is Empty");
            }

            if (billTracker.StateTracker == null)
            {
                // The loaded tracker is stored on the element, so later calls with the same
                // BillTrackerElement reuse it instead of loading it again by StateTrackerID.
                billTracker.StateTracker = Kingdee.BOS.App.Core.Convertible.ConvertHelper.GetStateTracker(this.Context, billTracker.StateTrackerID);
            }

            //获取当前对象的反写状态是业务状态
            BusinessStateElement currState = billTracker.StateTracker.States[billTracker.StateKey];
            // Only the first previous state is used; if there is none, sourceState is null and the
            // state-level overload throws "sourceState==null".
            BusinessStateElement sourceState = currState.GetPreviousStates().FirstOrDefault();
            BusinessStateElement targetState = billTracker.StateTracker.States[targetStateKey];

            //获取指定单据更新字段值的上一级单据ID
            long[] sourceIds = GetSourceIds(entityData, businessInfo, billTracker);
            // The same long IDs end up in the IN list of the SQL query in the overload.
            return GetStateLinkAmount(sourceState, targetState, sourceIds);
        }

        /// <summary>
        /// 获取指定字段的上一级的对象的内码
        /// </summary>
        private long[] GetSourceIds(DynamicObject entityData, BusinessInfo businessInfo, BillTrackerElement billTracker)
        {
            List<long> ids = new List<long>();

            //获取当前被反写的单据实体
            string currFieldKey = billTracker.WriteFieldKey;
            // The write field's owning entity is the entity whose rows are written back.
            Entity entity = businessInfo.GetField(currFieldKey).Entity;

            //获取关联关系表
            string linkEntityKey = businessInfo.GetForm().LinkSet.LinkEntitys[0].Key;
            // The link entity key comes from the first entry of the form's link set.
            Entity linkEntity = businessInfo.GetEntity(linkEntityKey);

            throw new Exception(ResManager.LoadKDString("关联关系表不存在！", "002002030008155", SubSystemType.STAND));
        }
        /// <summary>
        /// 追加子项存在上一级引用表的ID （通常是用引用表，把子项关联上另一份单据的，所以要反着取业务对象的字段）
        /// </summary>
        /// <param name="ids">存放ID数组集合</param>
        /// <param name="linkEntity">关联业务实体</param>
        /// <param name="entityObject">实体对象</param>
        private static void AddIdOfLink(List<long> ids, Entity linkEntity, DynamicObject entityObject)
        {
            // If the property value is not a DynamicObjectCollection, the cast yields null and the
            // foreach below throws.
            DynamicObjectCollection objectCollection = linkEntity.DynamicProperty.GetValue(entityObject) as DynamicObjectCollection;
            foreach (DynamicObject obj in objectCollection)
            {
                // Each link row's SId becomes one ID, so duplicates are kept if several rows share
                // a source.
                ids.Add(Convert.ToInt64(obj["SId"]));
            }
        }

        /// <summary>
        /// 根据指定状态链接关系中的数量
        /// </summary>
        /// <param name="sourceState">源状态</param>
        /// <param name="targetState">目标状态</param>
        /// <param name="sourceIds">源ID集合</param>
        internal DynamicObjectCollection GetStateLinkAmount(BusinessStateElement sourceState, BusinessStateElement targetState, long[] sourceIds)
        {
            if (sourceState == null)
            {
                throw new Exception("sourceState==null");
            }
            if (targetState == null)
            {
                throw new Exception("targetState==null");
            }
            // An empty array is rejected because it would produce an empty IN () clause in the
            // SQL.
            if (sourceIds == null || sourceIds.Length == 0)
            {
                throw new Exception("sourceIds==null");
            }

            //获取关联表 表名
            string tableName = sourceState.Parent.TableName;

            //从这两个状态的关联记录中找到累计数量
            string sql = string.Format(@"Select {0}_Id SId, sum(FAmount) FAmount 
                                         From {1} 
                                         Where {2}_CId is not null And {0}_Id in ({3}) 
                                         Group by {0}_Id", sourceState.Key, tableName, targetState.Key, string.Join<long>(",", sourceIds));
            // For example, with source key A, target key B, table T and IDs [5,7], this runs
            // "Select A_Id SId, sum(FAmount) FAmount From T Where B_CId is not null And A_Id in
            // (5,7) Group by A_Id". The result has one row per source ID that has linked target
            // records, and IDs with no such records are absent.
            return DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text);
        }

        #endregion

  
    }
}
