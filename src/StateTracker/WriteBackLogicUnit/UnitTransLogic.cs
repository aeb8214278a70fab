/*
 * Recomputes quantity fields on source bill rows during write-back from a key field's value,
 * converting units when needed. CustomReadFields builds the list of source fields to read and
 * records in WriteBackFields, per key (the tracker's write field and the current source view's
 * view and write-back fields), the quantity fields whose base quantity field is that key. DoTask
 * then handles each row. HandleUnitTransferLogic picks a key by operation type, and
 * WriteBackRefQtyField copies that key's value into each recorded quantity field, converting
 * units, then runs the field's update actions. CustomReadFields must run before DoTask, since
 * WriteBackFields is only created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Core.Convertible.BusinessService;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.StateTracker;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit
{
    public class UnitTransLogic : AbstractBillWritebackLogic
    {
        /// <summary>
        /// The source field the tracker writes back to; only when it is a QtyField is the base unit
        /// read and unit conversion considered.
        /// </summary>
        protected Field ControlField
        {
            get
            {
                return base.SourceBusinessInfo.GetField(base.SourceBillTrackerInfo.WriteFieldKey);
            }
        }

        /// <summary>
        /// 单位转换字段集合
        /// </summary>
        private Dictionary<string, List<Field>> WriteBackFields;

        public override Field[] CustomReadFields()
        {
            List<Field> fields = new List<Field>();
            // Recreated on each call, so keys from an earlier call do not carry over;
            // WriteBackRefQtyField calls ContainsKey on it and would throw if it were still null.
            this.WriteBackFields = new Dictionary<string, List<Field>>();
            // 计量关联字段 写行号
            this.AddQtyRefField(fields, base.SourceBillTrackerInfo.WriteFieldKey);

            // 执行源单视图的写行号
            if (this.CurrSourceViewState != null)
            {
                // 计量关联字段,查看行号
                this.AddQtyRefField(fields, this.CurrSourceViewState.ViewFieldKey);

                // 计量关联字段,写行号
                this.AddQtyRefField(fields, this.CurrSourceViewState.WriteBackFieldKey);
            }

            // 计量字段
            QtyField baseQty = this.ControlField as QtyField;
            // For a quantity control field, also read the field it is controlled by and, if set,
            // that field's own control field, so HandleUnitTransferLogic can read the base unit ID
            // from the row.
            if (baseQty != null)
            {
                Field qtyField = SourceBusinessInfo.GetField(baseQty.ControlFieldKey);
                if (qtyField != null)
                {
                    fields.Add(qtyField);
                    // 基本单位字段
                    if (!string.IsNullOrWhiteSpace(qtyField.ControlFieldKey))
                    {
                        fields.Add(SourceBusinessInfo.GetField(qtyField.ControlFieldKey));
                    }
                }
            }

            return fields.ToArray();
        }

        /// <summary>
        /// 增加计量关联字段到外部
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="key"></param>
        private void AddQtyRefField(List<Field> fields, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }
            List<Field> innerFields = new List<Field>();
            // A key seen again, for example when the view and write-back keys are equal, reuses
            // its list, and AddField keeps that list free of duplicates.
            if (this.WriteBackFields.ContainsKey(key))
            {
                innerFields = this.WriteBackFields[key];
            }
            else
            {
                this.WriteBackFields.Add(key, innerFields);
            }
            // Matches quantity fields whose base quantity key equals key, ignoring case; these are
            // the fields that get rewritten from the key field's value.
            var qtyRefs = from t in SourceBusinessInfo.GetFieldList()
                          where t is QtyField && StringUtils.EqualsIgnoreCase(((QtyField)t).BaseQtyFieldKey, key)
                          select t;
            // 查找计量字段关联的计量单位字段
            foreach (Field @field in qtyRefs)
            {
                AddField(fields, @field);
                // Only the matched quantity fields go into the per-key list; unit fields and
                // related quantities are added to the read list only.
                AddField(innerFields, @field);

                Field unitField = SourceBusinessInfo.GetField(@field.ControlFieldKey);
                // A match with no unit field found ends the loop, so later matches for this key
                // are neither read nor recorded.
                if (unitField == null)
                    break;
                // Reads the unit field plus every quantity field controlled by that unit.
                AddRelUnitQtyField(fields, unitField);

                // 单位转换时，待单位转换的字段计量单位字段
                Field unitsource = SourceBusinessInfo.GetField(@field.ControlFieldKey);
                if (unitsource == null)
                    break;
                AddField(fields, unitsource);
            }
        }

        /// <summary>
        /// 增加计量单位关联的计量字段
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="unitfield"></param>
        private void AddRelUnitQtyField(List<Field> fields, Field unitfield)
        {
            AddField(fields, unitfield);
            // Selects each quantity field whose control key equals this unit field's key, ignoring
            // case.
            var qtyRefs = from t in SourceBusinessInfo.GetFieldList()
                          where t is QtyField && StringUtils.EqualsIgnoreCase(((QtyField)t).ControlFieldKey, @unitfield.Key)
                          select t;
            foreach (Field @field in qtyRefs)
            {
                AddField(fields, @field);
            }
        }

        /// <summary>
        /// 处理单位转换逻辑
        /// </summary>
        /// <param name="dataEntity"></param>
        private void HandleUnitTransferLogic(ExtendedDataEntity dataEntity)
        {
            // Rows whose data could not be fetched are left unchanged.
            bool isAvailableData = Convert.ToBoolean(dataEntity[IsAvailableData_PropertyKey]);

            // 如果取数失败，不处理
            if (!isAvailableData)
            {
                return;
            }

            string sourceEntityKey = ControlField.EntityKey;
            // Its reference ID on the row is the base unit; sourceBaseUnitID stays 0 when the
            // control field is not a quantity.
            BaseDataField baseQtyField = (BaseDataField)SourceBusinessInfo.GetField(ControlField.ControlFieldKey);
            Entity sourceEntity = SourceBusinessInfo.GetEntity(sourceEntityKey);
            long sourceBaseUnitID = 0;
            if (ControlField is QtyField)
            {
                sourceBaseUnitID = baseQtyField.RefIDDynamicProperty.GetValue<long>(dataEntity.DataEntity);
            }

            // Audit and unaudit write from the view state's write-back key; every other operation
            // writes from its view key.
            switch (EngineContext.CurrWriteBackOpType)
            {
                case WriteBackOpType.Audit:
                case WriteBackOpType.UnAudit:
                    this.WriteBackRefQtyField(dataEntity, sourceBaseUnitID, base.CurrSourceViewState.WriteBackFieldKey);
                    break;
                default:
                    // 写行号
                    this.WriteBackRefQtyField(dataEntity, sourceBaseUnitID, base.CurrSourceViewState.ViewFieldKey);
                    break;
            }

        }

        /// <summary>
        /// 写行号，也包含写入和查看
        /// </summary>
        /// <param name="dataEntity"></param>
        private void WriteBackRefQtyField(ExtendedDataEntity dataEntity, long baseunitId, string key)
        {
            // A blank key, such as a view state with no write-back field, writes nothing.
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }
            Calculate service = new Calculate();
            DynamicObject dataObject = dataEntity.DataEntity;

            // Only keys recorded by CustomReadFields are handled; any other key writes nothing.
            if (this.WriteBackFields.ContainsKey(key))
            {
                Field field = SourceBusinessInfo.GetField(key);
                // Value of the key field on this row, 0 when it cannot be read.
                decimal curVal = OrmUtil.GetDynamicObjectItemValue<decimal>(dataObject, field.PropertyName, 0);
                List<Field> qtyRefs = this.WriteBackFields[key];
                foreach (Field qtyField in qtyRefs)
                {
                    BaseDataField unitQtyField = (BaseDataField)SourceBusinessInfo.GetField(qtyField.ControlFieldKey);
                    // May be null when the lookup fails or the field is not base data, which
                    // leaves orgunitId at 0.
                    BaseDataField unitField = SourceBusinessInfo.GetField(unitQtyField.ControlFieldKey) as BaseDataField;
                    decimal temp = curVal;
                    // 如果是计量修改了基本单位，就要重新进行单位转换
                    if (ControlField is QtyField)
                    {
                        long curunitId = unitQtyField.RefIDDynamicProperty.GetValue<long>(dataObject);
                        long orgunitId = 0;
                        if (unitField != null)
                        {
                            orgunitId = unitField.RefIDDynamicProperty.GetValue<long>(dataObject);
                        }
                        // Example: with base unit 10 and this quantity's unit 10, curVal is copied
                        // as is; with unit 20, curVal is converted from unit 10 to unit 20 by
                        // ConvertHelper, which also receives orgunitId.
                        if (baseunitId != curunitId)
                        {
                            temp = ConvertHelper.GetUnitTransQty(this.Context, orgunitId, baseunitId, curunitId, curVal);
                        }
                    }

                    // 写原来的字段的时候，不做再次单位转换
                    OrmUtil.SetDynamicObjectItemValue(dataObject, qtyField.PropertyName, temp);
                    // 执行服务填充
                    foreach (FormBusinessService updateAction in qtyField.UpdateActions)
                    {
                        FunctionManage functionLib;
                        // The function library is cached on the action, so it is loaded once per
                        // action and reused for later rows and fields.
                        if (!updateAction.TryGetCacheData<FunctionManage>("FunctionManage", out functionLib))
                        {
                            FunctionService functionService = new FunctionService();
                            functionLib = functionService.GetFunctionLib(base.Context);
                            updateAction.SetCacheData("FunctionManage", functionLib);
                        }
                        PushBusinessServiceArgs e = new PushBusinessServiceArgs(base.Context, base.SourceBusinessInfo, base.SourceEntitySet, qtyField.Entity, updateAction, functionLib);
                        // Only actions with ActionId 2 run, against this row; for the others the
                        // arguments are built and then dropped.
                        if (updateAction.ActionId == 2L)
                        {
                            e.DataEntity = dataEntity;
                            service.DoAction(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 增加字段
        /// </summary>
        /// <param name="field"></param>
        private void AddField(List<Field> fields, Field field)
        {
            // Keeps each field at most once per list, since the same field can be reached through
            // several keys or units.
            if (!fields.Contains(field))
            {
                fields.Add(field);
            }
        }

        /// <summary>
        /// Nothing to prepare before the per-row pass.
        /// </summary>
        protected override void DoTaskBefore(ExtendedDataEntity[] dataEntity)
        {
        }

        protected override void DoTask(ExtendedDataEntity[] entryData)
        {
            foreach (ExtendedDataEntity dataEntity in entryData)
            {
                this.HandleUnitTransferLogic(dataEntity);

                // The after-write-back plug-in event fires for each row after its quantities are
                // updated, and only when a plug-in proxy exists.
                IStateTrackerPlugInProxy service = EngineContext.ServicePlugInProxy;
                if (service != null)
                {
                    AfterEntityWritebackEventArgs e = new AfterEntityWritebackEventArgs(dataEntity, EngineContext.Context,
                        EngineContext.SourceBusinessInfo, EngineContext.SourceState, EngineContext.TargetState, EngineContext.StateTrackerSchema);
                    // Gives handlers the whole source entity set along with the current row.
                    e.SourceEntitySet = SourceEntitySet;
                    service.FireAfterUnitTransEntityWriteback(e);
                }
            }
        }

        /// <summary>
        /// Nothing to finish after all rows are handled.
        /// </summary>
        protected override void DoTaskLast(ExtendedDataEntity[] dataEntity)
        {
        }
    }
}
