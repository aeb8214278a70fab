/*
 * Checks text fields against a regular expression. InitializeConfiguration parses
 * Validation.Express into _FiledKeyEntityKeyMap, accepting either a semicolon list of entity:field
 * pairs or a brace-wrapped object whose Expression holds that list and whose RegexPattern holds
 * the pattern. Validate reads each mapped field from every data entity and adds an E1 error where
 * CheckRegex fails. Where the check passes, it removes any earlier E1 error for that field and
 * row. GetErrorMessage builds the text, putting entry and sub-entry row numbers in front so the
 * row can be found.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 正则表达式校验器 
    /// </summary>
    public class RegexValidator : SingleFieldValidator
    {

        /// <summary>
        /// Used as the message of the exception thrown when Express is empty or has no colon.
        /// </summary>
        public string InitializeExpMsg { get; set; }

        /// <summary>
        /// Replaced during configuration only when the object form of Express carries a non-blank
        /// RegexPattern; otherwise it keeps whatever was assigned to the property.
        /// </summary>
        public string RegexPattern { get; set; }

        protected struct EFKey
        {
            public string EntityKey { get; set; }
            public string FiledKey { get; set; }
        }

        /// <summary>
        /// Holds the pairs in the order they appear in Express; duplicates are kept and checked
        /// again.
        /// </summary>
        protected List<EFKey> _FiledKeyEntityKeyMap = new List<EFKey>();


        /// <summary>
        /// RegexValidator
        /// </summary>  
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);
            // Express without a colon cannot hold any entity:field pair, so configuration fails
            // before any parsing.
            if (string.IsNullOrEmpty(Validation.Express) || Validation.Express.IndexOf(':') < 0)
                throw new ApplicationException(InitializeExpMsg);
            WrappedObject entityAndFieldMap = null;
            string[] entityAndFields = new string[] { };
            // 增加新的格式 {FRegexValidator:'FCarNumber', Expression:'p$>2;p$<65535',
            //RegexPattern:'(((13[0-9])|(19[8-9])|(15([0-3]|[5-9]))|(18[0,5-9]))\\d{8})|(0\\d{2}-\\d{7,8})|(\\(0\\d{2}\\)-\\d{7,8})|(0\\d{2}-(\\d{7,8})-(\\d{1,4}))'}
            if (Validation.Express.StartsWith("{", StringComparison.InvariantCultureIgnoreCase)
                && Validation.Express.EndsWith("}", StringComparison.InvariantCultureIgnoreCase)
                && Validation.Express.Contains("Expression")
                && Validation.Express.Contains("RegexPattern"))
            {
                // The object form is recognised only by its braces and the two property names; any
                // other text falls through to the plain list parse.
                entityAndFieldMap = KDObjectConverter.DeserializeObject<WrappedObject>(Validation.Express);
            }
            if (entityAndFieldMap != null && !string.IsNullOrWhiteSpace(entityAndFieldMap.RegexPattern))
            {
                RegexPattern = entityAndFieldMap.RegexPattern;
            }
            if (entityAndFieldMap != null && !string.IsNullOrWhiteSpace(entityAndFieldMap.Expression))
            {
                entityAndFields = entityAndFieldMap.Expression.Split(';');
            }
            else
            {
                entityAndFields = Validation.Express.Split(';'); // entityKey:fieldKey;entityKey:fieldKey
            }
            
            if (entityAndFields.Length > 0)
            {
                string[] ef;
                foreach (string eks in entityAndFields)
                {
                    // Entries that have no colon, or start with one, are skipped; only the first
                    // two colon-separated parts are used, so 'A:B:C' maps entity A to field B.
                    if (eks.Length > 0 && eks.IndexOf(':') > 0)
                    {
                        ef = eks.Split(':');
                        _FiledKeyEntityKeyMap.Add(new EFKey
                        {
                            EntityKey = ef[0],
                            FiledKey = ef[1]
                        });
                        // Overwritten for every pair, so the last pair's entity wins:
                        // 'FEntity:FA;FBillHead:FB' leaves it as FBillHead.
                        EntityKey = ef[0];
                    }
                }
            }
        }

        /// <summary>
        /// 为了兼容之前只校验单据头字段情况
        /// </summary>
        public override string EntityKey
        {
            get
            {
                // A blank key falls back to the bill header.
                if (string.IsNullOrWhiteSpace(base.EntityKey))
                {
                    return "FBillHead";
                }
                else
                {
                    return base.EntityKey;
                }
            }
            set
            {
                base.EntityKey = value;
            }
        }

        /// <summary>
        /// 数据校验。
        /// </summary>
        /// <param name="dataEntities">数据包。</param>
        /// <param name="validateContext">上下文。</param>
        /// <param name="ctx">线程上下文。</param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            Field field;
            DynamicProperty dynamicProperty;
            bool bValidRegex;
            object newValue;
            if (dataEntities == null) return;
            // 如果关闭预警提醒，并且当前校验器为预警等级校验器时，直接过滤
            if (Validation.LevelId == 1 && validateContext.IgnoreWarning) return;
            //取所有的数据包。

            foreach (EFKey ef in _FiledKeyEntityKeyMap)
            {

                field = GetField(ef.EntityKey, ef.FiledKey, validateContext.BusinessInfo);

                // 如果为非文本框的字段,直接返回
                if (!(field is Kingdee.BOS.Core.Metadata.FieldElement.TextField) || string.IsNullOrEmpty(field.FieldName))
                {
                    // A field that is not a text field, or has no column name, ends the whole
                    // loop, so neither this pair nor any later pair is checked.
                    break;
                }

                dynamicProperty = field.DynamicProperty;
                if (dynamicProperty == null)
                {
                    // Without a bound property no value can be read from the data entities, so
                    // validation stops with an exception naming the field.
                    throw new KDBusinessException("????", string.Format(ResManager.LoadKDString("字段{0}的绑定实体属性不能为空！", "002002030002317", SubSystemType.BOS), field.Name));
                }

                foreach (ExtendedDataEntity item in dataEntities)
                {
                    // Skips the entity when ExceedErrorCount reports that its limit of 50 has been
                    // reached.
                    if (validateContext.ExceedErrorCount(item, 50)) continue;
                    newValue = dynamicProperty.GetValue(item.DataEntity);
                    bValidRegex = false;
                    // 返回是否校验说一致
                    bValidRegex = CheckRegex(field, newValue);
                    // 增加错误数据包
                    if (!bValidRegex)
                    {
                        // The error is keyed to the configured field key and the header primary
                        // key, with the field name as its title.
                        validateContext.AddError(item.DataEntity,
                            new ValidationErrorInfo(
                            ef.FiledKey,
                            GetHeadPkValue(item.DataEntity),
                            item.DataEntityIndex,
                            item.RowIndex,
                            "E1",
                            GetErrorMessage(field, item, validateContext),
                            field.Name,
                            Level));
                    }
                    else
                    {
                        // Clearing the E1 error for the same field and row means a corrected
                        // value, once validated again, no longer carries the earlier error.
                        validateContext.RemoveError(item.DataEntity, ef.FiledKey, item.RowIndex, "E1");
                    }
                }
            }
        }

        /// <summary>
        /// 进行正则匹配，并返回匹配结果
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool CheckRegex(Field field, object value)
        {
            // Null, empty or whitespace values pass, so a field left unfilled never fails this
            // check.
            if (string.IsNullOrWhiteSpace(value == null ? "" : value.ToString()))
            {
                return true;
            }
            Regex reg = new Regex(RegexPattern);
            // IsMatch looks for a match anywhere in the text, so a pattern without anchors such as
            // \d{3} accepts 'ab1234'.
            if (reg.IsMatch(value == null ? "" : value.ToString()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 返回错误消息
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        protected virtual string GetErrorMessage(Field field)
        {
            // Base message naming the field; subclasses can override it or the row-aware overload.
            return string.Format(ResManager.LoadKDString("字段{0}不符合制定的正则表达式", "002002030002395", SubSystemType.BOS), field.Name);
        }

        /// <summary>
        /// 返回数据包对应的错误消息
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        protected virtual string GetErrorMessage(Field field, ExtendedDataEntity item, ValidateContext validateContext)
        {
            // Header fields get the base message unchanged, while entry and sub-entry fields get a
            // prefix naming the entity and its row.
            string strErrMsg = GetErrorMessage(field);
            Entity entity = field.Entity;
            if (entity is SubEntryEntity)
            {
                // 明细分录下
                // 取单据体
                int entryIndex = item.RowIndex + 1;
                // 单据体分录
                SubEntryEntity subEntryEntity = (SubEntryEntity)entity;
                // Without a parent entity or parent row the position cannot be described, so only
                // the base message is returned.
                if (subEntryEntity.ParentEntity == null) return strErrMsg;
                DynamicObject parent = item.DataEntity.Parent as DynamicObject;
                if (parent == null) return strErrMsg;
                // Row numbers start as the zero-based RowIndex plus one and are replaced by the
                // parent row's seq value when the parent entity has one; RowIndex 2 gives row 3
                // unless the seq value says otherwise.
                if (
                    subEntryEntity.ParentEntity.SeqDynamicProperty != null &&
                    parent.DynamicObjectType.Properties.ContainsKey(subEntryEntity.ParentEntity.SeqDynamicProperty.Name)
                    )
                {
                    // 存在行号
                    entryIndex = Convert.ToInt32(subEntryEntity.ParentEntity.SeqDynamicProperty.GetValue(parent));
                }
                // The sub-entry row number uses SubRowIndex plus one, or the row's own seq value
                // when that property exists.
                int subEntryIndex = item.SubRowIndex + 1;
                if (
                    entity.SeqDynamicProperty != null &&
                    item.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name)
                    )
                {
                    // 存在行号
                    subEntryIndex = Convert.ToInt32(entity.SeqDynamicProperty.GetValue(item.DataEntity));
                }
                strErrMsg = string.Format(ResManager.LoadKDString("单据体【{0}】第【{1}】行分录对应的子单据体实体【{2}】的第【{3}】行分录", "002002000020640", SubSystemType.BOS),
                    subEntryEntity.ParentEntity.Name, entryIndex, entity.Name, subEntryIndex) + strErrMsg;
            }
            else if (entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
            {
                // 单据体
                int entryIndex = item.RowIndex + 1;
                // A plain entry follows the same rule: the seq value, read here by property name,
                // overrides RowIndex plus one.
                if (
                    entity.SeqDynamicProperty != null &&
                    item.DataEntity.DynamicObjectType.Properties.ContainsKey(entity.SeqDynamicProperty.Name)
                    )
                {
                    // 存在行号
                    entryIndex = Convert.ToInt32(item.DataEntity[entity.SeqDynamicProperty.Name]);
                }
                strErrMsg = string.Format(ResManager.LoadKDString("单据体实体【{0}】第【{1}】行分录", "002002000020641", SubSystemType.BOS),
                    entity.Name, entryIndex) + strErrMsg;
            }
            return strErrMsg;
        }
    }
}
