/*
 * Reports fields that were changed on bills whose status field value is "C", the state the error
 * message describes as audited. InitializeConfiguration collects field keys from "entity:field"
 * pairs and sets EntityKey to the entity at index 0. Validate keeps only matching bills and
 * resolves the keys into Field objects. For each bill, ValidateDataEntities groups the fields by
 * entity. It reports every field of an entry entity whose row count differs from the stored
 * primary-key snapshot; otherwise it reports each field whose property is dirty on any row, once
 * per bill.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 字段修改校验
    /// </summary>
    public class FieldModifyValidator : AbstractValidator
    {
        /// <summary>
        /// Field keys from the expression, in order; the same key can appear twice because only the
        /// field part of each pair is kept.
        /// </summary>
        private readonly List<string> _fieldKeyList = new List<string>();
        /// <summary>
        /// Keys resolved to Field objects, filled during Validate; duplicate keys collapse here.
        /// </summary>
        private readonly Dictionary<string, Field> _fieldKeyDic = new Dictionary<string, Field>();

        /// <summary>
        /// 初始化校验，执行前可重写此函数，用于提取校验公式中的元数据配置内容，提高校验效率
        /// </summary>
        /// <param name="validateContext">校验上下文对象</param>
        /// <param name="ctx">上下文</param>
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            //不支持平台框架界面在不同实体上配置不同的字段，小心使用
            if (string.IsNullOrEmpty(this.Validation.Express) || this.Validation.Express.IndexOf(':') < 0)
            {
                throw new KDException("InitializeConfiguration",ResManager.LoadKDString("未配置要进行字段修改检查的字段，请先设置修改检查字段！", "00215132030033871", SubSystemType.BASE));
            }

            // Empty segments are dropped, so a trailing ';' is harmless.
            string[] fields = this.Validation.Express.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string field in fields)
            {
                string[] values = field.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                // Only segments with exactly two non-empty parts count; "A:B:C" and "A:" are
                // ignored, and the entity part is not used.
                if (values.Length == 2)
                {
                    _fieldKeyList.Add(values[1]);
                }
            }
            if (validateContext.BusinessInfo != null)
            {
                // EntityKey is set to the entity at index 0 of BusinessInfo, so the framework runs
                // this rule at that level.
                EntityKey = validateContext.BusinessInfo.GetEntity(0).Key;
            }

            base.InitializeConfiguration(validateContext, ctx);
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="dataEntities">要验证的数据包</param>
        /// <param name="validateContext">校验上下文对象</param>
        /// <param name="ctx">上下文</param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (this.Validation.LevelId == 1 && validateContext.IgnoreWarning)
            {
                return;
            }

            if (dataEntities == null || dataEntities.Length <= 0)
            {
                return;
            }

            //在单据界面需要增加审核状态检查，判断是否需要检查字段修改
            BillStatusField statusField = validateContext.BusinessInfo.GetBillStatusField();
            if (statusField == null)
            {
                // 没有设置了审核状态字段的不校验
                return;
            }

            // Only bills whose status value, read as a string, equals "C" are checked; all others
            // pass without errors.
            List<ExtendedDataEntity> filterDataEntities = dataEntities.Where(a => ObjectUtils.GetString(statusField.GetFieldValue(a.DataEntity)) == "C").ToList();
            if (filterDataEntities.Count <= 0)
            {
                return;
            }

            Field f;

            foreach (string fieldKey in _fieldKeyList)
            {
                //不支持平台框架界面在不同实体上配置不同的字段，小心使用
                f = validateContext.BusinessInfo.GetField(fieldKey);

                // Keys the business info can't resolve are skipped without an error.
                if (f != null)
                {
                    _fieldKeyDic[fieldKey] = f;
                }
            }

            // Nothing to check if no configured key resolved to a field.
            if (_fieldKeyDic.Count <= 0)
            {
                return;
            }


            foreach (var dataEntity in filterDataEntities)
            {
                ValidateDataEntities(validateContext, dataEntity);
            }
        }

        private void ValidateDataEntities(ValidateContext validateContext, ExtendedDataEntity checkDataEntity)
        {
            DynamicObject dataEntity = checkDataEntity.DataEntity;
            // The primary-key snapshot holds the row IDs per table, which are compared with the
            // current row counts below.
            var pkSnapshot = dataEntity.DynamicObjectType.GetPkSnapshot(dataEntity);
            // Parses only this bill into a fresh set, so FindByEntityKey returns just its rows.
            var parentExtendedDataEntitySet = CreateExtendedDataEntitySet(validateContext, dataEntity);

            // Grouping by entity lets each entity's rows and snapshot be examined once for all its
            // fields.
            IEnumerable<IGrouping<Entity, Field>> groupByEntityFields = _fieldKeyDic.Select(a => a.Value).GroupBy(a => a.Entity);

            foreach (IGrouping<Entity, Field> groupByEntityField in groupByEntityFields)
            {
                bool isCheckedEntryEntity = false;

                Entity entity = groupByEntityField.Key;
                List<Field> fields = groupByEntityField.ToList();
                ExtendedDataEntity[] extendDataEntities = parentExtendedDataEntitySet.FindByEntityKey(entity.Key);

                // 分录行增加则报错
                if (entity is Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity)
                {
                    foreach (PkSnapshot singleSnapshot in pkSnapshot.Snapshots)
                    {

                        // Only a snapshot whose table name matches the entity's table (ignoring
                        // case) is compared.
                        if (singleSnapshot == null || singleSnapshot.Oids == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(singleSnapshot.TableName) || !StringUtils.EqualsIgnoreCase(singleSnapshot.TableName, entity.TableName))
                        {
                            // 排除分录实体，或者分录标准的表和当前实体对应的表不匹配的情况
                            continue;
                        }

                        // Equal counts stop the search and fall through to the dirty-property
                        // check. E.g. 3 snapshot IDs against 4 current rows, or against 2, reports
                        // every field in the group and skips that check.
                        if (singleSnapshot.Oids.Length == extendDataEntities.Length)
                        {
                            // 没有层级变化，增加行则不校验
                            break;
                        }

                        foreach (Field field in fields)
                        {
                            AddError(validateContext, field, checkDataEntity);
                        }

                        isCheckedEntryEntity = true;
                        break;
                    }
                }

                // 分录行没有增加，数量没有变化的情况，才继续校验
                if (!isCheckedEntryEntity)
                {
                    // fields shrinks as each one is reported, so the scan ends once all have been
                    // reported.
                    foreach (ExtendedDataEntity extendDataEntity in extendDataEntities)
                    {
                        // 如果字段列表为空了，则不需要继续校验了
                        if (fields.Count <= 0)
                        {
                            break;
                        }

                        var itemDataEntity = extendDataEntity.DataEntity;

                        if (itemDataEntity == null)
                        {
                            continue;
                        }

                        List<IDataEntityProperty> dirtyProperties = itemDataEntity.DynamicObjectType.GetDirtyProperties(itemDataEntity, false).ToList();

                        foreach (var dirtyProperty in dirtyProperties)
                        {
                            for (int i = 0; i < fields.Count; i++)
                            {
                                Field field = fields[i];

                                // A matching dirty property reports the field and removes it; the
                                // break right after keeps the loop index valid. A field changed on
                                // rows 1 and 2 gives one error.
                                if (Equals(field.DynamicProperty, dirtyProperty))
                                {
                                    AddError(validateContext, field, checkDataEntity);
                                    fields.Remove(field);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void AddError(ValidateContext validateContext, Field field, ExtendedDataEntity checkDataEntity)
        {
            // The error carries code "E1" and a level taken directly from the rule's LevelId.
            validateContext.AddError(checkDataEntity,
                           new ValidationErrorInfo(
                           field.Key,
                           GetHeadPkValue(checkDataEntity.DataEntity),
                           checkDataEntity.DataEntityIndex,
                           checkDataEntity.RowIndex,
                           "E1",
                           string.Format(ResManager.LoadKDString("单据已审核，【{0}】字段不允许修改。", "00215132030033872", SubSystemType.BASE), field.Name),
                           field.Name,
                           (ErrorLevel)Validation.LevelId));
        }

        /// <summary>
        /// Wraps a single bill so its header and entry rows can be looked up by entity key.
        /// </summary>
        private ExtendedDataEntitySet CreateExtendedDataEntitySet(ValidateContext validateContext, DynamicObject dataEntity)
        {
            ExtendedDataEntitySet extendedDataEntitySet = new ExtendedDataEntitySet();
            extendedDataEntitySet.Parse(new List<DynamicObject>() { dataEntity }, validateContext.BusinessInfo);
            return extendedDataEntitySet;
        }
    }
}
