/*
 * Decides whether a write-back row may update the source document's quantities, then copies the
 * committed base quantity into each quantity field that names it as its base, converting units
 * where they differ. CustomReadFields runs first: it builds _writeBackFields, keyed by the commit
 * field key and listing those dependent quantity fields, and asks for them and their unit and rate
 * fields to be read. DoTask then reads the commit field's unit, and WriteBackRefQtyField writes
 * each dependent quantity into BOSDynamicRow and logs the values. CanWriteBack gates the work,
 * refusing non-quantity commit fields and rows whose old and new values are both zero.
 */
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.BusinessFlow.WriteBackLogicUnit
{
    /// <summary>
    /// 按源单的数量控制类型
    /// </summary>
    internal class UnitTransLogic : AbstractBillWritebackLogic
    {
        #region 属性
        //需要获取对应的基本单位数量的字段
        private Dictionary<string, List<Field>> _writeBackFields;

        /// <summary>
        /// 单据控制类型
        /// </summary>
        protected override bool CanWriteBack
        {
            get
            {
                // Starts from the base verdict; the checks below can only turn it to false, and
                // they log their reason even when the base already refused.
                bool canWriteBack = base.CanWriteBack;
                // A commit field that is not a QtyField ends the check at once, whatever the base
                // returned.
                if (this.SourceCommitField is QtyField == false)
                {
                    canWriteBack = false;
                    string msg = "非数量字段";
                    EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row,
                        WBMsgType.unitTransControl, msg, this.SourceRow);
                    return canWriteBack;
                }

                // CVal is parsed through its string form; a null or unparsable value leaves oldVal
                // at 0.
                decimal oldVal = 0;
                if (this.WriteBackRow.CVal != null)
                    Decimal.TryParse(this.WriteBackRow.CVal.ToString(), out oldVal);
                    
                // The row is skipped only when both values are zero, e.g. Val 0 with CVal "5"
                // still passes this check.
                if (this.SourceRow.Val == 0 && oldVal == 0)
                {
                    string msg = "数值未改变";
                    EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row, WBMsgType.unitTransControl, msg, this.SourceRow);
                    canWriteBack = false;
                }
                return canWriteBack;
            }
        }



        #endregion 属性

        #region 公共方法
        /// <summary>
        /// 自定义要查询的字段
        /// </summary>
        /// <returns></returns>
        public override List<string> CustomReadFields()
        {
            // Source fields to read on top of the base set; entries may be null and are filtered
            // out when keys are collected.
            List<Field> fields = new List<Field>();
            // 数量转换字段关联字段
            this._writeBackFields = new Dictionary<string, List<Field>>();
            // Rebuilding the map on each call means it holds only the current commit key; this
            // must happen before DoTask, because WriteBackRefQtyField looks that key up here.
            this.AddQtyRefField(fields, this.Rule.SourceCommitFieldKey);

            if (this.SourceCommitField is QtyField)
            {
                // The commit quantity's unit field, and that unit's own control field holding the
                // conversion rate, are read because HandleUnitTransferLogic and the conversion
                // need their values on the row.
                Field unitfield = this.SourceBusinessInfo.GetField(this.SourceCommitField.ControlFieldKey);
                if (unitfield != null)
                {
                    fields.Add(unitfield);        // 单位
                    if (!String.IsNullOrWhiteSpace(unitfield.ControlFieldKey))
                    {
                        // 源单折算比例
                        fields.Add(this.SourceBusinessInfo.GetField(unitfield.ControlFieldKey));
                    }
                }
            }


            List<String> writeBackFields = new List<string>();
            // Base fields come first, then the keys gathered above, skipping nulls such as a rate
            // field lookup that found nothing.
            writeBackFields.AddRange(base.CustomReadFields());
            foreach (Field field in fields)
            {
                if (field != null)
                    writeBackFields.Add(field.Key);
            }

            return writeBackFields;
        }


        #endregion 公共方法

        #region 处理

        protected override void DoTaskBefore()
        {
        }

        /// <summary>
        /// 单位转换功能 "按源单的数量控制类型"
        /// </summary>
        protected override void DoTask()
        {
            // All writing happens here; DoTaskBefore and DoTaskLast do nothing.
            HandleUnitTransferLogic();

            var proxy = EngineContext.ServicePlugInProxy;
        }

        protected override void DoTaskLast()
        {
        }
        #endregion 处理

        #region 数量换算

        // 定义数量类型的字段，且字段关联的物料及属性的
        private void AddQtyRefField(List<Field> fields, String baseQtyFieldKey)
        {
            // A blank key maps to nothing, and the dictionary gets no entry for it.
            if (String.IsNullOrWhiteSpace(baseQtyFieldKey))
                return;

            // plusFields is the same list instance stored in the dictionary, so AddField on it
            // below updates the map entry directly.
            List<Field> plusFields = new List<Field>();
            if (this._writeBackFields.ContainsKey(baseQtyFieldKey))
            {
                plusFields = this._writeBackFields[baseQtyFieldKey];
            }
            else
            {
                this._writeBackFields.Add(baseQtyFieldKey, plusFields);
            }

            // Matches the base key case-insensitively; e.g. two quantity fields that both declare
            // this key as their base both land in the map entry.
            IEnumerable<Field> qtyFields = this.SourceBusinessInfo.GetFieldList().Where(p => p is QtyField && StringUtils.EqualsIgnoreCase(baseQtyFieldKey, ((QtyField)p).BaseQtyFieldKey));

            foreach (Field qtyField in qtyFields)
            {
                // The quantity field goes into both lists, but its unit and rate fields only into
                // the read list, so the map entry holds quantity fields alone.
                AddField(fields, qtyField);
                AddField(plusFields, qtyField);

                Field unitField = SourceBusinessInfo.GetField(qtyField.ControlFieldKey);      // 单位
                // A quantity field with no unit field, or a unit with no rate field, skips only
                // the remaining related fields of that quantity field; the scan goes on.
                if (unitField == null)
                    continue;
                AddField(fields, unitField);


                Field unitRateField = SourceBusinessInfo.GetField(unitField.ControlFieldKey);     // 单位对应折算率
                if (unitRateField == null)
                    continue;
                AddField(fields, unitRateField);
            }
        }

        /// <summary>
        /// Adds a unit field plus every quantity field whose ControlFieldKey names that unit
        /// (case-insensitive), without duplicates.
        /// </summary>
        private void AddRelUnitQtyField(List<Field> fields, Field unitfield)
        {
            AddField(fields, unitfield);
            IEnumerable<Field> relQtyFields = this.SourceBusinessInfo.GetFieldList().Where(t => t is QtyField && ((Field)((QtyField)t)).ControlFieldKey.EqualsIgnoreCase(unitfield.Key));
            foreach (Field fd in relQtyFields)
                AddField(fields, fd);
        }

        //处理单位换算
        private void HandleUnitTransferLogic()
        {
            if (this.SourceCommitField is QtyField)
            {
                // The commit quantity's ControlFieldKey names its unit field; a missing unit field
                // is a configuration error and stops the write-back with a validation exception.
                BaseDataField unitfield = (BaseDataField)this.SourceBusinessInfo.GetField(this.SourceCommitField.ControlFieldKey); //单位
                if (unitfield == null)
                {
                    throw new KDExceptionValidate("", ResManager.LoadKDString("源单数量字段未关联单位", "002002030007696", SubSystemType.BOS), string.Format(ResManager.LoadKDString("数量字段[{0}]未配置关联单位，请正确配置！", "002002030007699", SubSystemType.BOS), this.SourceCommitField.FieldName));
                }

                long baseunitId = 0;
                // The unit id on the source row is the unit of the committed quantity and the
                // starting unit for every conversion below.
                baseunitId = Convert.ToInt64(base.BOSDynamicRow.GetFieldSimpleValue(unitfield.Key));

                // 都是传递的基本单位数量
                this.WriteBackRefQtyField(baseunitId, this.Rule.SourceCommitFieldKey);
            }
        }

        /// <summary>
        /// 转换数量，并写入
        /// </summary>
        private void WriteBackRefQtyField(Int64 baseunitId, String baseQtyFieldKey)
        {
            // A blank key leaves every field untouched and logs nothing.
            if (String.IsNullOrWhiteSpace(baseQtyFieldKey))
                return;

            // 折算数量处理
            var doEntity = this._entityDataEntity;

            // 字段对应写入的字段
            if (this._writeBackFields.ContainsKey(baseQtyFieldKey))
            {
                // Reached only when CustomReadFields created an entry for this key; without one
                // nothing is written or logged.
                Field item = SourceBusinessInfo.GetField(baseQtyFieldKey);
                // The committed quantity, which every dependent field either receives as is or is
                // converted from.
                decimal baseqty = Convert.ToDecimal(base.BOSDynamicRow.GetFieldValue(item.Key));

                List<Field> fields = this._writeBackFields[baseQtyFieldKey];
                StringBuilder sb = new StringBuilder();
                foreach (Field field in fields)
                {
                    // Unlike the read phase, which skipped a quantity field without a unit, here a
                    // missing unit field throws and aborts the whole row.
                    var refUnitField = SourceBusinessInfo.GetField(field.ControlFieldKey) as BaseDataField;    // 在业务对象上存在
                    if (refUnitField == null)
                    {
                        String msg = String.Format(ResManager.LoadKDString("数量字段[key:{0},name:{1}]未配置关联单位，请正确配置!", "002002030032581", SubSystemType.BOS), field.Key, field.Name);
                        throw new KDException("", msg);
                    }
                    // The unit field's control field holds the conversion rate; if absent,
                    // factorUnitId stays 0 below.
                    var factorUnitField = SourceBusinessInfo.GetField(refUnitField.ControlFieldKey) as BaseDataField;  // 折算率字段
                    // 默认基本单位数量
                    decimal refQty = baseqty;

                    // 计算关联其他基本单位
                    // 被指向的字段是数量类型
                    if (item is QtyField)
                    {
                        Int64 destUnitId = Convert.ToInt64(base.BOSDynamicRow.GetFieldSimpleValue(refUnitField.Key));   // 被指向单位
                        // Equal unit ids leave refQty equal to baseqty, e.g. base unit 7 and
                        // destination unit 7 copy 10 as 10; differing ids go through
                        // ConvertHelper.GetUnitTransQty with the id read from the rate field, both
                        // unit ids and the base quantity.
                        Int64 factorUnitId = 0;                                                         // 折算率单位
                        if (factorUnitField != null)
                            factorUnitId = Convert.ToInt64(base.BOSDynamicRow.GetFieldSimpleValue(factorUnitField.Key));

                        // 不是同一单位，需要计算
                        if (baseunitId != destUnitId)
                        {
                            // 计算折算数量
                            refQty = ConvertHelper.GetUnitTransQty(this.Context, factorUnitId, baseunitId, destUnitId, baseqty);
                        }
                    }

                    // 将最后计算结果写到源单
                    base.BOSDynamicRow.SetFieldValue(field.Key, refQty);
                    // Collects name:quantity text so each row produces a single log entry.
                    sb.Append(String.Format("{0}:{1}", field.Name, refQty));
                }
                // An empty builder means the map entry held no quantity fields, which is logged
                // under the control message type instead.
                if (sb.Length > 0)
                    EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row, WBMsgType.unitTransLogic, sb.ToString(), this.SourceRow);
                else
                {
                    string msg = "没有换算的字段";
                    EngineContext.WBLogHelper.AddWBRowInfo(this.WriteBackRow.Id, this.WriteBackRow.Row, WBMsgType.unitTransControl, msg, this.SourceRow);
                }
            }
        }

        //加字段
        private void AddField(List<Field> fields, Field field)
        {
            // Keeps a field from being listed or written twice when several lookups reach it; the
            // check uses the Field type's own equality.
            if (!fields.Contains(field))
            {
                fields.Add(field);
            }
        }

        #endregion 数量换算





    }
}
