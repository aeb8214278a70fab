/*
 * Replaces the stored values of an indicator as one unit. The old rows are deleted through
 * ITargetService, and the new list is written through the platform save service against the
 * BAS_TargetValue form metadata. CreateTargetValueDyObj turns each TargetValue into a data package
 * of that form. The form's BusinessInfo is loaded once per service instance and reused.
 */
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Target;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Data;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core.Target
{
    /// <summary>
    /// 指标值保存服务类
    /// </summary>
    public class TargetValueSaveService
    {
        /// <summary>
        /// 业务上下文
        /// </summary>
        public Context Context { get; set; }
        /// <summary>
        /// 指标值保存服务类
        /// </summary>
        /// <param name="ctx"></param>
        public TargetValueSaveService(Context ctx)
        {
            this.Context = ctx;
        }
        /// <summary>
        /// 指标值业务对象
        /// </summary>
        protected BusinessInfo TargetValueBusinessInfo
        {
            get
            {
                if (_targetValueBusinessInfo == null)
                {
                    // Loaded on first use and cached in _targetValueBusinessInfo, so Save and
                    // CreateTargetValueDyObj share one metadata lookup per instance.
                    _targetValueBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(Context, "BAS_TargetValue");
                }
                return _targetValueBusinessInfo;
            }
        }
        private BusinessInfo _targetValueBusinessInfo;
        /// <summary>
        /// 保存指标值
        /// </summary>
        public void Save(List<TargetValue> targetValueList)
        {
            // An empty list does nothing, so the existing values are kept rather than cleared.
            if (targetValueList.Count > 0)
            {
                // Only the first entry's target id drives the delete; values of other indicators
                // in the same list are saved without their old rows being removed.
                string targetId = targetValueList[0].FTargetId;
                //删除原数据
                var targetService = ServiceHelper.GetService<ITargetService>();
                // Delete and save run in one transaction, so a failing save keeps the old values.
                using (KDTransactionScope trans = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    targetService.DeleteTargetValue(Context, targetId);
                    //保存新数据
                    List<DynamicObject> dynamicObjectList = CreateTargetValueDyObj(targetValueList);
                    var result = ServiceHelper.GetService<ISaveService>().Save(Context, TargetValueBusinessInfo, dynamicObjectList.ToArray(), null, "");
                    // A null result counts as success. When the save reports failure, Complete is
                    // skipped, and disposing the scope rolls back the delete as well.
                    if (result == null || result.IsSuccess)
                    {
                        trans.Complete();
                    }
                }
            }
        }
        /// <summary>
        /// 创建指标数据包
        /// </summary>
        /// <param name="targetValueList"></param>
        /// <returns></returns>
        public List<DynamicObject> CreateTargetValueDyObj(List<TargetValue> targetValueList)
        {
            List<DynamicObject> dyList = new List<DynamicObject>();
            // A null or empty list yields an empty list, never null.
            if (targetValueList != null && targetValueList.Count > 0)
            {
                DynamicObjectType dynamicObjectType = TargetValueBusinessInfo.GetDynamicObjectType();
                foreach (var value in targetValueList)
                {
                    DynamicObject dyObj = new DynamicObject(dynamicObjectType);
                    dyObj["FBelongObject"] = value.FBelongObject;
                    dyObj["FTargetId_Id"] = value.FTargetId;
                    dyObj["FTargetDimen"] = value.FTargetDimen;
                    dyObj["FTargetDimenValue"] = value.FTargetDimenValue;
                    // The value type is stored as the integer value of its enum.
                    dyObj["FTargetValueType"] = (int)value.FTargetValueType;
                    dyObj["FCreateTime"] = value.FCreateTime;
                    dyObj["FValue"] = value.FValue;
                    dyList.Add(dyObj);
                }
            }
            return dyList;
        }
    }
}
