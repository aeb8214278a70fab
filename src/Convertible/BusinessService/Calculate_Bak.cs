/*
 * Evaluates an assignment formula for the current row during push conversion, using the
 * Kingdee.BOS.Expression.Calc engine instead of a compiled script. DoAction takes the result key
 * from the left of '='. GetValue uppercases the formula and removes dots from dotted variables,
 * then AddValueToPayOp loads each variable into the calculator. A variable's value can be a
 * system-function result, a literal, a row field value, or a base-data property read through
 * GetBaseDataPropValue. The result item is read back, and SetValue converts it to the target
 * property's type and writes it into the row that owns the field.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    /// <summary>
    /// 计算服务
    /// </summary>
    /// <remarks>服务参数：计算公式</remarks>
    public class Calculate_Bak : PushFormBusinessService 
    {
        /// <summary>
        /// Chooses the loop entity as the entity of the formula's result field. With no parameter
        /// or no '=', it uses the first entry entity.
        /// </summary>
        public override Entity GetLoopEntity(BusinessInfo info, FormBusinessService serviceElement)
        {
            string[] paras = serviceElement.GetParameters();
            if (paras.Length <= 0)
            {
                return info.Entrys[0];
            }
            string formula = paras[0];
            // '='构造： Field.Entity= Entity
            string[] sFields = formula.Split('=');
            if (sFields.Length < 2)
            {
                return info.Entrys[0];
            }
            if (sFields[0].TrimStart().StartsWith("["))
            {
                // The left side is trimmed before the first and last characters are cut, so
                // "[FQty] " yields "FQty".
                sFields[0] = sFields[0].Trim().Substring(1, sFields[0].Trim().Length - 2);
            }
            string sRFieldKey = sFields[0].Trim();
            string sRfield;
            string sRSubfield;
            ParseFieldAndSubField(sRFieldKey, out sRfield, out sRSubfield);
            sRFieldKey = sRfield;
            Field ff = info.GetField(sRFieldKey);
            return ff.Entity;
            
        }

        /// <summary>
        /// Returns early when there is no parameter or no '='. The result key may still be
        /// "Key.Sub"; GetValue drops its dots and SetValue keeps only the Key part.
        /// </summary>
        public override void DoAction(PushBusinessServiceArgs e)
        {
            string[] paras = e.FormBusinessService.GetParameters();
            if (paras.Length <= 0)
            {
                return;
            }
           

            string formula = paras[0];
            string[] sFields = formula.Split('=');
            if (sFields.Length < 2)
            {
                return;
            }
            if (sFields[0].TrimStart().StartsWith("["))
            {
                sFields[0] = sFields[0].Trim().Substring(1, sFields[0].Trim().Length - 2);
            }
            string sRFieldKey = sFields[0].Trim();
            object value = GetValue(e.Context, e.BusinessInfo, e.DataEntitySet, e.DataEntity, e.Entity, formula, sRFieldKey);
            SetValue(e.BusinessInfo, e.DataEntitySet, e.DataEntity, e.Entity, sRFieldKey, value);
        }


        #region 辅助方法

        /// <summary>
        /// Writes value into the row holding the result field. A value whose type does not fit the
        /// property is converted first, in this order: a string aimed at a bool property goes
        /// through Convert.ToInt32; otherwise the property type's TypeConverter is used if it
        /// accepts the source type; otherwise Convert.ChangeType is used.
        /// </summary>
        private void SetValue(BusinessInfo info, ExtendedDataEntitySet dataEntitySet, ExtendedDataEntity fireDataEntity, Entity fireEntity, string resultFieldKey, Object value)
        {
            string rSubfield;
            string sRFieldKey = resultFieldKey.Trim();
            ParseFieldAndSubField(sRFieldKey, out resultFieldKey, out rSubfield);
            Field fR = info.GetField(resultFieldKey);

                // The target row is found from the fired entity and row, so a head field is
                // written on the head object and an entry field on its entry row.
                DynamicObject rowDataEntity = FindFieldDataEntity(info, dataEntitySet, fireDataEntity, fireEntity, fR);
                if (value != null)
                {
                    //值类型转换
                    Type propertyType = fR.DynamicProperty.PropertyType;
                    Type valueType = value.GetType();
                    if (!propertyType.IsAssignableFrom(valueType))
                    {
                        TypeConverter typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(propertyType);
                        if (propertyType == typeof(bool) && valueType == typeof(string))
                        {
                            value = Convert.ToInt32(value);
                        }
                        else if (typeConverter.CanConvertFrom(valueType))
                        {
                            value = typeConverter.ConvertFrom(value);
                        }
                        else
                        {
                            value = Convert.ChangeType(value, fR.DynamicProperty.PropertyType);
                        }
                    }

                    
                }
			    // This write also runs when value is null, so a null result clears the field.
			    fR.DynamicProperty.SetValue(rowDataEntity, value);
        }

        /// <summary>
        /// Example: "FAMOUNT = FMATERIALID.FPRICE * FQTY" yields variables including
        /// FMATERIALID.FPRICE. The formula text becomes "FAMOUNT = FMATERIALIDFPRICE * FQTY",
        /// because the engine's variable names carry no dots. The result is then read under the
        /// dot-free result key.
        /// </summary>
        private object GetValue(Context ctx, BusinessInfo info, ExtendedDataEntitySet dataEntitySet, ExtendedDataEntity fireDataEntity, Entity fireEntity, string formula, string resultFieldKey)
        {
            string sRResult = formula.ToUpperInvariant();
            string[] sParaKeys = CalcExprParser.GetExprVariables(sRResult);
            int i;
            string eachStr;
            for (i = 0; i < sParaKeys.Length; i++)
            {

                if (sParaKeys[i].Contains("."))
                {
                    eachStr = sParaKeys[i];
                    // Replace rewrites every occurrence of the dotted variable, so a variable used
                    // twice is renamed in both places.
                    sRResult = sRResult.Replace(eachStr.ToUpperInvariant(), eachStr.ToUpperInvariant().Replace(".", ""));
                }
            }

            Kingdee.BOS.Expression.Calc PayOp = new Kingdee.BOS.Expression.Calc();
            PayOp.Formula = sRResult;
            AddValueToPayOp(ctx, info, dataEntitySet, fireDataEntity, fireEntity, PayOp, sParaKeys);
            PayOp.CalcFormula();
            return PayOp.GetItemValue(resultFieldKey.Replace(".", "").Trim());
        }

        /// <summary>
        /// 把单据公式字段，转换成变量表达式，从业务单据动态对象中获取相应的字段值
        /// </summary>
        private void AddValueToPayOp(Context ctx, BusinessInfo info, ExtendedDataEntitySet dataEntitySet, ExtendedDataEntity fireDataEntity, Entity fireEntity, Kingdee.BOS.Expression.Calc PayOp, string[] sParaKeys)
        {
            // Every variable found in the formula is loaded, including the result key itself,
            // because it appears on the left of '='.
            Kingdee.BOS.Expression.SysFuncParser funParser = Kingdee.BOS.Expression.SysFuncParser.GetSysFuncParser(ctx);
            for (int nIndex = sParaKeys.GetLowerBound(0); nIndex <= sParaKeys.GetUpperBound(0); nIndex++)
            {
                string sKey = sParaKeys[nIndex].Trim();

                string field;
                string subField;
                this.ParseFieldAndSubField(sKey, out field, out subField);

                object objValue = null;

                //如果是方法，调用，取方法调用的返回值
                if (funParser.MapMethods.ContainsKey(field.ToLowerInvariant()))
                {
                    objValue = funParser.Execte(funParser.MapMethods[field.ToLowerInvariant()].ToString(), null);
                }
                else
                {
                    Field sf = info.GetField(field);
                    //直接变量，不存在于业务元数据中，取本身
                    if (sf == null)
                    {
                        // A name that is neither a function nor a field is treated as a literal,
                        // with its double quotes removed.
                        objValue = field.Replace("\"", "");
                    }
                    else
                    {
                        // If no row holds the field, objValue stays null and the item is still
                        // added.
                        DynamicObject sFieldDataEntity = FindFieldDataEntity(info, dataEntitySet, fireDataEntity, fireEntity, sf);
                        if (sFieldDataEntity != null)
                        {
                            objValue = sf.DynamicProperty.GetValue(sFieldDataEntity);
                        }

                        //基础资料属性取值
                        if (!string.IsNullOrWhiteSpace(subField) && sf is BaseDataField && objValue is DynamicObject)
                        {
                            //传入基础资料模型主键
                            objValue = GetBaseDataPropValue(ctx, (BaseDataField)sf, (DynamicObject)objValue, field, subField);
                        }
                    }
                }

                // The item name has its dots removed, matching the rewritten formula text.
                AddPayNoteItem(PayOp, sKey.Replace(".", ""), objValue);
            }
        }

        /// <summary>
        /// Booleans are stored as 1 or 0 so the calculator can use them in arithmetic. Any
        /// exception from AddItem is caught and reported only as false.
        /// </summary>
        private bool AddPayNoteItem(Kingdee.BOS.Expression.Calc PayNote, string strName, object objVal)
        {
            try
            {
                if (objVal != null && objVal is bool)
                {
                    if (Convert.ToBoolean(objVal))
                    {
                        objVal = 1;
                    }
                    else
                    {
                        objVal = 0;
                    }
                }

                PayNote.AddItem(strName, objVal);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 解析Key.Key间的Key与SubKey
        /// </summary>
        private void ParseFieldAndSubField(string key, out string sField, out string subField)
        {
            // Only a key with exactly one dot is split into field and sub key; any other key is
            // kept whole with an empty sub key.
            string sKey = key.Trim();
            string[] fields = sKey.Split('.');
            sField = sKey;
            subField = "";
            if (fields.Length == 2)
            {
                sField = fields[0];
                subField = fields[1];
            }
        }

        //获取基础资料属性值
        private object GetBaseDataPropValue(Context ctx, BaseDataField field, DynamicObject value, string baseKey, string sSubFieldKey)
        {
            // An empty reference yields null: a missing object, a null Id, or an Id of "0".
            if (value == null 
                || value["Id"] == null
                || value["Id"].ToString() == "0")
            {
                return null;
            }

            //获取对应基础资料对象
            MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
            // Loads the referenced form's metadata and then the single record with that Id, so
            // each call costs a metadata read and a data read.
            FormMetadata form = xmlReader.Load(field.LookUpObject.FormId) as FormMetadata;
            BusinessInfo baseInfo = form.BusinessInfo;

            //通过基础资料模型主键获取数据
            xmlReader = null;
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObject baseData = dataReader.LoadSingle(value["Id"], baseInfo.GetDynamicObjectType());

            // The sub key is resolved in the base-data form's metadata, giving both the entity
            // that holds it and its property name.
            string sField = ((Field)baseInfo.GetElement(sSubFieldKey)).Entity.EntryName;
            string sPropertyName = ((Field)baseInfo.GetElement(sSubFieldKey)).PropertyName;

            //获取对应属性值
            object objValue = null;
            // A property on the record's head object is preferred. Otherwise the first row of the
            // sub key's entity collection is read. If that row also lacks the property, the
            // collection itself is returned.
            if (baseData.DynamicObjectType.Properties.ContainsKey(sPropertyName))
            {
                objValue = baseData[sPropertyName];
            }
            else
            {
                objValue = baseData[sField];   //子单据体取数
                if (objValue != null && objValue is DynamicObjectCollection && ((DynamicObjectCollection)objValue).Count > 0)
                {
                    DynamicObject entryRow = ((DynamicObjectCollection)objValue)[0];
                    if (entryRow.DynamicObjectType.Properties.ContainsKey(sPropertyName))
                    {
                        objValue = entryRow[sPropertyName];
                    }
                }      
            }

            return objValue;
        }

        #endregion 辅助方法
    }
}
