/*
 * Decides after write-back whether each source row, and then its document, is marked closed. It
 * does this by comparing the written-back quantity with a percentage of the control quantity.
 * CustomReadFields loads the close, entry-close, limit, write-back, view and control fields, along
 * with any close date and close user fields. When the limit setting parses as a number, it records
 * that number instead of loading a limit field. DoTaskBefore marks every header closed in
 * IsBillClosed, DoTask marks a header open whenever one of its rows stays open, and DoTaskLast
 * writes the resulting header status. Closed is written as 'B' and open as 'A', and the close date
 * and user are set or cleared with it when the status item defines them.
 */
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit
{
    /// <summary>
    /// 自动关闭处理(按状态项处理)
    /// </summary>
    public class AutoClose : AbstractBillWritebackLogic
    {
        /// <summary>
        /// Keyed by view state key, this holds the limit percentage when the setting parses as a
        /// decimal; CloseEntryData reads it only when no limit field exists.
        /// </summary>
        private Dictionary<string, decimal> dctCloseLowerLimitConst = new Dictionary<string, decimal>();
        /// <summary>
        /// 数据是否已关闭
        /// Dictionary(key:ID,Value:是否关闭)
        /// </summary>
        private Dictionary<string, bool> IsBillClosed
        {
            // Rebuilt by each DoTaskBefore, keyed by header Id as a string, and shared by the
            // three steps of one write-back.
            get;
            set;
        }

        /// <summary>
        /// 自定义读取字段元数据 -- 转换规则中的关闭逻辑字段 + 单据体中是否是活动行字段
        /// </summary>
        /// <returns></returns>
        public override Field[] CustomReadFields()
        {
            var lstFields = base.CustomReadFields().ToList();
            if (this.SourceBillTrackerInfo == null)
                return lstFields.ToArray();

            // TryParse overwrites this and sets it to 0 on failure; on failure the setting is then
            // treated as a field key rather than a value.
            decimal closeLowerLimit = 100;

            if (this.CurrSourceViewState != null)
            {
                AddFieldElement(lstFields, this.CurrSourceViewState.CloseFieldKey);
                AddCloseUserDateField(lstFields, this.CurrSourceViewState.CloseFieldKey);
                AddFieldElement(lstFields, this.CurrSourceViewState.EntryCloseFieldKey);
                AddCloseUserDateField(lstFields, this.CurrSourceViewState.EntryCloseFieldKey);
                // Example: a setting of 95 stores 95 under the state key, and no limit field is
                // added to the read list.
                if (decimal.TryParse(this.CurrSourceViewState.CloseLowerLimitFieldKeyOrConst, out closeLowerLimit))
                {
                    dctCloseLowerLimitConst[this.CurrSourceViewState.StateKey] = closeLowerLimit;
                }
                else
                {
                    AddFieldElement(lstFields, this.CurrSourceViewState.CloseLowerLimitFieldKeyOrConst);
                }
                AddFieldElement(lstFields, this.CurrSourceViewState.WriteBackFieldKey);
                AddFieldElement(lstFields, this.CurrSourceViewState.ViewFieldKey);
                if (ControlField != null)
                    AddFieldElement(lstFields, ControlField.ControlFieldKey);
            }

            return lstFields.ToArray();
        }

        /// <summary>
        /// 回写属性
        /// </summary>
        protected override bool CanWriteback
        {
            get 
            {
                // A plug-in can cancel the check, and then none of the three steps run.
                var proxy = EngineContext.ServicePlugInProxy;
                if (proxy != null)
                {
                    BeforeCanWritebackCheckEventArgs args = new BeforeCanWritebackCheckEventArgs(EngineContext.Context, EngineContext.SourceBusinessInfo, EngineContext.SourceState, EngineContext.TargetState, EngineContext.StateTrackerSchema);
                    args.SourceEntitySet = SourceEntitySet;
                    proxy.FireBeforeCheckAutoClose(args);
                    if (args.IsCancelCheck)
                        return false;
                }
                // Otherwise a control field is required, plus at least one of the header or entry
                // close fields.
                return this.ControlField != null && (this.CloseField != null || this.EntryCloseField != null); 
            }
        }

        /// <summary>
        /// 回写相关处理逻辑前准备
        /// </summary>
        /// <param name="dataEntities"></param>
        protected override void DoTaskBefore(ExtendedDataEntity[] dataEntities)
        {
            //汇聚组织单据应直接关闭
            if (this.CurrSourceViewState.ViewStateType == ViewStateType.MergeOrgType)
                return;
            // The map is reset before the CloseField check, so DoTask has a map to write to even
            // when only entry close fields exist.
            IsBillClosed = new Dictionary<string, bool>();
            if (this.CloseField == null)
                return;
            foreach (var item in dataEntities)
            {
                // Every header starts as closed, and DoTask reopens it when any of its rows stays
                // open.
                IsBillClosed[item.DataEntity.GetDynamicObjectItemValue<long>("Id", 0).ToString()] = true;
            }
        }

        /// <summary>
        /// 回写相关处理逻辑
        /// </summary>
        /// <param name="dataEntities"></param>
        protected override void DoTask(ExtendedDataEntity[] dataEntities)
        {
            //汇聚组织单据应直接关闭
            if (this.CurrSourceViewState.ViewStateType == ViewStateType.MergeOrgType)
                return;
            foreach (var item in dataEntities)
            {
                // An open row reports to its parent header's Id; a row with no parent is a header
                // and uses its own Id.
                if (!CloseEntryData(item))
                {
                    string key = item.DataEntity.GetDynamicObjectItemValue<long>("Id", 0).ToString();
                    if (item.DataEntity.Parent != null)
                    {
                        key = (item.DataEntity.Parent as DynamicObject).GetDynamicObjectItemValue<long>("Id", 0).ToString();
                    }
                    IsBillClosed[key] = false;
                }

                // The plug-in event fires for every row, whether or not it closed.
                var proxy = EngineContext.ServicePlugInProxy;
                if (proxy != null)
                {
                    AfterEntityWritebackEventArgs args = new AfterEntityWritebackEventArgs(item, EngineContext.Context, EngineContext.SourceBusinessInfo, EngineContext.SourceState, EngineContext.TargetState, EngineContext.StateTrackerSchema);
                    args.SourceEntitySet = SourceEntitySet;
                    proxy.FireAfterAutoCloseEntityWriteback(args);
                }
            }
        }
        /// <summary>
        /// 回写相关处理逻辑后处理
        /// </summary>
        /// <param name="dataEntities"></param>
        protected override void DoTaskLast(ExtendedDataEntity[] dataEntities)
        {
            //汇聚组织单据应直接关闭
            if (this.CurrSourceViewState.ViewStateType == ViewStateType.MergeOrgType)
                return;
            if (this.CloseField == null)
                return;
            foreach (var item in dataEntities)
            {
                bool isClosed = false;
                // A header missing from the map reads as open, because TryGetValue leaves isClosed
                // false.
                IsBillClosed.TryGetValue(item.DataEntity.GetDynamicObjectItemValue<long>("Id", 0).ToString(), out isClosed);
                char v = isClosed ? 'B' : 'A';
                item.DataEntity.SetDynamicObjectItemValue(this.CloseField.PropertyName, v);
                SetCloseUserDateValue(item.DataEntity, this.CloseField.Key, isClosed);
            }
        }

        /// <summary>
        /// 单据体关闭处理
        /// </summary>
        /// <param name="entityData"></param>
        private bool CloseEntryData(ExtendedDataEntity entityData)
        {
            bool isClosed = false;
            decimal ctrlValue = 0;
            decimal writebackValue = 0;
            decimal closeLowerLimitValue = 100;
            double precision = 10;
            // A row without a parent is a header and uses the header close field; other rows use
            // the entry close field.
            Field thisCloseField = entityData.DataEntity.Parent == null ? this.CloseField : this.EntryCloseField;
            bool isActiveRow = Convert.ToBoolean(entityData[IsAvailableData_PropertyKey]);
            // Rows that are not active keep their stored close state when a close field exists.
            // Their quantities are not recalculated.
            if (!isActiveRow && thisCloseField != null)
            {
                //当行为关闭行时，不进行计算,返回原值
                char beforeValue = entityData.DataEntity.GetDynamicObjectItemValue<char>(thisCloseField.PropertyName, 'A');
                // An inactive row returns its stored state, so a row already stored as 'B' does
                // not reopen its header.
                return (beforeValue == 'B');
            }
            var unitObj = entityData.DataEntity.GetDynamicObjectItemValue<DynamicObject>(this.UnitField);
            if (unitObj != null)
            {
                precision = unitObj.GetDynamicObjectItemValue<double>("Precision", 10);
                // Precision 0 falls back to 10, the same value used when there is no unit.
                // Example: precision 2 gives a tolerance of 0.01, and the default gives 1E-10.
                precision = precision == 0 ? 10 : precision;
            }
            decimal preVal = (decimal)Math.Pow(10, -precision);
            ctrlValue = entityData.DataEntity.GetDynamicObjectItemValue<decimal>(this.ControlField.PropertyName, 0);
            if (this.CloseLowerLimitField != null)
            {
                // The limit is a percentage taken from the row, defaulting to 100 when empty.
                closeLowerLimitValue = entityData.DataEntity.GetDynamicObjectItemValue<decimal>(this.CloseLowerLimitField.PropertyName, 100);
            }
            else
            {
                if (this.dctCloseLowerLimitConst.TryGetValue(this.CurrSourceViewState.StateKey, out var v))
                {
                    closeLowerLimitValue = v;
                }
            }
            // The written-back quantity comes from the entity's write-back property key rather
            // than from a field on the row object.
            writebackValue = Convert.ToDecimal(entityData[Writeback_PropertyKey]);
            // Example: control 200, limit 95, written back 189.995 and precision 2 give 200*95/100
            // = 190 and a difference of 0.005, which is at most 0.01, so the row closes. Written
            // back 185 gives a difference of 5, and the row stays open.
            var diffNum = ctrlValue * closeLowerLimitValue / 100 - writebackValue;
            isClosed = diffNum <= preVal;
            char curValue = isClosed ? 'B' : 'A';
            // Without a close field at this level nothing is stored, but the result is still
            // returned so it can reopen the header.
            if (thisCloseField != null)
            {
                entityData.DataEntity.SetDynamicObjectItemValue(thisCloseField.PropertyName, curValue);
                SetCloseUserDateValue(entityData.DataEntity, thisCloseField.Key, isClosed);
            }
            return isClosed;
        }

        /// <summary>
        /// Adds the close date and close user fields named on the field's 'B' status item, skipping
        /// an empty key or a missing item.
        /// </summary>
        private void AddCloseUserDateField(List<Field> lstFields, string fieldKey)
        {
            if (string.IsNullOrWhiteSpace(fieldKey))
                return;
            var item = GetCloseStatusItem(fieldKey);
            if (item == null)
                return;
            var dateField = GetCloseDateField(item);
            if (dateField != null)
                lstFields.Add(dateField);
            var uField = GetCloseUserField(item);
            if (uField != null)
                lstFields.Add(uField);
        }
        /// <summary>
        /// Closing stamps the server time and the current user. Reopening clears the date to null
        /// and the user id to 0.
        /// </summary>
        private void SetCloseUserDateValue(DynamicObject dataEntiry, string fieldKey, bool isColsed)
        {
            if (string.IsNullOrWhiteSpace(fieldKey))
                return;
            var item = GetCloseStatusItem(fieldKey);
            if (item == null)
                return;
            var dateField = GetCloseDateField(item);
            if (dateField != null)
            {
                if (isColsed)
                {
                    var service = ServiceHelper.GetService<ITimeService>();
                    dataEntiry.SetDynamicObjectItemValue(dateField.PropertyName, service.GetSystemDateTime(Context));
                }
                else
                {
                    dataEntiry.SetDynamicObjectItemValue(dateField.PropertyName, null);
                }
            }
            var uField = GetCloseUserField(item);
            if (uField != null)
            {
                long value = isColsed ? Context.UserId : 0;
                // The user is written through its reference id property, not through the user
                // object.
                uField.RefIDDynamicProperty.SetValue(dataEntiry, value);
            }
        }

        /// <summary>
        /// 获得关闭状态值
        /// </summary>
        /// <param name="fieldKey"></param>
        /// <returns></returns>
        private StatusItem GetCloseStatusItem(string fieldKey)
        {
            // Returns the status item whose value is 'B', or null when the field has none.
            BillStatusField sourceField = SourceBusinessInfo.GetField(fieldKey) as BillStatusField;
            StatusItem item = sourceField.StatusItems.Where(t => t.StatusValue == "B").FirstOrDefault();
            return item;
        }

        private DateTimeField GetCloseDateField(StatusItem item)
        {
            // Null is returned when the key is empty or the field is not a DateTimeField.
            if (!string.IsNullOrWhiteSpace(item.OperationDateKey))
                return SourceBusinessInfo.GetField(item.OperationDateKey) as DateTimeField;
            return null;
        }

        private UserField GetCloseUserField(StatusItem item)
        {
            // Null is returned when the key is empty or the field is not a UserField.
            if (!string.IsNullOrWhiteSpace(item.OperationerKey))
                return SourceBusinessInfo.GetField(item.OperationerKey) as UserField;
            return null;
        }
    }

}
