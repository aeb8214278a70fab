/*
 * Rejects a write-back when a source row's available quantity goes over its push upper limit.
 * CustomReadFields records whether the limit percentage is a constant or a field and requests the
 * fields the check reads. CanWriteback lets a service plugin cancel the whole check. DoTask then
 * checks each entry row and raises a plugin event after each one. The check reads the CanUseQty
 * and IsAvailableData extended values of each row and throws a validation exception on the first
 * row over its limit.
 */
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit
{
    /// <summary>
    /// 下推上限过账校验
    /// </summary>
    public class PushHighLimitCheck : AbstractBillWritebackLogic
    {
        #region <Override>

        /// <summary>
        /// 自定义需自行加载的视图字段
        /// </summary>
        /// <returns></returns>
        public override Field[] CustomReadFields()
        {
            var fields = base.CustomReadFields().ToList();
            decimal decimalValue = 0m;
            if (this.CurrSourceViewState != null)
            {
                // A value that parses as a decimal is a constant percentage, stored per view state
                // key for CheckPushHighLimitEntryData; otherwise it is taken as a field key and
                // that field is requested.
                if (decimal.TryParse(this.CurrSourceViewState.PushHighLimitFieldKeyOrConst, out decimalValue))
                {
                    this.dctPushHighLimitConst[this.CurrSourceViewState.StateKey] = decimalValue;
                }
                else
                {
                    AddFieldElement(fields, this.CurrSourceViewState.PushHighLimitFieldKeyOrConst);
                }

                AddFieldElement(fields, this.CurrSourceViewState.ViewFieldKey);
                AddFieldElement(fields, ControlField.ControlFieldKey);
            }

            return fields.ToArray();
        }

        /// <summary>
        /// 是否需要过账
        /// </summary>
        protected override bool CanWriteback
        {
            get
            {
                //先触发插件
                var servicePlugInProxy = this.EngineContext.ServicePlugInProxy;
                // A plugin that sets IsCancelCheck turns the check off; without a proxy the check
                // always runs.
                if (servicePlugInProxy != null)
                {
                    var eventArgs = new BeforeCanWritebackCheckEventArgs(this.EngineContext.Context,
                        this.EngineContext.SourceBusinessInfo,
                        this.EngineContext.SourceState, this.EngineContext.TargetState,
                        this.EngineContext.StateTrackerSchema)
                    {
                        SourceEntitySet = this.SourceEntitySet,
                    };
                    servicePlugInProxy.FireBeforeCheckHighLimit(eventArgs);

                    if (eventArgs.IsCancelCheck)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// 过账之前的操作，由子类实现
        /// </summary>
        /// <param name="dataEntity"></param>
        protected override void DoTaskBefore(ExtendedDataEntity[] dataEntity)
        {
        }

        /// <summary>
        /// 执行过账任务，由子类实现
        /// </summary>
        /// <param name="entryData">分录数据</param>
        protected override void DoTask(ExtendedDataEntity[] entryData)
        {
            // An exception from the check stops the loop, so later rows are neither checked nor
            // reported to the plugin.
            foreach (ExtendedDataEntity entityData in entryData)
            {
                this.CheckPushHighLimitEntryData(entityData);
                var servicePlugInProxy = this.EngineContext.ServicePlugInProxy;
                if (servicePlugInProxy != null)
                {
                    var eventArgs = new AfterEntityWritebackEventArgs(entityData,
                        this.EngineContext.Context,
                        this.EngineContext.SourceBusinessInfo,
                        this.EngineContext.SourceState,
                        this.EngineContext.TargetState,
                        this.EngineContext.StateTrackerSchema);
                    eventArgs.SourceEntitySet = this.SourceEntitySet;
                    servicePlugInProxy.FireAfterHighLimitEntityWriteback(eventArgs);
                }
            }
        }

        /// <summary>
        /// 结束过账操作
        /// </summary>
        /// <param name="dataEntity"></param>
        protected override void DoTaskLast(ExtendedDataEntity[] dataEntity)
        {
        }

        #endregion

        /// <summary>
        /// Constant percentages by view state key, filled only in CustomReadFields; a state with no
        /// entry here and no limit field gets a percentage of 0.
        /// </summary>
        private Dictionary<string, decimal> dctPushHighLimitConst = new Dictionary<string, decimal>();

        private void CheckPushHighLimitEntryData(ExtendedDataEntity entityData)
        {
            // MARK view states and rows not marked available in the tracker are never checked.
            if (this.CurrSourceViewState.ViewStateType == ViewStateType.MARK)
                return;
            decimal pushHighLimit = 0m;
            decimal createQty = 0m;
            decimal canUseQty = 0m;

            // Precision comes from the row's unit, defaulting to 10 digits when there is no unit
            // or its precision is 0; min is the smallest difference that counts, e.g. precision 2
            // gives 0.01.
            double precision = 10;
            bool isAvailableData = Convert.ToBoolean(entityData[IsAvailableData_PropertyKey]);
            if (!isAvailableData)
            {
                return;
            }
            var drUnit = OrmUtil.GetDynamicObjectItemValue<DynamicObject>(entityData.DataEntity, UnitField, null);
            if (drUnit != null)
            {
                precision = OrmUtil.GetDynamicObjectItemValue<double>(drUnit, "Precision", 10d);
                precision = precision == 0 ? 10 : precision;
            } 
            decimal min = (decimal)Math.Pow(10d, -precision);

            // The control field value is the base quantity that the percentage raises.
            pushHighLimit = OrmUtil.GetDynamicObjectItemValue<decimal>(
                entityData.DataEntity, ControlField.PropertyName, 0m);

            // The percentage comes from the limit field when one is set, else from a stored
            // constant, else stays 0.
            if (this.PushHighLimitField != null)
            {
                createQty = OrmUtil.GetDynamicObjectItemValue<decimal>(
                    entityData.DataEntity, this.PushHighLimitField.PropertyName, createQty);
            }
            else
            {
                decimal constLimit = 0m;
                if (this.dctPushHighLimitConst.TryGetValue(this.CurrSourceViewState.StateKey, out constLimit))
                {
                    createQty = constLimit;
                }
            }

            canUseQty = Convert.ToDecimal(entityData[CanUseQty_PropertyKey]);
            decimal pushHighLimitValue = pushHighLimit;

            try
            {
                // Example: base 100 and percentage 10 give 100 * (0.1 + 1) = 110; a result beyond
                // the decimal range falls back to decimal.MaxValue.
                pushHighLimitValue = pushHighLimit * ((createQty / 100m) + 1m);
            }
            catch (OverflowException)
            {
                pushHighLimitValue = decimal.MaxValue; //即下推上限大于decimal的最大值, 则下推上限使用decimal的最大值
            }
            // With limit 110 and precision 2, an available quantity of 110.005 passes (difference
            // 0.005 < 0.01), while 110.01 throws.
            if (canUseQty - pushHighLimitValue >= min)
            {
                if (isAvailableData)
                {
                    string msg = string.Empty;
                    // The message names the target bill's write field when one is configured,
                    // otherwise a generic target quantity text.
                    if (this.EngineContext.TargetBillTracker != null
                        && !string.IsNullOrWhiteSpace(this.EngineContext.TargetBillTracker.WriteFieldKey))
                    {
                        string writeFieldKey = this.EngineContext.TargetBillTracker.WriteFieldKey;
                        var targetField = this.EngineContext.TargetBusinessInfo.GetField(writeFieldKey);
                        msg = String.Format(ResManager.LoadKDString("“{0}”不能超过源单的下推上限！", "002002030002296", SubSystemType.BOS, new object[0]), targetField.Name);

                        // 相对辅助属性的处理
                        // 目标单据追踪设配置的关联字段是基本数量字段，则需要获取对应的数量字段名称做为提示信息
                        if (targetField is BaseQtyField)
                        {
                            // 目标字段为基本数量字段
                            var qtyFields = this.EngineContext.TargetBusinessInfo.GetFieldList();
                            // Finds the quantity field whose base quantity key matches the write
                            // key, ignoring case; if none matches, the message keeps the base
                            // field's name.
                            var targetQtyField = qtyFields
                                .Where(t => t is QtyField
                                    && ((QtyField)t).BaseQtyFieldKey
                                        .EqualsIgnoreCase(writeFieldKey))
                                .FirstOrDefault();
                            if (targetQtyField != null)
                            {
                                msg = String.Format(ResManager.LoadKDString("“{0}”不能超过源单的下推上限！", "002002030002296", SubSystemType.BOS, new object[0]), targetQtyField.Name);
                            }
                        }
                    }
                    else
                    {
                        msg = String.Format(ResManager.LoadKDString("{0}不能超过源单的下推上限！", "002002030002299", SubSystemType.BOS, new object[0]),
                            ResManager.LoadKDString("目标单数量", "002002030002302",
                            SubSystemType.BOS, new object[0]));
                    }
                    string caption = ResManager.LoadKDString("数量超额", "002002030008158", SubSystemType.BOS, new object[0]);

                    // Throwing here ends DoTask for all remaining entry rows.
                    throw new KDExceptionValidate("0xFFF0", caption, msg);
                }
            }
        }
    }
}
