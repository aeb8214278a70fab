/*
 * Computes a date for each row of one target entity during a push and writes it into the target
 * date field. The first service parameter is a comma list of key=value pairs read by GetFieldDict.
 * These pairs name the source date, unit and number fields, the target field, a custom unit table
 * and optional offset settings. For each target row, GetValue fetches the three inputs, taken
 * either from the row itself or from the first row of another entity. The matching custom entry
 * then picks a calendar unit and factor for GetNewDateByUnit, and CalOffsetDate may shift the
 * result once more before it is stored.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    public class CalDateTime : AbstractPushBusinessService
    {
        public override bool RequestBatchProcess
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// CL means a setting is taken straight from the configuration text, while BL means it is
        /// read from a field whose key the configuration gives; CalOffsetDate falls back to CL when
        /// no type is given.
        /// </summary>
        private class CalDateTimeType
        {
            public const string CL = "CL";
            public const string BL = "BL";
        }

        public override void DoActionBatch(PushBusinessServiceArgs e)
        {
            // Only the first parameter is used; an empty parameter list or blank text ends the
            // service without changes.
            string[] param = e.FormBusinessService.GetParameters();
            if (param.Length <= 0) return;
            string config = param[0];

            if (string.IsNullOrWhiteSpace(config)) return;

            // FSourceDate, FDateUnitId, FDateValue, FTargetDate and FCustomData are read with the
            // indexer, so a missing key throws a KeyNotFoundException.
            Dictionary<string, string> dictField = GetFieldDict(config);
            //--每个字段在独立的实体上，需要单独获得数据
            //- -源日期
            Tuple<string, Field> SourceDateField = GetField(e.BusinessInfo, dictField["FSourceDate"]);
            // A field key that does not resolve ends the whole batch, not just one row.
            if (SourceDateField.Item2 == null) return;
            //--日期单位
            Tuple<string, Field> DateUnitIdField = GetField(e.BusinessInfo, dictField["FDateUnitId"]);
            if (DateUnitIdField.Item2 == null) return;
            //--日期数值
            Tuple<string, Field> DateValueField = GetField(e.BusinessInfo, dictField["FDateValue"]);
            if (DateValueField.Item2 == null) return;
            //目标日期仅允许在同一个实体上
            Field tField = e.BusinessInfo.GetField(dictField["FTargetDate"]);
            // The target key is used as a plain field key, unlike the dotted paths allowed for the
            // inputs, and every row of its entity is processed.
            if (tField == null) return;
            DynamicProperty tProp = tField.DynamicProperty;
            string tEntityKey = tField.Entity.Key;
            ExtendedDataEntity[] tEntityRows = e.DataEntitySet.FindByEntityKey(tEntityKey);
            if (tEntityRows == null || tEntityRows.Length < 1) return;


            foreach (ExtendedDataEntity row in tEntityRows)
            {
                //获取字段的日期值
                bool isSameEntity = StringUtils.EqualsIgnoreCase(SourceDateField.Item2.Entity.Key, tEntityKey);
                // Each input is read from the current row when its field lives on the target
                // entity; otherwise it comes from the first row of its own entity. A null, empty
                // or blank value skips the row and leaves its target untouched.
                object fldValue = GetValue(SourceDateField, e.DataEntitySet, row.DataEntity, isSameEntity);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fldValue)) continue;
                DateTime sourceDate = Convert.ToDateTime(fldValue);
                //计算量纲
                isSameEntity = StringUtils.EqualsIgnoreCase(DateUnitIdField.Item2.Entity.Key, tEntityKey);
                fldValue = GetValue(DateUnitIdField, e.DataEntitySet, row.DataEntity, isSameEntity);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fldValue)) continue;
                string unitKey = fldValue.ToString();
                //计算数量
                isSameEntity = StringUtils.EqualsIgnoreCase(DateValueField.Item2.Entity.Key, tEntityKey);
                fldValue = GetValue(DateValueField, e.DataEntitySet, row.DataEntity, isSameEntity);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fldValue)) continue;
                // Convert.ToInt32 rounds a numeric value and throws on text that is not an
                // integer.
                int value = Convert.ToInt32(fldValue);

                // If no custom entry matches unitKey, the source date is written unchanged, apart
                // from any offset.
                DateTime targetValue = sourceDate;
                string customData = dictField["FCustomData"];

                // FCustomData entries are separated by |, and each has colon-separated parts:
                // kind, unit key, date unit, factor and an optional fifth count. Every matching
                // entry recomputes from sourceDate, so the last match wins.
                string[] customDataList = customData.Split('|');
                foreach (string customDataDetail in customDataList)
                {
                    string[] customDataDetailList = customDataDetail.Split(':');
                    int unitQty = 1;
                    // unitQty is parsed whenever an entry has exactly five parts, even if that
                    // entry does not match.
                    if (customDataDetailList.Length == 5) unitQty = Convert.ToInt32(customDataDetailList[4]);
                    if (customDataDetailList.Length >= 2 && customDataDetailList[1] == unitKey)
                    {
                        // For kind C, the change is value × unitQty × factor in the entry's own
                        // date unit. For example, entry C:U1:D:7 with unitKey U1 and value 2 gives
                        // AddDays(14), and C:U1:M:1:3 with value 2 gives AddMonths(6).
                        if (customDataDetailList[0] == "C")  //常量，常量值+
                        {
                            targetValue = GetNewDateByUnit(sourceDate, customDataDetailList[2], value * unitQty, Convert.ToInt32(customDataDetailList[3]));
                        }
                        else //业务元数据，对应值+
                        {

                            // Any other kind uses unitKey itself as the date unit; for example,
                            // unitKey M with value 3 adds three months.
                            targetValue = GetNewDateByUnit(sourceDate, unitKey, value * unitQty, 1);
                        }
                    }
                }
                //计算偏移值
                targetValue = CalOffsetDate(e.DataEntitySet, e.BusinessInfo, row.DataEntity, dictField, targetValue, tEntityKey);
                // The offset is applied after the unit step, and the final value is written onto
                // the target row's property.
                tProp.SetValue(row.DataEntity, targetValue);


            }
        }

        /// <summary>
        /// 获取字段定义
        /// </summary>
        /// <param name="bInfo"></param>
        /// <param name="fieldKey"></param>
        /// <returns></returns>
        private Tuple<string, Field> GetField(BusinessInfo bInfo, string fieldKey)
        {
            // Only the part before the first dot names the field. The full dotted key is kept in
            // Item1 so GetValue can follow the rest, and Item2 is null when the field is unknown.
            string[] fieldKeys = fieldKey.Split('.');
            Field orgField = bInfo.GetField(fieldKeys[0]);
            return new Tuple<string, Field>(fieldKey, orgField);
        }
        /// <summary>
        /// 获取字段值
        /// </summary>
        /// <param name="keyField">第一个值获取数据，第二个字段类型，第三个entityKey</param>
        /// <param name="dataSet">dataEntitySet数据实体</param>
        /// <param name="tDynData">dataEntity</param>
        /// <param name="isSameEntity">是否在同实体</param>
        /// <returns></returns>
        private object GetValue(Tuple<string, Field> keyField, ExtendedDataEntitySet dataSet, DynamicObject tDynData, bool isSameEntity)
        {
            DynamicProperty dynP = keyField.Item2.DynamicProperty;
            //如果属于统一实体，则不做处理
            object outResult;
            if (isSameEntity)
            {
                outResult = dynP.GetValue(tDynData);
            }
            else
            {
                // For another entity, only its first row is used, whichever target row is being
                // processed.
                string tEntityKey = keyField.Item2.Entity.Key;
                ExtendedDataEntity[] tEntityRows = dataSet.FindByEntityKey(tEntityKey);
                if (tEntityRows == null || tEntityRows.Length == 0) return null;
                outResult = dynP.GetValue(tEntityRows[0].DataEntity);
            }
            //如果不是对象则返回
            string[] keys = keyField.Item1.Split('.');
            // The path length decides the read: one part returns the field value itself; two parts
            // read a property of the referenced object. Three parts read a property of the first
            // item of a collection property. An empty collection, a value that is not an object,
            // or a longer path yields null.
            if (keys.Length == 1)
            {
                return outResult;
            }
            DynamicObject t = outResult as DynamicObject;
            if (t == null) return null;
            if (keys.Length == 2)//对象
            {
                return t[keys[1]];
            }
            else if (keys.Length == 3) //基础资料对象
            {
                DynamicObjectCollection tC = t[keys[1]] as DynamicObjectCollection;
                if (tC != null && tC.Count > 0) return tC[0][keys[2]];
            }
            return null;
        }

        /// <summary>
        /// 将量纲转换为新的时间类型
        /// </summary>
        /// <param name="sourceDateTime"></param>
        /// <param name="DateUnit"></param>
        /// <param name="DateValue"></param>
        /// <param name="unitQty"></param>
        /// <returns></returns>
        private DateTime GetNewDateByUnit(DateTime sourceDateTime, string DateUnit, int DateValue, int unitQty)
        {
            // The two counts are multiplied first; for example, DateValue 2 and unitQty 7 give 14.
            DateValue = DateValue * unitQty;
            DateTime result = sourceDateTime;
            // Unit letters are case-sensitive: Y years, M months, D days, H hours, N minutes, S
            // seconds. Any other text, including null, adds days.
            switch (DateUnit)
            {
                case "Y"://年
                    result = sourceDateTime.AddYears(DateValue);
                    break;
                case "M":
                    result = sourceDateTime.AddMonths(DateValue);
                    break;
                case "D"://天
                    result = sourceDateTime.AddDays(DateValue);
                    break;
                case "H"://小时
                    result = sourceDateTime.AddHours(DateValue);
                    break;
                case "N":
                    result = sourceDateTime.AddMinutes(DateValue);
                    break;
                case "S":
                    result = sourceDateTime.AddSeconds(DateValue);
                    break;
                default:
                    result = sourceDateTime.AddDays(DateValue);
                    break;
            }
            return result;
        }

        private Dictionary<string, string> GetFieldDict(string param)
        {
            Dictionary<string, string> outInfo = new Dictionary<string, string>();
            // Pairs are split on commas and then on =. A pair with no = or with more than one = is
            // ignored, and a repeated key keeps its last value; keys are case-sensitive.
            string[] allParams = param.Split(',');
            foreach (string p in allParams)
            {
                string[] pD = p.Split('=');
                if (pD.Length == 2) outInfo[pD[0]] = pD[1];
            }
            return outInfo;
        }

        /// <summary>
        /// 处理时间偏移值
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="bInfo"></param>
        /// <param name="row"></param>
        /// <param name="dictField"></param>
        /// <param name="targetValue"></param>
        /// <param name="tEntityKey"></param>
        private DateTime CalOffsetDate(ExtendedDataEntitySet dataSet, BusinessInfo bInfo, DynamicObject row, Dictionary<string, string> dictField, DateTime targetValue, string tEntityKey)
        {
            // Without FIsUseOffset the date is returned unchanged. Convert.ToBoolean accepts only
            // true or false text, in any case, and throws otherwise.
            if (!dictField.ContainsKey("FIsUseOffset")) return targetValue;
            bool isUseOffset = Convert.ToBoolean(dictField["FIsUseOffset"]);
            if (isUseOffset)
            {
                string offsetUnit = null;
                int offsetValue = 0;
                // Both source types default to CL. A type other than CL or BL leaves the unit null
                // or the value 0, which skips the offset.
                string offsetDateUnitType = dictField.ContainsKey("FOffsetDateUnitType") ? dictField["FOffsetDateUnitType"] : CalDateTimeType.CL;
                string offsetValueType = dictField.ContainsKey("FOffsetValueType") ? dictField["FOffsetValueType"] : CalDateTimeType.CL;
                switch (offsetDateUnitType)
                {
                    case CalDateTimeType.CL:
                        offsetUnit = dictField.ContainsKey("FOffsetDateUnit") ? dictField["FOffsetDateUnit"] : null;
                        break;
                    case CalDateTimeType.BL:
                        {
                            // BL reads the unit from the field named by FOffsetDateUnit2, using
                            // the same same-entity rule and dotted path as the main inputs.
                            Tuple<string, Field> SourceDateField = GetField(bInfo, dictField["FOffsetDateUnit2"]);
                            bool isSameEntity = StringUtils.EqualsIgnoreCase(SourceDateField.Item2.Entity.Key, tEntityKey);
                            object fldValue = GetValue(SourceDateField, dataSet, row, isSameEntity);
                            offsetUnit = dictField.ContainsKey("FOffsetDateUnit2") ? ObjectUtils.Object2String(fldValue) : null;
                            break;
                        }
                }
                switch (offsetValueType)
                {
                    case CalDateTimeType.CL:
                        offsetValue = dictField.ContainsKey("FOffsetValue") ? Convert.ToInt32(dictField["FOffsetValue"]) : 0;
                        break;
                    case CalDateTimeType.BL:
                        {
                            Tuple<string, Field> SourceDateField = GetField(bInfo, dictField["FOffsetValue2"]);
                            bool isSameEntity = StringUtils.EqualsIgnoreCase(SourceDateField.Item2.Entity.Key, tEntityKey);
                            object fldValue = GetValue(SourceDateField, dataSet, row, isSameEntity);

                            // A field value that is not integer text gives an offset of 0.
                            if (dictField.ContainsKey("FOffsetValue2") && !Int32.TryParse(ObjectUtils.Object2String(fldValue), out offsetValue)) offsetValue = 0;
                            break;
                        }
                }
                // An offset is applied only with a non-blank unit and a non-zero value. A negative
                // value moves the date back; for example, unit D with -3 subtracts three days.
                if (!string.IsNullOrWhiteSpace(offsetUnit) && offsetValue != 0)
                    targetValue = GetNewDateByUnit(targetValue, offsetUnit, offsetValue, 1);
            }
            return targetValue;
        }
    }
}
