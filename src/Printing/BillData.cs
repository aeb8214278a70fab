/*
 * Resolves the values that print-template expressions ask for by key, for one bill.
 * PrintDynamicContext binds its two handlers into the base expression context. Reads try the
 * PrintDynamicKey-tagged properties of the PrintDynamicItem first. If none matches, they fall back
 * to the field of that key in the item's BusinessInfo, whose value is read through the
 * IDynamicFormModel and turned into print text by field type. Writes are always refused. Both the
 * item and the model are fixed at construction and shared by every lookup. PrintControl only
 * carries per-bill-type print settings and has no behaviour of its own.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Kingdee.BOS.App.Core.Printing
{
    /// <summary>
    /// Print-control settings for one bill type: whether control starts after audit, and whether
    /// the print count is capped at MaxPrintCounts.
    /// </summary>
    class PrintControl
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillTypeId { get; set; }
        /// <summary>
        /// 是否审核后控制
        /// </summary>
        public bool IsAfterAudit { get; set; }
        /// <summary>
        /// 是否控制打印次数
        /// </summary>
        public bool IsControlPrintCount { get; set; }
        /// <summary>
        /// 最多打印次数
        /// </summary>
        public int MaxPrintCounts { get; set; }
    }

    /// <summary>
    /// Expression context whose field reads come from a PrintDynamicItem and an IDynamicFormModel,
    /// and whose field writes are always rejected.
    /// </summary>
    internal class PrintDynamicContext : BOSExpressionContext
    {
        /// <summary>
        /// 字段动态取值类
        /// </summary>
        IDynamicFormModel Model;
        /// <summary>
        /// 动态取值类
        /// </summary>
        PrintDynamicItem DynamicItem;

        /// <summary>
        /// Both handlers are bound to the base context, so every get and set an expression makes is
        /// routed through this instance's item and model.
        /// </summary>
        public PrintDynamicContext(Context ctx, PrintDynamicItem item, IDynamicFormModel model) : base(ctx)
        {
            this.DynamicItem = item;
            base.BindSetField(TrySetValueHandler);
            base.BindGetField(TryGetValueHandler);
            this.Model = model;
        }
        /// <summary>
        /// 设置对象值
        /// </summary>
        /// <param name="key">字段Key</param>
        /// <param name="newValue">字段值</param>
        /// <returns>始终返回false</returns>
        bool TrySetValueHandler(string key, object newValue)
        {
            // Returning false tells the expression engine the assignment did not take place, so
            // expressions cannot change the item or the bill.
            return false;
        }
        /// <summary>
        /// 获取动态取值项属性值或单据字段值
        /// </summary>
        /// <param name="key">属性名</param>
        /// <param name="value">属性值</param>
        /// <returns>是否取到值</returns>
        bool TryGetValueHandler(string key, out object value)
        {
            value = null;
            // Reflection runs again on every lookup. The first readable property carrying a
            // PrintDynamicKey whose Key equals the requested key wins, so a key that is also a
            // bill field name is served by the item property. .NET does not guarantee the order of
            // GetProperties, so duplicate keys across properties resolve unpredictably.
            Type type = this.DynamicItem.GetType();
            foreach (var p in type.GetProperties())
            {
                if (!p.CanRead)
                {
                    continue;
                }
                foreach (var attr in p.GetCustomAttributes(true))
                {
                    var attrInfo = attr as PrintDynamicKey;
                    if (attrInfo == null || attrInfo.Key != key)
                    {
                        continue;
                    }
                    value = p.GetValue(this.DynamicItem, null);
                    return true;
                }
            }
            // 单据字段
            if (this.TryGetBillFieldValee(key, out value)) return true;

            // When the key is neither an item property nor a bill field, value is left as
            // string.Empty by TryGetBillFieldValee.
            return false;
        }

        /// <summary>
        /// 获取单据字段值
        /// </summary>
        /// <param name="key">字段Key</param>
        /// <param name="value">字段值</param>
        /// <param name="row">行号</param>
        /// <returns>字段是否存在</returns>
        bool TryGetBillFieldValee(string key, out object value, int row = -1)
        {
            // The field is looked up in the item's BusinessInfo but read from this.Model. In this
            // class row is always the default -1, since TryGetValueHandler never passes one.
            Field basefield = this.DynamicItem.BusinessInfo.GetField(key);
            if (basefield == null)
            {
                // An unknown key yields empty text and false, which lets the caller report the key
                // as unresolved.
                value = string.Empty;
                return false;
            }

            // Raw model value; every branch below may replace it with display text or a rounded
            // number. A field type no branch handles keeps this raw value.
            value = this.Model.GetValue(key, row);

            //按字段类型格式化取值，数量、金额、单价进行精度处理
            if (basefield is TimeField && value != null)
            {
                // Time fields print only hours, minutes and seconds on a 24-hour clock; a null
                // value is kept as null.
                value = ((DateTime)value).ToString("HH:mm:ss");
            }
            else if (basefield is DateField && value != null)
            {
                value = ((DateTime)value).ToString("yyyy-MM-dd");
            }
            else if (basefield is AmountField)
            {
                AmountField amtField = basefield as AmountField;
                // The amount field's control field holds the currency. Rounding happens only when
                // that currency has a non-zero Id. With AmountDigits 2, a value of 12.345 becomes
                // 12.34, because Math.Round on decimal rounds halves to even. The raw value must
                // be a boxed decimal for the cast to succeed.
                DynamicObject CurrencyEntity = this.Model.GetValue(amtField.ControlFieldKey, row) as DynamicObject;
                if (CurrencyEntity != null && Convert.ToInt64(CurrencyEntity["Id"]) != 0)
                {
                    int decimalsCtrl = Convert.ToInt32(CurrencyEntity["AmountDigits"]);
                    value = Math.Round((decimal)value, decimalsCtrl);
                }
            }
            else if (basefield is PriceField)
            {
                PriceField priceField = basefield as PriceField;
                // Same as amounts, but the digit count comes from the price control object's
                // PriceDigits.
                DynamicObject priceCtrl = this.Model.GetValue(priceField.ControlFieldKey, row) as DynamicObject;
                if (priceCtrl != null && Convert.ToInt64(priceCtrl["Id"]) != 0)
                {
                    int decimalsCtrl = Convert.ToInt32(priceCtrl["PriceDigits"]);
                    value = Math.Round((decimal)value, decimalsCtrl);
                }
            }
            else if (basefield is QtyField)
            {
                QtyField qtyField = basefield as QtyField;
                // Same as amounts, but the digit count comes from the quantity control object's
                // Precision.
                DynamicObject qtyCtrl = this.Model.GetValue(qtyField.ControlFieldKey, row) as DynamicObject;

                if (qtyCtrl != null && Convert.ToInt64(qtyCtrl["Id"]) != 0)
                {
                    int decimalsCtrl = Convert.ToInt32(qtyCtrl["Precision"]);
                    value = Math.Round((decimal)value, decimalsCtrl);
                }
            }
            else if (basefield is BasePropertyField)
            {
                BasePropertyField prptField = basefield as BasePropertyField;
                // For a property field, the control field key names the base-data field whose
                // referenced object holds the source property.
                string fieldKey = basefield.ControlFieldKey;

                DynamicObject entityDyObj;
                // Header and sub-header controls are read without a row index; entry-level
                // controls are read at row.
                if (basefield.Entity is HeadEntity
                    || basefield.Entity is SubHeadEntity)
                {
                    entityDyObj = this.Model.GetValue(fieldKey) as DynamicObject;
                }
                else
                {
                    entityDyObj = this.Model.GetValue(fieldKey, row) as DynamicObject;
                }

                // First case: the source property sits directly on the referenced object and has a
                // value.
                if (entityDyObj != null
                    && entityDyObj.DynamicObjectType.Properties.Contains(prptField.SourceField.PropertyName)
                    && entityDyObj[prptField.SourceField.PropertyName] != null)
                {
                    if (prptField.SourceField is BaseDataField)
                    {
                        DynamicObject inComeDyObj = entityDyObj[prptField.SourceField.PropertyName] as DynamicObject;
                        // A referenced base-data object prints its Name, or empty text when Name
                        // is null. If it has no Name property, the object's ToString() is used.
                        if (inComeDyObj != null && inComeDyObj.DynamicObjectType.Properties.Contains("Name"))
                        {
                            value = (inComeDyObj["Name"] ?? string.Empty).ToString();
                        }
                        else
                        {
                            value = entityDyObj[prptField.SourceField.PropertyName].ToString();
                        }
                    }
                    else
                    {
                        value = entityDyObj[prptField.SourceField.PropertyName].ToString();
                    }
                }
                else if (entityDyObj != null
                    && prptField.SourceField.Entity is SubHeadEntity
                    && entityDyObj.DynamicObjectType.Properties.Contains(prptField.SourceField.Entity.EntryName)
                    && entityDyObj[prptField.SourceField.Entity.EntryName] != null)
                {
                    // Second case: the source field belongs to a sub-header entity stored as a
                    // collection on the referenced object. Only the first row is read. If the
                    // collection is empty, value stays the raw model value from above.
                    DynamicObjectCollection entryRowDys = entityDyObj[prptField.SourceField.Entity.EntryName] as DynamicObjectCollection;

                    if (entryRowDys != null && entryRowDys.Any() && entryRowDys[0] != null
                        && entryRowDys[0].DynamicObjectType.Properties.Contains(prptField.SourceField.PropertyName))
                    {
                        // The first row's value is then formatted with the same rules as a
                        // top-level field. The rounding controls are still read from this.Model at
                        // row.
                        value = entryRowDys[0][prptField.SourceField.PropertyName];

                        if (prptField.SourceField is TimeField && value != null)
                        {
                            value = ((DateTime)value).ToString("HH:mm:ss");
                        }
                        else if (prptField.SourceField is DateField && value != null)
                        {
                            value = ((DateTime)value).ToString("yyyy-MM-dd");
                        }
                        else if (prptField.SourceField is AmountField && value != null)
                        {
                            AmountField amtField = prptField.SourceField as AmountField;
                            DynamicObject CurrencyEntity = this.Model.GetValue(amtField.ControlFieldKey, row) as DynamicObject;
                            if (CurrencyEntity != null && Convert.ToInt64(CurrencyEntity["Id"]) != 0)
                            {
                                int decimalsCtrl = ObjectUtils.Object2Int(CurrencyEntity["AmountDigits"], 0);
                                value = Math.Round((decimal)value, decimalsCtrl);
                            }
                        }
                        else if (prptField.SourceField is PriceField && value != null)
                        {
                            PriceField priceField = prptField.SourceField as PriceField;
                            DynamicObject priceCtrl = this.Model.GetValue(priceField.ControlFieldKey, row) as DynamicObject;
                            if (priceCtrl != null && Convert.ToInt64(priceCtrl["Id"]) != 0)
                            {
                                int decimalsCtrl = ObjectUtils.Object2Int(priceCtrl["PriceDigits"], 0);
                                value = Math.Round((decimal)value, decimalsCtrl);
                            }
                        }
                        else if (prptField.SourceField is QtyField && value != null)
                        {
                            QtyField qtyField = prptField.SourceField as QtyField;
                            DynamicObject qtyCtrl = this.Model.GetValue(qtyField.ControlFieldKey, row) as DynamicObject;

                            if (qtyCtrl != null && Convert.ToInt64(qtyCtrl["Id"]) != 0)
                            {
                                int decimalsCtrl = ObjectUtils.Object2Int(qtyCtrl["Precision"], 0);
                                value = Math.Round((decimal)value, decimalsCtrl);
                            }
                        }
                        else if (prptField.SourceField is CheckBoxField && value != null)
                        {
                            // The value's text is compared with TRUE ignoring case; anything else,
                            // including False, prints the localized No text.
                            if (value.ToString().ToUpperInvariant() == "TRUE")
                            {
                               value=ResManager.LoadKDString("是", "002525030022958", SubSystemType.BOS);
                            }
                            else
                            {
                                value=ResManager.LoadKDString("否", "002525030022959", SubSystemType.BOS);
                            }
                        }
                        else if (prptField.SourceField is BillStatusField && value != null)
                        {
                            BillStatusField billfield = prptField.SourceField as BillStatusField;
                            // Status and combo values are turned into their display names by the
                            // source field itself.
                            value = billfield.GetStatusName(value);
                        }
                        else if (prptField.SourceField is ComboField && value != null)
                        {
                            ComboField comField = prptField.SourceField as ComboField;
                            value = comField.GetEnumItemName(value);
                        }
                        else
                        {
                            // Any other source field type prints its raw value, or empty text
                            // when the value is null.
                            value = value ?? "";
                        }
                    }
                }
                else
                {
                    // Neither case applies (no referenced object, or no usable property), so the
                    // property field prints as empty text.
                    value = "";
                }
            }
            else if (basefield is CheckBoxField)
            {
                // Top-level check box: the same TRUE test as above decides between the localized
                // Yes and No texts.
                if (value.ToString().ToUpperInvariant() == "TRUE")
                {
                    value = ResManager.LoadKDString("是", "002525030022958", SubSystemType.BOS);
                }
                else
                {
                    value = ResManager.LoadKDString("否", "002525030022959", SubSystemType.BOS);
                }
            }
            else if (basefield is BillStatusField)
            {
                BillStatusField billfield = basefield as BillStatusField;
                value = billfield.GetStatusName(value); 
            }
            else if (basefield is ComboField)
            {
                ComboField comField = basefield as ComboField;
                value = comField.GetEnumItemName(value); 
            }
            else if (basefield is BaseDataField)
            {
                BaseDataField baseDataField = basefield as BaseDataField;
                // A base-data field missing either its number or its name property prints as empty
                // text, yet still counts as found.
                if (baseDataField.NumberProperty == null || baseDataField.NameProperty == null)
                {
                    value = "";
                    return true;
                }

                DynamicObject incomeDyObj = value as DynamicObject;

                // The name property is printed by default. If the field's display column equals
                // the lookup object's number field name (ignoring case), the number property is
                // printed instead.
                string nameFieldToken = baseDataField.NameProperty.PropertyName;
                if (baseDataField.LookUpObject != null && StringUtils.EqualsIgnoreCase(baseDataField.SrcDisplayFieldName, baseDataField.LookUpObject.NumberFieldName))
                {
                    nameFieldToken = baseDataField.NumberProperty.PropertyName;
                }

                if (incomeDyObj != null)
                {
                    object nameValue = incomeDyObj[nameFieldToken];
                    // Only non-blank text replaces the value. A null referenced object or a blank
                    // name or number leaves the raw model value in place.
                    if (nameValue != null && nameValue != (object)string.Empty && !string.IsNullOrWhiteSpace(nameValue.ToString()))
                    {
                        value = nameValue.ToString();
                    }
                }
            }
            else if (basefield is RelatedFlexGroupField)
            {
                RelatedFlexGroupField flexGroup = basefield as RelatedFlexGroupField;
                // The parent base-data field is resolved from Model.BillBusinessInfo, not from the
                // item's BusinessInfo. If it is not found, value stays the raw model value.
                var baseField = this.Model.BillBusinessInfo.GetField(flexGroup.RelatedBaseDataFlexGroupField) as BaseDataField;      // 父级基础资料字段
                if(baseField != null)
                {
                    var parentData = this.Model.GetValue(baseField.Key, row) as DynamicObject;//父级基础资料数据包
                    var flexValue = this.Model.GetValue(basefield.Key, row) as DynamicObject;
                    // The display name is built from the flex value together with its parent field
                    // and parent data read at the same row.
                    value = flexGroup.GetDisplayName(null, flexValue, baseField, parentData, (EnumDisplayNameSpecies)3, null, null);
                }
            }
            // Every field that exists reports success, whether or not a branch changed its value.
            return true;
        }
    }

}
