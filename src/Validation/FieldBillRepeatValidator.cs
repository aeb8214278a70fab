/*
 * Checks that configured fields hold no repeated value among sibling rows of the data being saved.
 * InitializeConfiguration parses the rule expression into ValidateInfos (entity key to field
 * keys). Validate then walks every pair through ValidateField. ValidateField picks the property to
 * compare, drops blank lot or zero-ID rows, and wraps the rows as StringItems through LocaleOutput
 * or BasicOutput. AddValidationErrors compares each item with all others via IsRepeat and adds or
 * removes an "E5" error. For locale fields both row counters treat UseLanguageIds.Count
 * consecutive items as one row.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Validation
{
    public class FieldBillRepeatValidator : SingleFieldValidator
    {
        /// <summary>
        /// Entity key to the set of field keys to check; the HashSet drops a field listed twice for
        /// the same entity.
        /// </summary>
        private Dictionary<string, HashSet<string>> ValidateInfos = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// 初始化以便稍后的验证，可以做准备性工作，提高执行效率
        /// </summary>
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            // Throws before parsing when the expression is empty or has no colon, so at least one
            // segment can form a pair.
            CheckValidationExpress();

            // 示例 校验字段为组织，公式为：FOrgId:FName；FOrgId1:FName
            string[] perValues = Validation.Express.Split(';');

            if (perValues.Length > 0)
            {
                foreach (string item in perValues)
                {
                    // IndexOf > 0 skips segments with no colon or starting with one; e.g.
                    // "FBillHead:FNumber;:X;FEntity" yields only FBillHead → {FNumber}.
                    if (item.Length > 0 && item.IndexOf(':') > 0)
                    {
                        // Only the first two parts are used, so "A:B:C" registers field B; "A:"
                        // registers an empty field key.
                        string[] itemValue = item.Split(':');

                        if (!ValidateInfos.ContainsKey(itemValue[0]))
                        {
                            ValidateInfos[itemValue[0]] = new HashSet<string>();
                        }

                        ValidateInfos[itemValue[0]].Add(itemValue[1]);
                    }
                }
            }
            // 执行基类方法
            base.InitializeConfiguration(validateContext, ctx);
        }

        /// <summary>
        /// 验证正确性
        /// </summary>
        protected virtual void CheckValidationExpress()
        {
            //不支持平台框架界面在不同实体上配置不同的字段，小心使用
            if (string.IsNullOrEmpty(this.Validation.Express)
                || this.Validation.Express.IndexOf(':') < 0)
            {
                throw new System.ApplicationException(ResManager.LoadKDString("未配置要进行唯一性检查的字段，请先设置唯一性检查字段！", "002002030002362", SubSystemType.BASE));
            }
        }

        /// <summary>
        /// Normalises a value to comparison text: null stays null, which IsRepeat never counts as a
        /// repeat; decimal, double and float text goes through FieldFormatterUtil.GetNoZeroString;
        /// other types use plain ToString.
        /// </summary>
        protected static string ObjectToString(object value)
        {
            if (value==null)
            {
                return null;
            }

            string result = value.ToString();

            if (value is decimal || value is double || value is float)
            {
                result = FieldFormatterUtil.GetNoZeroString(result);
            }

            return result;
        }

        /// <summary>
        /// An empty or whitespace base key falls back to "FBillHead", making the rule run as a
        /// header-level check.
        /// </summary>
        public override string EntityKey
        {
            get
            {
                // 校验返回值EntityKey为空时，当前校验自身为单据头校验，若EntityKey为空强制设置值
                if (string.IsNullOrWhiteSpace(base.EntityKey))
                {
                    return "FBillHead";
                }

                return base.EntityKey;
            }
            set
            {
                base.EntityKey = value;
            }
        }

        /// <summary>
        /// 执行校验算法
        /// </summary>        
        /// <param name="dataEntities">要验证的数据包</param>
        /// <param name="validateContext">校验上下文对象</param>
        /// <param name="ctx">上下文</param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null)
            {
                return;
            }

            if (this.ExtendedDataEntitySet == null)
            {
                return;
            }

            // A warning-level rule (LevelId 1) adds nothing when the caller has chosen to ignore
            // warnings.
            if (this.Validation.LevelId == 1 && validateContext.IgnoreWarning)
            {
                return;
            }
            // Each configured entity is checked in turn, and within it each of its field keys.
            foreach (var item in ValidateInfos)
            {
                Validate(dataEntities, validateContext, ctx, item.Key);
            }
        }

        private void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx, string entityKey)
        {
            foreach (string fieldKey in ValidateInfos[entityKey])
            {
                ValidateField(dataEntities, validateContext, ctx, entityKey, fieldKey);
            }
        }

        /// <summary>
        /// 校验字段是否重复
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        /// <param name="entityKey"></param>
        /// <param name="fieldKey"></param>
        protected virtual void ValidateField(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx, string entityKey, string fieldKey)
        {
            Entity entity = this.GetEntity(entityKey, validateContext.BusinessInfo);  // 校验字段所属的实体
            // Rows come from ExtendedDataEntitySet for the entity key; the dataEntities argument
            // is not read past the null check.
            ExtendedDataEntity[] parentDataEntities = this.ExtendedDataEntitySet.FindByEntityKey(entityKey);
            Field field = this.GetField(entityKey, fieldKey, validateContext.BusinessInfo);  // 从校验规则中的表达式获取的要进行唯一性校验的字段 
            IDataEntityProperty vProperty = field.DynamicProperty;
            bool bLocaleValue = false;
            // Locale properties are compared through LocaleOutput and return early, skipping the
            // ISimpleProperty type check below.
            if (typeof(LocaleValue).IsAssignableFrom(vProperty.PropertyType))  // 如果字段类型是多语言
            {
                var outdataEntities = new LocaleOutput(parentDataEntities, vProperty, ctx);
                bLocaleValue = true;
                AddValidationErrors(outdataEntities, validateContext, ctx, entity, field, bLocaleValue);
                return;
            }
            else
            {
                // Lot fields compare on their compare property, and rows whose lot text is null,
                // empty or whitespace are dropped, so blank lots are never reported as repeats.
                if (field is LotField)
                {
                    vProperty = ((LotField)field).GetCompareProperty();
                    var textProperty = ((LotField)field).TextPropertyName;
                    List<ExtendedDataEntity> extdataEntityByLot = new List<ExtendedDataEntity>();
                    foreach (var item in parentDataEntities)
                    {
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item[textProperty]))
                        {
                            extdataEntityByLot.Add(item);
                        }
                    }
                    parentDataEntities = extdataEntityByLot.ToArray();
                }
                else if (field is BaseDataField)
                {
                    vProperty = ((BaseDataField)field).RefIDDynamicProperty;
                    var refIdDypertyName = ((BaseDataField)field).RefIDDynamicProperty.Name;
                    var extdataEntityByBaseData = new List<ExtendedDataEntity>();
                    foreach (var item in parentDataEntities)
                    {
                        if (!item[refIdDypertyName].GetType().Equals(typeof(long)) || Convert.ToInt64(item[refIdDypertyName]) != 0L)
                        {
                            extdataEntityByBaseData.Add(item);
                        }
                    }
                    parentDataEntities = extdataEntityByBaseData.ToArray();
                }

                // Any other property must be an ISimpleProperty; otherwise this throws, naming the
                // field and its property type.
                if (!(vProperty is ISimpleProperty))
                {
                    throw new System.ApplicationException(string.Format(ResManager.LoadKDString("进行字段不可重复校验的字段必须是字符串、关联字段或多语言类型，而当前要检测的属性{0}是{1}类型。", "002002030002365", SubSystemType.BASE), field.Name, vProperty.PropertyType));
                }

                Func<object, string> getFunction = null;
                // String properties are read as is; other types go through ObjectToString, so
                // values are compared as text.
                if (vProperty.PropertyType == typeof(string))
                {
                    getFunction = (obj) => (string)vProperty.GetValue(obj);
                }
                else
                {
                    getFunction = (obj) => ObjectToString(vProperty.GetValue(obj));
                }
                AddValidationErrors(new BasicOutput(parentDataEntities, getFunction), validateContext, ctx, entity, field, bLocaleValue);
            }
        }

        /// <summary>
        /// 添加校验错误，如果重复则添加错误
        /// </summary>
        /// <param name="items"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        /// <param name="entity"></param>
        /// <param name="field"></param>
        protected virtual void AddValidationErrors(IEnumerable<StringItem> items, ValidateContext validateContext, Context ctx, Entity entity, Field field, bool bLocaleValue)
        {
            // Materialised once because every item is compared against the whole array.
            StringItem[] outItems = items.ToArray();
            // i is the 1-based row number shown for the current item; j counts items within the
            // current row when values are per language.
            int i = 1;
            var j = 1;
            int usLangCnt = ctx.UseLanguageIds.Count();
            foreach (StringItem item in outItems)
            {
                ExtendedDataEntity itemDataEntity = item.ExtendedDataEntity;
                int compareRowIndex = 0;
                // IsRepeat returns the row number of the first matching sibling. On a match an
                // "E5" error is added with both row numbers. Otherwise any earlier "E5" error for
                // this row and Validation.FieldKey is removed, so a corrected value clears its
                // message.
                if (IsRepeat(item, outItems, out compareRowIndex, bLocaleValue))
                {
                    validateContext.AddError(itemDataEntity.DataEntity,
                           new ValidationErrorInfo(
                           this.Validation.DisplayToFieldKey,
                           GetHeadPkValue(itemDataEntity.DataEntity),
                           itemDataEntity.DataEntityIndex,
                           itemDataEntity.RowIndex,
                           "E5",
                           string.Format(ResManager.LoadKDString("第{0}行与第{1}行，字段{2}的值{3}重复，请检查。", "002002030008194", SubSystemType.BASE), i, compareRowIndex, field.Name,
                               GetStringValue(field, item)),
                           field.Name,
                          Level));
                }
                else
                {
                    //当无重复的时候要确保不会报这个错误
                    validateContext.RemoveError(itemDataEntity.DataEntity, Validation.FieldKey, itemDataEntity.RowIndex, "E5");
                }
                // With 3 languages, items 1–3 are row 1 and items 4–6 are row 2; without locale,
                // every item is its own row.
                if (bLocaleValue)
                {
                    if (j++ == usLangCnt)
                    {
                        i++;
                        j = 1;
                    }
                }
                else
                {
                    i = i + 1;
                }

            }
        }

        /// <summary>
        /// Turns the compared text back into what the user sees, for the error message.
        /// </summary>
        protected string GetStringValue(Field field, StringItem item)
        {
            // 将基础资料、辅助资料等类型的字段对应的ID转换为显示的文本值
            if (field is BaseDataField)
            {
                // Without a property name the base-data object can't be read, so the raw compared
                // text (the ID) is shown.
                if (string.IsNullOrEmpty(field.PropertyName))
                {
                    return item.StringValue;
                }
                ExtendedDataEntity itemDataEntity = item.ExtendedDataEntity;
                DynamicObject baseDataObj = (DynamicObject)itemDataEntity.DataEntity[field.PropertyName];

                if (baseDataObj != null)
                {
                    BaseDataField bdField = field as BaseDataField;
                    // Shows the name if the display field is the name property, otherwise the
                    // number if it is the number property; in any other case falls through to the
                    // raw text.
                    if (bdField.NameProperty != null
                       && StringUtils.EqualsIgnoreCase(bdField.NameProperty.Key, bdField.SrcDisplayFieldName))
                    {
                        return baseDataObj[bdField.NameProperty.PropertyName].ToString();
                    }
                    else if (bdField.NumberProperty != null
                       && StringUtils.EqualsIgnoreCase(bdField.NumberProperty.Key, bdField.SrcDisplayFieldName))
                    {
                        return baseDataObj[bdField.NumberProperty.PropertyName].ToString();
                    }
                }
            }
            else if (field is ComboField)
            {
                // Combo values are shown by their enum item name, or as the raw value when no name
                // is found.
                ComboField c = field as ComboField;
                string name = c.GetEnumItemName(item.StringValue);

                if (!StringUtils.IsEmpty(name))
                {
                    return name;
                }
            }

            return item.StringValue;
        }

        /// <summary>
        /// 判断一个字段是否重复
        /// </summary>
        /// <param name="current">当前字段</param>
        /// <param name="items">全部要判断的字段</param>
        /// <param name="repeatRowIndex">返回被重复到的字段的行号(用于提示的字段)。</param>
        /// <returns></returns>
        private bool IsRepeat(StringItem current, IEnumerable<StringItem> items, out int repeatRowIndex, bool bLocaleValue)
        {
            // Null or empty values never count as repeats, and the reported row stays 0.
            repeatRowIndex = 0;
            if (String.IsNullOrEmpty(current.StringValue))
            {
                return false;
            }
            // Row numbering follows the same per-language grouping as AddValidationErrors, so the
            // number matches the caller's i.
            repeatRowIndex = 1;
            var j = 1;
            // The language count comes from the Context property here, not from the ctx argument.
            int usLangCnt = Context.UseLanguageIds.Count();
            foreach (StringItem temp in items)
            {
                StringItem item = temp;

                // A match needs equal text on a different object with the same Parent. The item
                // never matches itself, and rows under different parents never conflict.
                if (current.StringValue == item.StringValue)
                {
                    DynamicObject currentDataEntity = current.ExtendedDataEntity.DataEntity;
                    DynamicObject itemDataEntity = item.ExtendedDataEntity.DataEntity;

                    // 新建时，出现的多条第一级分录用于记录语言的多条记录，因为没有FENTRYID值，导致判定为冲突；根据分录层次判断，同一层次不判定为校验
                    if (!Object.ReferenceEquals(currentDataEntity, itemDataEntity)
                       && Object.ReferenceEquals((currentDataEntity as DataEntityBase).Parent, (itemDataEntity as DataEntityBase).Parent))
                    {
                        // Returns on the first match, so the earliest matching row is reported:
                        // for values A, B, A, row 1 reports row 3 and row 3 reports row 1.
                        return true;
                    }
                }
                if (bLocaleValue)
                {
                    if (j++ == usLangCnt)
                    {
                        repeatRowIndex = repeatRowIndex + 1;
                        j = 1;
                    }
                }
                else
                {
                    repeatRowIndex = repeatRowIndex + 1;
                }
            }

            return false;
        }

        /// <summary>
        /// 对于单据体字段的重复性校验，GetHeadPkValue替换GetPkFieldValue。
        /// </summary>
        protected override string GetPkFieldValue(Entity entity, DynamicObject dynamicObject)
        {
            // For entry-level checks the header primary key is used, so the error is tied to the
            // bill rather than the row.
            if (!ValidateHeadEntity)
            {
                return GetHeadPkValue(dynamicObject).ToString();
            }
            return base.GetPkFieldValue(entity, dynamicObject);
        }
    }
}
