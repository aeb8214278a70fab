/*
 * Turns one field of a DynamicObject into display values in a DataRow for the import/export table.
 * FillRowData is the entry point: after the view-right and template checks it picks a Set…RowValue
 * helper by the field's metadata type. Each helper writes the field.Key column plus any companion
 * columns named through InputOutputHelper, such as Name, Text, Tag, per-locale or flex sub-field
 * columns. The ref index is a column cursor shared with the caller, and helpers move it past the
 * extra columns their field type occupies. The code reads the class state _noViewFieldList,
 * _businessInfo, langs and isForImport.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.App.Core.InputOutput
{
    /// <summary>
    /// 提供导入导出相关的业务实现
    /// </summary>
    public partial class InputOutputLib : IInOutDataService
    {
        /// <summary>
        /// Writes the row value(s) for one field of one record. The type checks below run in order
        /// and the first match wins, so a field that satisfies several of these types is handled by
        /// the earliest branch. Only the multi-column helpers change index; single-column branches
        /// leave it as it is.
        /// </summary>
        private void FillRowData(DataRow row, Field field, DynamicObject obj, bool isControl, string pkValue, ref int index)
        {
            // The right is looked up per field and per record key, so one record can be visible
            // while another is not.
            bool hasViewRight = InputOutputHelper.hasViewRight(_noViewFieldList, field, pkValue);

            // 字段下面的所有子字段没有查看权限的后面全部清空
            if (!hasViewRight)
            {
                // Without view rights, the field is blanked only for controlled exports; otherwise
                // it still falls through to the normal value handling below.
                if (isControl)
                {
                    this.SetNoViewRowValue(row, field, ref index);
                    return;
                }
            }

            // A field for which IsExportFieldTemplateControl returns false is also handed to
            // SetNoViewRowValue, even when the user may view it.
            if (!field.IsExportFieldTemplateControl())
            {
                SetNoViewRowValue(row, field, ref index);
                return;
            }


            //----如果字段的类型是多语文本，则进行单独的处理
            if (isForImport && (field is MultiLangTextField))
            {
                // Multilingual text gets one column per language only on import; on export,
                // control continues and the field reaches a later branch.
                this.SetMultiLangTextRowValue(row, field, obj, ref index);
                return;
            }

            if (field is MulBaseDataField)
            {
                this.SetMulBaseDataRowValue(row, field, obj, ref index);
                return;
            }

            if (field is LargeTextField)
            {
                this.SetLargeTextRowValue(row, field, obj, ref index);
                return;
            }

            if (field is MulAssistantField)
            {
                this.SetMulAssistantRowValue(row, field, obj, ref index);
                return;
            }

            // This general base data check comes after the multi-select, large text and
            // multi-select assistant checks, so those types are not routed here if they also
            // match.
            if (field is Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField)
            {
                this.SetBaseDataRowValue(row, field, obj, ref index);
                return;
            }

            if (field is BasePropertyField)
            {
                this.SetBasePropertyRowValue(row, field, obj, ref index);
                return;
            }

            if (field is RelatedFlexGroupField)
            {
                this.SetFlexRowValue(row, field, obj, ref index);
                return;
            }

            if (field is Kingdee.BOS.Core.Metadata.FieldElement.ItemClassTypeField)
            {
                var itemClassTypeField = field as Kingdee.BOS.Core.Metadata.FieldElement.ItemClassTypeField;

                // The stored value is a FormId, and it is matched case-insensitively against the
                // lookup list. If nothing matches, FirstOrDefault yields null and the cell gets
                // null.
                string itemValue = Convert.ToString(obj[field.PropertyName]);
                string typeName = itemClassTypeField.LookUpObjectList.Where(p => p.FormId.EqualsIgnoreCase(itemValue)).Select(p => p.Name).FirstOrDefault();

                row[field.Key] = typeName;
                return;
            }

            if (field is Kingdee.BOS.Core.Metadata.FieldElement.MulComboField)
            {
                var combo = field as Kingdee.BOS.Core.Metadata.FieldElement.MulComboField;
                var value = obj[field.PropertyName];
                row[field.Key] = combo.GetMulEnumItemName(value);
                return;
            }

            if (field is Kingdee.BOS.Core.Metadata.FieldElement.BillStatusField)
            {
                BillStatusField statusField = field as BillStatusField;
                object statusObj = obj[field.PropertyName];
                row[field.Key] = statusField.GetStatusName(statusObj);
                return;
            }

            // An editable combo whose stored value has no enum item keeps the raw value, so
            // free-typed entries survive. A non-editable combo with no match gets the empty or
            // null name instead.
            if (field is Kingdee.BOS.Core.Metadata.FieldElement.ComboField)
            {
                var combo = field as Kingdee.BOS.Core.Metadata.FieldElement.ComboField;
                var value = obj[field.PropertyName];
                var enumName = combo.GetEnumItemName(value);
                if (string.IsNullOrEmpty(enumName) && combo.IsCanEdit)
                {
                    row[field.Key] = value;
                }
                else
                {

                    row[field.Key] = enumName;
                }
                return;
            }

            if (field is Kingdee.BOS.Core.Metadata.FieldElement.DecimalField)
            {
                // Convert.ToDecimal turns a null property into 0, so a missing value follows the
                // zero rule below.
                decimal value = Convert.ToDecimal(obj[field.PropertyName]);
                //为空的处理规则：为空并且主文件不显示 为空并且显示0  为0显示0
                if (value == 0 && (field as Kingdee.BOS.Core.Metadata.FieldElement.DecimalField).ZeroShow != 0)
                {
                    // The "#.##########" format prints zero as an empty string, so this branch is
                    // the only way a zero shows as "0". For example, 0 with ZeroShow 0 gives "",
                    // while 12.5 gives "12.5", with at most ten decimals.
                    row[field.Key] = "0";
                }
                else
                {
                    row[field.Key] = value.ToString("#.##########");
                }

                // Masking overrides the formatted text and is given the raw property value, not
                // the string built above. Unlike the other branches, this one does not return, but
                // nothing follows it.
                if (field.IsNeedMk(CvpMkShowType.LanguageMk) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.CvpMkTypeId))
                {
                    row[field.Key] = GetMskValue(obj[field.PropertyName], field.CvpMkTypeId);
                }
            }
            else if (field is DateField)
            {
                SetDateRowValue(row, field, obj);
                return;
            }
            else if (field is DateTimeField)
            {
                this.SetDateTimeRowValue(row, field, obj);
                return;
            }
            else if (field is TimeField)
            {
                this.SetTimeRowValue(row, field, obj);
                return;
            }
            else
            {
                // Only plain text fields are masked here; every other unmatched type is copied
                // through as the raw property value.
                var cvpMkTypeId = field.IsNeedMk(CvpMkShowType.LanguageMk) ? field.CvpMkTypeId : null;
                if (field is TextField && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(cvpMkTypeId))
                {
                    row[field.Key] = GetMskValue(obj[field.PropertyName], cvpMkTypeId);
                }
                else
                {
                    row[field.Key] = obj[field.PropertyName];
                }
            }
        }


        /// <summary>
        /// Writes the text itself plus a Tag companion column. The tag is stored as UTF-8 bytes
        /// under the property name suffixed with "_Tag". When that property is null, the Tag column
        /// gets an empty string. The returned index is the same value left in the ref parameter.
        /// </summary>
        private int SetLargeTextRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            string tag = string.Empty;
            string colName = InputOutputHelper.GetColumnName(field, "Tag");
            row[field.Key] = obj[field.PropertyName];
            if (obj[field.PropertyName + "_Tag"] != null)
            {
                Byte[] bsRT = obj[field.PropertyName + "_Tag"] as Byte[];
                tag = Kingdee.BOS.Util.Extentions.GetUtf8String(bsRT);
            }
            row[colName] = tag;
            // Advances past the Tag column, which is the one extra column this type occupies.
            index++;
            return index;
        }
        /// <summary>
        /// Spreads a flexible-field group over one or two columns per sub-field. Base data
        /// sub-fields take a number column and a Name column; other sub-fields take one column
        /// named key#subKey, for example "FAux#FColor". A null group object blanks all these
        /// columns.
        /// </summary>
        private void SetFlexRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            RelatedFlexGroupField flexField = field as RelatedFlexGroupField;
            BusinessInfo flexInfo = flexField.RelateFlexBusinessInfo;
            DynamicObject flexObj = field.DynamicProperty.GetValue(obj) as DynamicObject;
            if (flexInfo == null)
            {
                // Missing flex metadata is treated as a configuration error rather than left as
                // empty columns.
                throw new Exception(ResManager.LoadKDString("找不到弹性域对应的元数据", "002002030001879", SubSystemType.BOS));
            }

            foreach (Field flexSubField in flexInfo.GetFieldList())
            {
                // FOpCode is skipped entirely: it gets no column and does not move index.
                if (flexSubField.Key.EqualsIgnoreCase("FOpCode"))
                    continue;

                if (flexSubField is BaseDataField)
                {
                    if (flexObj == null)
                    {
                        row[InputOutputHelper.GetFlexColumnName(field, flexSubField)] = "";
                        row[InputOutputHelper.GetFlexColumnName(field, flexSubField, "Name")] = "";
                    }
                    else
                    {
                        var data = flexSubField as BaseDataField;
                        DynamicObject subFlexObj = data.DynamicProperty.GetValue(flexObj) as DynamicObject;
                        // If the group exists but this sub-field references nothing, both columns
                        // keep whatever the row already held.
                        if (subFlexObj != null)
                        {
                            row[InputOutputHelper.GetFlexColumnName(field, flexSubField)] = subFlexObj[data.NumberProperty.PropertyName];
                            row[InputOutputHelper.GetFlexColumnName(field, flexSubField, "Name")] = subFlexObj[data.NameProperty.PropertyName];
                        }
                    }

                    index += 2;
                }
                else
                {
                    if (flexObj == null)
                    {
                        row[string.Format("{0}#{1}", field.Key, flexSubField.Key)] = "";
                    }
                    else
                    {
                        row[string.Format("{0}#{1}", field.Key, flexSubField.Key)] = flexSubField.DynamicProperty.GetValue(flexObj);
                    }

                    index++;
                }
            }

            // The total above counts every column, and subtracting one leaves the first column to
            // the caller. For example, two base data sub-fields plus one other give 2+2+1 = 5
            // columns, so index grows by 4.
            index--;
        }
        /// <summary>
        /// Writes the referenced record's number into the key column and its name into a Name
        /// column. Lot and base-data-text fields replace the Name column with a Text column. In
        /// every path the method reserves one extra column by incrementing index once.
        /// </summary>
        private void SetBaseDataRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField data = field as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField;

            // Metadata with neither a number nor a name property still produces both columns,
            // filled with empty strings.
            if (data.NumberProperty == null && data.NameProperty == null)
            {
                row[field.Key] = string.Empty;
                row[InputOutputHelper.GetColumnName(field, "Name")] = string.Empty;
                index++;
                return;
            }

            string strCode = string.Empty;
            string strName = string.Empty;

            DynamicProperty dynProperty;
            // Using TryGetValue avoids an indexer failure when this record's type lacks the
            // property; in that case nothing is written, but index still advances.
            obj.DynamicObjectType.Properties.TryGetValue(field.PropertyName, out dynProperty);
            if (dynProperty != null)
            {
                DynamicObject subObj = (DynamicObject)obj[field.PropertyName];
                if (subObj != null)
                {
                    if (data.NumberProperty != null && subObj[data.NumberProperty.PropertyName] != null)
                    {
                        strCode = subObj[data.NumberProperty.PropertyName].ToString();
                    }

                    // The code is written whenever a referenced record exists. An empty string is
                    // used when the number is null or the NumberProperty is not configured.
                    row[field.Key] = strCode;

                    // Lot and base-data-text fields have no Name column, so writing one here would
                    // target a column that their layout does not include.
                    if (!(field is Kingdee.BOS.Core.Metadata.FieldElement.LotField || field is BaseDataTextField))
                    {
                        if (data.NameProperty != null && subObj[data.NameProperty.PropertyName] != null)
                        {
                            strName = subObj[(field as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField).NameProperty.PropertyName].ToString();
                        }

                        row[InputOutputHelper.GetColumnName(field, "Name")] = strName;
                    }
                }

                // The free text linked to a lot or base-data-text field is read from the parent
                // record. It is written even when no referenced record is set.
                if (field is LotField)
                {
                    // 关联批号字段
                    var lotTxt = Convert.ToString(((LotField)field).TextDynamicProperty.GetValue(obj));
                    row[InputOutputHelper.GetColumnName(field, "Text")] = lotTxt;
                }
                else if (field is BaseDataTextField)
                {
                    // 关联文本
                    var txt = Convert.ToString(((BaseDataTextField)field).TextDynamicProperty.GetValue(obj));
                    row[InputOutputHelper.GetColumnName(field, "Text")] = txt;
                }
            }

            index++;
        }
        /// <summary>
        /// Shows a property of the base data record selected in this field's control field. The
        /// control field is resolved from _businessInfo by ControlFieldKey. Any missing link
        /// returns without writing, and index never changes because this type has a single column.
        /// </summary>
        private void SetBasePropertyRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            BasePropertyField basePropertyField = field as BasePropertyField;
            if (basePropertyField.SourceField == null)
            {
                return;
            }
            string controlFieldKey = basePropertyField.ControlFieldKey;
            DynamicObject controlObj = null;
            Kingdee.BOS.Core.Metadata.FieldElement.Field controlField = this._businessInfo.GetField(controlFieldKey) as Kingdee.BOS.Core.Metadata.FieldElement.Field;
            if (controlField != null && obj.DynamicObjectType.Properties.Contains(controlField.PropertyName))
            {
                controlObj = (obj[controlField.PropertyName] as DynamicObject);
            }
            if (controlObj == null)
            {
                return;
            }
            // There are two cases: the source property sits directly on the referenced record, or
            // it lives in a SubHeadEntity entry collection on that record.
            if (controlObj.DynamicObjectType.Properties.Contains(basePropertyField.SourceField.PropertyName))
            {
                object sourceObj = controlObj[basePropertyField.SourceField.PropertyName];
                if (sourceObj == null)
                {
                    return;
                }
                BaseDataField controlBaseField = (BaseDataField)basePropertyField.ControlField;
                row[field.Key] = controlBaseField.GetRefPropertyValue(controlObj, basePropertyField.SrcDisplayFieldName);
                // When the source value is itself a record with a Name property, a non-null name
                // replaces the value from GetRefPropertyValue.
                if (sourceObj is DynamicObject && ((DynamicObject)sourceObj).DynamicObjectType.Properties.Contains("Name"))
                {
                    object nameObj = ((DynamicObject)sourceObj)["Name"];
                    if (nameObj != null)
                    {
                        row[field.Key] = nameObj.ToString();
                    }
                }
            }
            else if (basePropertyField.SourceField.Entity is SubHeadEntity && controlObj.DynamicObjectType.Properties.Contains(basePropertyField.SourceField.Entity.EntryName))
            {
                DynamicObjectCollection entryDataEntities = controlObj[basePropertyField.SourceField.Entity.EntryName] as DynamicObjectCollection;
                // Only the first entry row is checked for the property. An empty or null
                // collection leaves the column unwritten.
                if (entryDataEntities != null && entryDataEntities.Count > 0 && entryDataEntities[0].DynamicObjectType.Properties.Contains(basePropertyField.SourceField.PropertyName))
                {
                    BaseDataField controlBaseField = (BaseDataField)basePropertyField.ControlField;
                    row[field.Key] = controlBaseField.GetRefPropertyValue(controlObj, basePropertyField.SrcDisplayFieldName);
                }
            }
        }

        /// <summary>
        /// Writes one column per language in langs, named by locale ID. A language whose column is
        /// not in the table is skipped, and masking is applied per language value.
        /// </summary>
        private void SetMultiLangTextRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            LocaleValue lv = (LocaleValue)obj[field.PropertyName];

            foreach (LanguageInfo info in langs)
            {

                var columnName = InputOutputHelper.GetColumnName(field, info.LocaleId.ToString());
                if (row.Table.Columns.Contains(columnName))
                {
                    if (field.IsNeedMk(CvpMkShowType.LanguageMk) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.CvpMkTypeId))
                    {
                        row[columnName] = GetMskValue(lv[info.LocaleId], field.CvpMkTypeId);
                    }
                    else
                    {
                        row[columnName] = lv[info.LocaleId];
                    }
                }
            }

            // The cursor moves by the language count minus one, however many columns actually
            // existed. For example, three languages give +2.
            index += langs.Count - 1;
        }

        /// <summary>
        /// Joins the numbers and the names of every referenced record into two comma-separated
        /// columns. Each sub-row holds its reference through the field's DynamicProperty.
        /// </summary>
        private void SetMulBaseDataRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            Kingdee.BOS.Core.Metadata.FieldElement.MulBaseDataField data = field as Kingdee.BOS.Core.Metadata.FieldElement.MulBaseDataField;

            if (data.NumberProperty == null && data.NameProperty == null)
            {
                // Unlike single base data, which blanks its columns in this case, a multi-select
                // field with neither property configured aborts the export.
                throw new KDBusinessException("??????", string.Format(ResManager.LoadKDString("基础资料字段{0}的编码属性和名称属性不能都为空！", "002002030011335", SubSystemType.BOS), field.Name));
            }

            StringBuilder strCode = new StringBuilder();
            StringBuilder strName = new StringBuilder();

            DynamicProperty dynProperty;
            obj.DynamicObjectType.Properties.TryGetValue(field.PropertyName, out dynProperty);
            if (dynProperty != null)
            {
                DynamicObjectCollection subObjs = obj[field.PropertyName] as DynamicObjectCollection;
                if (subObjs != null)
                {
                    foreach (DynamicObject subObj in subObjs)
                    {
                        var val = data.DynamicProperty.GetValue(subObj) as DynamicObject;
                        if (val != null)
                        {
                            object code = null;
                            object name = null;
                            if (data.NumberProperty != null)
                            {
                                code = val[data.NumberProperty.PropertyName]; //获取关联字段编码值
                            }

                            if (data.NameProperty != null)
                            {
                                name = val[data.NameProperty.PropertyName]; //获取关联字段名称值
                            }

                            // Nulls are left out of each list independently, so the two lists can
                            // differ in length. For example, A01/Red and A02/(null name) give
                            // "A01,A02" and "Red".
                            if (code != null)
                            {

                                strCode.Append(code.ToString()).Append(",");
                            }

                            if (name != null)
                            {

                                strName.Append(name.ToString()).Append(",");
                            }
                        }

                    }

                    // Drops the trailing comma left by the last Append. The guard keeps an empty
                    // list as an empty string.
                    if (strCode.Length > 0)
                    {
                        strCode.Remove(strCode.Length - 1, 1);
                    }

                    if (strName.Length > 0)
                    {
                        strName.Remove(strName.Length - 1, 1);
                    }

                    row[field.Key] = strCode.ToString();
                    row[InputOutputHelper.GetColumnName(field, "Name")] = strName.ToString();

                }
            }

            // One extra column is reserved for Name even when the property or collection was
            // missing and nothing was written.
            index++;
        }

        /// <summary>
        /// Same joining as SetMulBaseDataRowValue, applied to multi-select assistant data:
        /// comma-joined numbers go to the key column and comma-joined names go to the Name column.
        /// </summary>
        private void SetMulAssistantRowValue(DataRow row, Field field, DynamicObject obj, ref int index)
        {
            Kingdee.BOS.Core.Metadata.FieldElement.MulAssistantField data = field as Kingdee.BOS.Core.Metadata.FieldElement.MulAssistantField;

            if (data.NumberProperty == null && data.NameProperty == null)
            {
                // Having neither a number nor a name property aborts with a business exception
                // naming the field.
                throw new KDBusinessException("??????", string.Format(ResManager.LoadKDString("多选辅助资料字段{0}的编码属性和名称属性不能都为空！", "002002030027625", SubSystemType.BOS), field.Name));
            }

            StringBuilder strCode = new StringBuilder();
            StringBuilder strName = new StringBuilder();

            DynamicProperty dynProperty;
            obj.DynamicObjectType.Properties.TryGetValue(field.PropertyName, out dynProperty);
            if (dynProperty != null)
            {
                DynamicObjectCollection subObjs = obj[field.PropertyName] as DynamicObjectCollection;
                if (subObjs != null)
                {
                    foreach (DynamicObject subObj in subObjs)
                    {
                        var val = data.DynamicProperty.GetValue(subObj) as DynamicObject;
                        if (val != null)
                        {
                            object code = null;
                            object name = null;
                            if (data.NumberProperty != null)
                            {
                                code = val[data.NumberProperty.PropertyName]; //获取关联字段编码值
                            }

                            if (data.NameProperty != null)
                            {
                                name = val[data.NameProperty.PropertyName]; //获取关联字段名称值
                            }

                            if (code != null)
                            {
                                strCode.Append(code.ToString()).Append(",");
                            }

                            if (name != null)
                            {
                                strName.Append(name.ToString()).Append(",");
                            }
                        }
                    }

                    if (strCode.Length > 0)
                    {
                        strCode.Remove(strCode.Length - 1, 1);
                    }

                    if (strName.Length > 0)
                    {
                        strName.Remove(strName.Length - 1, 1);
                    }

                    row[field.Key] = strCode.ToString();
                    row[InputOutputHelper.GetColumnName(field, "Name")] = strName.ToString();
                }
            }

            // Reserves the Name column as one extra column, even if nothing was written.
            index++;
        }

        /// <summary>
        /// Formats a date-only value. The field's own format is used, and "yyyy-MM-dd" is the
        /// fallback when it is blank.
        /// </summary>
        private void SetDateRowValue(DataRow row, Field field, DynamicObject obj)
        {
            string formatString = GetFormatString(field);

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formatString))
            {
                formatString = "yyyy-MM-dd";
            }

            object value = obj[field.PropertyName];
            // A null value, or one whose string form equals the system minimum date in this
            // format, is written as an empty cell.
            if (value == null || value.ToString() == KDTimeZone.MinSystemDateTime.ToString(formatString))
            {
                row[field.Key] = "";
                return;
            }

            string convertVal = "";

            // Values outside the system date range are clamped to the minimum or maximum system
            // date before formatting.
            DateTime datetimeValue = Convert.ToDateTime(value);
            if (datetimeValue < KDTimeZone.MinSystemDateTime)
            {
                convertVal = KDTimeZone.MinSystemDateTime.ToString(formatString);
            }
            else if (datetimeValue > KDTimeZone.MaxSystemDateTime)
            {
                convertVal = KDTimeZone.MaxSystemDateTime.ToString(formatString);
            }
            else
            {
                convertVal = datetimeValue.ToString(formatString);
            }

            // Here masking receives the formatted string, whereas the decimal branch masks the raw
            // value.
            if (field.IsNeedMk(CvpMkShowType.LanguageMk) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.CvpMkTypeId))
            {
                row[field.Key] = GetMskValue(convertVal, field.CvpMkTypeId);
            }
            else
            {
                row[field.Key] = convertVal;
            }
        }

        /// <summary>
        /// Same steps as SetDateRowValue, with "yyyy-MM-dd HH:mm" as the fallback format so hours
        /// and minutes are kept.
        /// </summary>
        private void SetDateTimeRowValue(DataRow row, Field field, DynamicObject obj)
        {
            string formatString = GetFormatString(field);

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formatString))
            {
                formatString = "yyyy-MM-dd HH:mm";
            }

            object value = obj[field.PropertyName];
            // A null value, or one equal to the formatted system minimum, becomes an empty cell.
            if (value == null || value.ToString() == KDTimeZone.MinSystemDateTime.ToString(formatString))
            {
                row[field.Key] = "";
                return;
            }

            string convertVal = "";


            // Out-of-range values are clamped to the system minimum or maximum, then formatted.
            DateTime datetimeValue = Convert.ToDateTime(value);
            if (datetimeValue < KDTimeZone.MinSystemDateTime)
            {
                convertVal = KDTimeZone.MinSystemDateTime.ToString(formatString);
            }
            else if (datetimeValue > KDTimeZone.MaxSystemDateTime)
            {
                convertVal = KDTimeZone.MaxSystemDateTime.ToString(formatString);
            }
            else
            {

                convertVal = datetimeValue.ToString(formatString);
            }

            if (field.IsNeedMk(CvpMkShowType.LanguageMk) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.CvpMkTypeId))
            {
                row[field.Key] = GetMskValue(convertVal, field.CvpMkTypeId);
            }
            else
            {
                row[field.Key] = convertVal;
            }
        }

        /// <summary>
        /// Formats a time value, with "HH:mm:ss" as the fallback format. Unlike the date handlers,
        /// it applies no masking.
        /// </summary>
        private void SetTimeRowValue(DataRow row, Field field, DynamicObject obj)
        {
            string formatString = GetFormatString(field);

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formatString))
            {
                formatString = "HH:mm:ss";
            }

            object value = obj[field.PropertyName];
            // A null value, or one equal to the formatted system minimum, is written as an empty
            // cell.
            if (value == null || value.ToString() == KDTimeZone.MinSystemDateTime.ToString(formatString))
            {
                row[field.Key] = "";
                return;
            }

            // Out-of-range values are clamped to the system limits and written at once through
            // early returns.
            DateTime datetimeValue = Convert.ToDateTime(value);
            if (datetimeValue < KDTimeZone.MinSystemDateTime)
            {
                row[field.Key] = KDTimeZone.MinSystemDateTime.ToString(formatString);
                return;
            }
            if (datetimeValue > KDTimeZone.MaxSystemDateTime)
            {
                row[field.Key] = KDTimeZone.MaxSystemDateTime.ToString(formatString);
                return;
            }

            string convertVal = datetimeValue.ToString(formatString);

            row[field.Key] = convertVal;
        }
    }
}
