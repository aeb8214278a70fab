/*
 * Checks that a configured combination of field values is not repeated, first among the rows being
 * saved and then against rows already stored. InitializeConfiguration parses the Express string
 * into field keys, per-entity groups and three flags. Validate then groups rows by KeyHelper.Key
 * and reports repeats inside the batch as E20. Unless only the batch is checked, it copies the
 * rows into a temporary table, joins that table to the business tables and reports stored repeats
 * as E21. When the fields span several entities, the DiffEntity methods take over both steps, and
 * an error code is removed when its check finds nothing.
 */
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Kingdee.BOS.App.Core.Validation.EntryEntity
{
    using EntryEntity = Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity;

    /// <summary>
    /// 复合字段重复（按复合字段检查分录重复）检查器
    /// 如果复合字段重复数据集的会将那些重复的标记为错误信息
    /// </summary>
    public class CompositePKValidator : EntryEntityValidatorBase<CompositePKValidation>
    {
        #region 可重写属性
        /// <summary>
        /// 是否只检查分录
        /// </summary>
        protected virtual bool IsCheckEntryEntity { get; set; }

        /// <summary>
        /// Set from the third '|' section of Express. When true, a row whose configured fields are
        /// all blank is left out of both the in-batch grouping and the temporary table, so blank
        /// rows are not reported as repeats of each other.
        /// </summary>
        protected virtual bool IsCheckEmptyValue { get; set; }

        /// <summary>
        /// Set from the fourth '|' section of Express and copied into every KeyHelper.Key. When
        /// true, Key leaves the parent row id out of its hash and equality, so equal values under
        /// different parent rows still match. When false, the parent id only matters if
        /// IsCheckEntryEntity is also true.
        /// </summary>
        protected virtual bool IsCheckIsAllEntity { get; set; }
        #endregion

        /// <summary>
        /// One entry per distinct entity named in Express, in the order each entity first appears,
        /// holding that entity's field keys. The DiffEntity methods also record table names,
        /// suffixes and field-kind flags on these entries, so the entries carry state from one
        /// Validate call to the next. GetHeadEntityInfo takes the first entry, so the order of
        /// pairs in Express decides which table the cross-entity SQL treats as the head.
        /// </summary>
        private List<ValidateEntityInfo> _validateEntityInfos = new List<ValidateEntityInfo>();
        /// <summary>
        /// Becomes true when any configured field lies on a HeadEntity. While it stays false,
        /// DiffEntityGetEntityTempTableSql adds a join from the head table to each entity that has
        /// locale fields.
        /// </summary>
        private bool _isDiffEntityHasHead = false;
        /// <summary>
        /// 是否是表头和分录在不同实体
        /// 当前校验器字段集只在不同实体上时为true
        /// </summary>
        private bool IsHeadAndEntryDiffEntity { get; set; }

        /// <summary>
        /// 单据头实体
        /// </summary>
        private Entity _headEntity = null;
        /// <summary>
        /// These two fields hold the first EntryEntity named in Express. In the cross-entity check,
        /// that entity's rows are expanded into one key per row, its Seq property gives the row
        /// numbers shown in messages, and its row Id fills the temporary table's key column.
        /// </summary>
        private bool _isDiffEntityHasEntry = false;
        private Entity _diffEntityEntry;

        /// <summary>
        /// 当前校验实体是否为子单据体
        /// </summary>
        private bool isSubEntityEntry;

        /// <summary>
        /// Must run before Validate, because it fills FieldKeys, EntityKey, the entity groups and
        /// the three flags. Example: "[FEntity:FA;FEntity:FB]|[x=1]|[x=0]|[x=1]" gives FieldKeys
        /// {FA, FB}, one entity group, IsCheckEntryEntity true, IsCheckEmptyValue false and
        /// IsCheckIsAllEntity true.
        /// </summary>
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            // An Express string with no ':' cannot name any Entity:Field pair, so configuration
            // stops here with an exception before any state is changed.
            if (string.IsNullOrWhiteSpace(Validation.Express) ||
                Validation.Express.IndexOf(':') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行检查的字段，请先设置检查字段！", "002002030002332",
                    SubSystemType.BASE));
            }

            // The first section lists the fields. The next three sections are name=number flags
            // that are read only by their position, so a missing section leaves its flag at
            // whatever value it already had.
            string[] strs = Validation.Express.Split('|');
            // [FEntity:FField_xxx;FEntity1:FField_xxx]
            string firstStr = strs[0].Trim(new char[] { '[', ']' });
            string[] sections = firstStr.Split(';');

            // 此处不能使用array，因为array的大小是固定的，没法add
            IList<string> keys = new List<string>();
            string section;
            string entityKey;
            string fieldKey;
            ValidateEntityInfo validateEntityInfo;
            foreach (string s in sections)
            {
                // FEntity:FField_xxx
                section = s;
                // Skips empty parts and parts whose ':' comes first, such as ":FA", because these
                // have no entity key. A part such as "FEntity:" still passes and adds an empty
                // field key.
                if (string.IsNullOrWhiteSpace(section) || section.IndexOf(':') <= 0)
                {
                    continue;
                }

                // Only the first two parts of the split are used. For example, "A:B:C" gives
                // entity A and field B, and ":C" is dropped.
                entityKey = section.Split(':')[0];
                fieldKey = section.Split(':')[1];
                // After the loop, EntityKey holds the entity of the last pair. It is replaced
                // further down when more than one entity is involved.
                EntityKey = entityKey;
                // Keys are kept in Express order, including repeats. The position of each key
                // matters later: KeyHelper.Key compares values by position, and the SQL builders
                // treat the last key specially when placing commas.
                keys.Add(fieldKey);

                // The entity is looked up by key. A key that does not resolve gives whatever
                // GetEntity returns, and every pair with that result is grouped together.
                Entity entity = validateContext.BusinessInfo.GetEntity(entityKey);
                // Only the first HeadEntity found sets this flag. Later pairs leave it unchanged.
                if (!_isDiffEntityHasHead)
                {
                    if (entity is HeadEntity)
                    {
                        _isDiffEntityHasHead = true;
                    }
                }

                // Only the first EntryEntity is remembered. A second entry entity in Express still
                // gets its own group, but the row expansion and the row numbers use only this
                // first one.
                if (!_isDiffEntityHasEntry)
                {
                    if (entity is EntryEntity)
                    {
                        _isDiffEntityHasEntry = true;
                        _diffEntityEntry = entity;
                    }
                }
                // Groups are matched by entity reference. Two pairs on the same entity therefore
                // share one ValidateEntityInfo whose FieldKeys grow in Express order.
                validateEntityInfo = _validateEntityInfos.FirstOrDefault(i => i.Entity == entity);
                if (validateEntityInfo == null)
                {
                    _validateEntityInfos.Add(new ValidateEntityInfo()
                    {
                        Entity = entity,
                        FieldKeys = new List<string> { fieldKey }
                    });
                }
                else
                {
                    validateEntityInfo.FieldKeys.Add(fieldKey);
                }
            }

            // FieldKeys replaces whatever the validation held before. KeyHelper, CheckIsEmpty,
            // GetSqlParam and the temporary-table builders all read it.
            Validation.FieldKeys = keys.ToArray();

            // The second section sets IsCheckEntryEntity. Any nonzero integer after '=' means
            // true, 0 means false, and text that is not an integer leaves the flag unchanged;
            // "[x=2]" gives true and "[x=a]" changes nothing.
            if (strs.Length > 1)
            {
                string secondStr = strs[1].Trim(new char[] { '[', ']' });
                string[] isCheckEntry = secondStr.Split('=');
                if (isCheckEntry.Length > 1)
                {
                    int n = 0;
                    if (int.TryParse(isCheckEntry[1], out n))
                    {
                        this.IsCheckEntryEntity = n != 0;
                    }
                }
            }

            // The third section sets IsCheckEmptyValue, using the same name=number rule as above.
            if (strs.Length > 2)
            {
                string thirdStr = strs[2].Trim(new char[] { '[', ']' });
                string[] isCheckEntry = thirdStr.Split('=');
                if (isCheckEntry.Length > 1)
                {
                    int n = 0;
                    if (int.TryParse(isCheckEntry[1], out n))
                    {
                        this.IsCheckEmptyValue = n != 0;
                    }
                }
            }

            // The fourth section sets IsCheckIsAllEntity, using the same name=number rule as
            // above.
            if (strs.Length > 3)
            {
                string fourthStr = strs[3].Trim(new char[] { '[', ']' });
                string[] isCheckEntry = fourthStr.Split('=');
                if (isCheckEntry.Length > 1)
                {
                    int n = 0;
                    if (int.TryParse(isCheckEntry[1], out n))
                    {
                        this.IsCheckIsAllEntity = n != 0;
                    }
                }
            }

            // Fields on more than one entity send Validate to DiffEntityValidate. EntityKey is
            // then reset to the first entity of the business info, which GetMessage also reads.
            // DiffEntityHasRepeatedInDb likewise treats Entrys[0] as the head entity.
            if (_validateEntityInfos.Count > 1)
            {
                IsHeadAndEntryDiffEntity = true;
                EntityKey = validateContext.BusinessInfo.Entrys[0].Key;
            }

            // The base configuration runs last, so it sees the final EntityKey and FieldKeys.
            base.InitializeConfiguration(validateContext, ctx);
        }

        /// <summary>
        /// Holds the head-level entries of the data set. GetBillPKID looks them up by bill number,
        /// and they stay null until the three-argument overload below has run.
        /// </summary>
        private ExtendedDataEntity[] DataBillHeads;
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx, ExtendedDataEntitySet extendedDataEntitySet)
        {
            base.InitializeConfiguration(validateContext, ctx, extendedDataEntitySet);
            // Entries are found by the fixed entity key "FBillHead", not by the form's actual head
            // entity key.
            DataBillHeads = ExtendedDataEntitySet.FindByEntityKey("FBillHead");
        }

        /// <summary>
        /// Runs once per batch of rows of the EntityKey entity. Step one reports repeats inside the
        /// batch as E20. Step two, skipped when IsCheckEntryEntity is set, reports repeats against
        /// stored data as E21. Each step removes its own error code from the batch when it finds
        /// nothing.
        /// </summary>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // 如果是警告且当前操作忽略了警告
            if (Validation.LevelId == 1 && validateContext.IgnoreWarning)
                return;

            // An empty or null batch returns at once and leaves earlier errors in place.
            if (ListUtils.IsEmpty(dataEntities))
                return;

            // The cross-entity path runs both steps itself and returns, so nothing below runs for
            // it.
            if (IsHeadAndEntryDiffEntity)
            {
                DiffEntityValidate(dataEntities, validateContext, ctx);
                return;
            }

            // GetEntity resolves EntityKey, the entity whose rows this batch holds. Its kind
            // decides both the message wording and which database check runs.
            Entity entrieEntityInfo = GetEntity(EntityKey, validateContext.BusinessInfo);
            // 子单据体对应的主单据体
            Entity parentEntrieEntityInfo = null;
            // 用于记录子单据体是否通过代码替换了主单据体进行比较

            if (entrieEntityInfo is EntryEntity && entrieEntityInfo is SubEntryEntity)
            {
                // 如果是子单据体
                // 获取该子单据体对应的主单据体信息
                parentEntrieEntityInfo = ((SubEntryEntity)entrieEntityInfo).ParentEntity;
                // isSubEntityEntry is instance state. HasRepeatedDataInEntryEntity reads it to
                // choose SubRowIndex for row numbers, so it must be set here before that call.
                isSubEntityEntry = true;
            }
            else
            {
                isSubEntityEntry = false;
            }
            // keyValue 是违反校验规则的数据的Id
            List<RepeatItem> repeatItemList = new List<RepeatItem>();

            string errMessage = string.Empty;
            string headPkValue;
            // 开始从分录数据中找出复合字段重复的数据
            var keyHelper = new KeyHelper(Validation.FieldKeys, validateContext);
            keyHelper.IsCheckIsAllEntity = IsCheckIsAllEntity;
            keyHelper.IsCheckEntryEntity = IsCheckEntryEntity;
            // Fills repeatItemList with one RepeatItem per group of equal keys. KeyValue holds the
            // rows' Ids joined by ',' and RepeatRow holds their row numbers joined the same way.
            if (HasRepeatedDataInEntryEntity(keyHelper, dataEntities, validateContext, ref repeatItemList))
            {
                // for performance
                Dictionary<string, ExtendedDataEntity> dataId2ExtDataEntityDic = new Dictionary<string, ExtendedDataEntity>();
                // Rows are indexed by their Id text so each Id in a RepeatItem finds its row
                // directly. If two rows share the same Id text, the later one wins.
                foreach (var extDataEntity in dataEntities)
                {
                    dataId2ExtDataEntityDic[extDataEntity.DataEntity["Id"].ToString()] = extDataEntity;
                }

                foreach (RepeatItem item in repeatItemList)
                {
                    // EntityType 0 uses the configured description unchanged. Other types build a
                    // message naming the entity, the repeated row numbers and the field names
                    // joined by '+', for example rows "2,5" of fields "A+B".
                    if (entrieEntityInfo.EntityType == 0)
                    {
                        errMessage = Validation.Description;
                    }
                    else
                    {
                        if (!isSubEntityEntry)
                        {
                            errMessage = string.Format(ResManager.LoadKDString("{0}的{1}行中 {2}值重复，请检查。", "002002030013303", SubSystemType.BASE), entrieEntityInfo.Name, item.RepeatRow, keyHelper.FieldNames);
                        }
                        else
                        {
                            // The literal "{0}" is passed as an argument, so the formatted text
                            // still contains a {0} placeholder. Each row later fills that
                            // placeholder with its own parent-row number.
                            errMessage = string.Format(ResManager.LoadKDString("{0}第{1}行-{2}的{3}行 {4}值重复，请检查。", "002002030013306", SubSystemType.BASE),
                                                                                  parentEntrieEntityInfo.Name[base.Context.CurrentThread.CurrentCulture.LCID].ToString(),
                                                                                  "{0}",
                                                                                  entrieEntityInfo.Name[base.Context.CurrentThread.CurrentCulture.LCID],
                                                                                  item.RepeatRow, keyHelper.FieldNames);
                        }
                    }
                    // The prefix is added to the message for every RepeatItem, and the message is
                    // rebuilt from scratch each time around the loop.
                    errMessage = ResManager.LoadKDString("[在单据内]", "002002030031939", SubSystemType.BASE) + errMessage;
                    // Each Id in the group gets its own error on its own row. An Id that is not in
                    // this batch is skipped.
                    string[] keyValues = item.KeyValue.Split(',');
                    for (int i = 0; i < keyValues.Count(); i++)
                    {
                        ExtendedDataEntity row; // 违反规则的数据
                        if (dataId2ExtDataEntityDic.TryGetValue(keyValues[i], out row))
                        {
                            string newErrMessage2 = "";
                            // errmsg中的{0}用来标识夹带了第几行主单据体的数据
                            if (isSubEntityEntry)
                            {
                                // For a sub-entry row, the placeholder kept above becomes that
                                // row's parent Seq value, or the row's RowIndex+1 when the parent
                                // has no Seq property.
                                newErrMessage2 = string.Format(errMessage, GetSubEntityParentRow(entrieEntityInfo as SubEntryEntity, row));
                            }
                            // The error carries the display field keys, the head key, the row's
                            // indexes, code E20, the message prefixed with the bill number and the
                            // field titles. The level is taken from LevelId.
                            validateContext.AddError(row, new ValidationErrorInfo(Validation.DisplayToFieldKey, GetHeadPkValue( row.DataEntity), row.DataEntityIndex, row.RowIndex, "E20", GetMessage(row, validateContext, ObjectUtils.IsNullOrEmptyOrWhiteSpace(newErrMessage2) ? errMessage : newErrMessage2), GetTitle(validateContext), (ErrorLevel)Validation.LevelId));
                        }
                    }
                }
            }
            else
            {
                // No repeat in the batch clears any E20 left on these rows from an earlier run.
                validateContext.RemoveError(dataEntities, Validation.DisplayToFieldKey, 0, "E20");
            }

            // IsCheckEntryEntity limits the check to the batch itself, so the database step is
            // skipped.
            if (IsCheckEntryEntity) return;

            // The list is reused for the database results, which use a different KeyValue format:
            // one Id per item instead of a comma-joined list.
            repeatItemList.Clear();
            // 检查数据和现有数据在DB中的对比
            bool isHeadEntity = entrieEntityInfo is HeadEntity;
            // Head rows are checked one at a time with a parameterized query. Any other entity is
            // checked with a single temporary-table join for the whole batch.
            if (isHeadEntity)
            {
                // 按info里的扩展属性，校验配置里的主键字段在表头分录数据中是否重复
                // 获取主单据头数据
                int count = dataEntities.Count();
                for (int i = 0; i < count; i++)
                {
                    // The single row is wrapped in an array because CheckHeadFieldRepeatInDB reads
                    // its values and its key from element 0.
                    var judeEntityArr = new ExtendedDataEntity[] { dataEntities[i] };
                    // A head row whose configured fields are all blank is skipped, so no query
                    // runs for it.
                    if (IsCheckEmptyValue && CheckIsEmpty(validateContext, judeEntityArr[0]))
                    {
                        continue;
                    }
                    // 在info里的扩展属性语法中，id为配置的表头数据主键
                    CheckHeadFieldRepeatInDB(judeEntityArr, validateContext);
                }
            }
            else
            {
                // 按info里的扩展属性，校验配置里的主键字段在表体分录数据中是否重复
                if (HasRepeatedDataInEntryTable(ctx, dataEntities, validateContext, ref repeatItemList))
                {
                    //从数据库中查询出来的重复key
                    foreach (var item in repeatItemList)
                    {
                        // The same rule applies here as in the batch step: EntityType 0 uses the
                        // description unchanged, and other types name the row numbers and fields.
                        if (entrieEntityInfo.EntityType == 0)
                        {
                            //无明细单据错误提示中头部提示
                            errMessage = Validation.Description;
                        }
                        else
                        {
                            errMessage = string.Format(ResManager.LoadKDString("{0}: 第【{1}】行{2}在系统中出现重复。", "002002030008179", SubSystemType.BASE), Validation.Description, item.RepeatRow, keyHelper.FieldNames);
                        }
                        // Each database item carries one row Id taken from the temporary table.
                        // The Id is matched against the batch case-insensitively as text.
                        if (dataEntities.Any(p => StringUtils.EqualsIgnoreCase(p.DataEntity["Id"].ToString(), item.KeyValue)))
                        {
                            ExtendedDataEntity entity = dataEntities.Where(p => StringUtils.EqualsIgnoreCase(p.DataEntity["Id"].ToString(), item.KeyValue)).FirstOrDefault();
                            headPkValue = GetHeadPkValue(entity.DataEntity);
                            //加入错误信息
                            validateContext.AddError(dataEntities, new ValidationErrorInfo(Validation.DisplayToFieldKey, headPkValue, entity.DataEntityIndex, entity.RowIndex, "E21", GetMessage(entity, validateContext, errMessage), GetTitle(validateContext), Level));
                        }
                    }
                }
                else
                {
                    // No stored match clears any E21 left on this batch from an earlier run.
                    validateContext.RemoveError(dataEntities, Validation.DisplayToFieldKey, 0, "E21");
                }
            }
        }

        /// <summary>
        /// 判断表头和分录不在同一实体时重复情况
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        private void DiffEntityValidate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // Results are keyed by the bill's DataEntityIndex, so every error below goes to the
            // bill rather than to the entry row.
            Dictionary<int, List<RepeatItem>> repeatItems = new Dictionary<int, List<RepeatItem>>();
            // 先判断单据内部重复
            if (DiffEntityHasRepeatedInEntity(dataEntities, validateContext, ref repeatItems))
            {
                foreach (var repeatItem in repeatItems)
                {
                    // Finds the bill whose DataEntityIndex equals the dictionary key.
                    ExtendedDataEntity dataEntity = dataEntities.FirstOrDefault(d => d.DataEntityIndex == repeatItem.Key);
                    foreach (var item in repeatItem.Value)
                    {
                        // The message names the first entry entity and lists every configured
                        // field grouped by entity, in the form "Head:A+Entry:B".
                        string errMessage = string.Format(ResManager.LoadKDString("{0}的{1}行中 {2}值重复，请检查。", "002002030013303",
                                                           SubSystemType.BASE), _diffEntityEntry.Name, item.RepeatRow,
                                           GetValidateFieldName(validateContext));

                        // One error is added for each Id in the group.
                        string[] keyValues = item.KeyValue.Split(',');
                        foreach (var itemKey in keyValues)
                        {
                            validateContext.AddError(dataEntity,
                                                     new ValidationErrorInfo(Validation.DisplayToFieldKey,
                                                                             GetHeadPkValue(dataEntity.DataEntity),
                                                                             dataEntity.DataEntityIndex, dataEntity.RowIndex,
                                                                             "E20",
                                                                             GetMessage(dataEntity, validateContext, errMessage),
                                                                             GetTitle(validateContext), (ErrorLevel)Validation.LevelId));
                        }
                    }
                }
            }
            else
            {
                validateContext.RemoveError(dataEntities, Validation.DisplayToFieldKey, 0, "E20");
            }

            // As in Validate, IsCheckEntryEntity stops the check before the database step.
            if (IsCheckEntryEntity) return;

            // The dictionary is emptied so the database step starts fresh, since the in-batch
            // lists it held are no longer needed.
            repeatItems.Clear();
            // 判断与数据库中重复情况
            if (DiffEntityHasRepeatedInDb(dataEntities, validateContext, ctx, ref repeatItems))
            {
                foreach (var repeatItem in repeatItems)
                {
                    ExtendedDataEntity dataEntity = dataEntities.FirstOrDefault(d => d.DataEntityIndex == repeatItem.Key);
                    foreach (var item in repeatItem.Value)
                    {
                        string errMessage = string.Format(ResManager.LoadKDString("{0}: 第【{1}】行{2}在系统中出现重复。", "002002030008179",
                                                           SubSystemType.BASE), Validation.Description, item.RepeatRow,
                                           GetValidateFieldName(validateContext));
                        // GetHeadPkValue is read from the bill found above, so the bill whose
                        // DataEntityIndex matches the result gets the E21 error.
                        string headPkValue = GetHeadPkValue(dataEntity.DataEntity);
                        validateContext.AddError(dataEntities,
                                                 new ValidationErrorInfo(Validation.DisplayToFieldKey, headPkValue,
                                                                         dataEntity.DataEntityIndex, dataEntity.RowIndex,
                                                                         "E21", GetMessage(dataEntity, validateContext, errMessage),
                                                                         GetTitle(validateContext), Level));
                    }
                }
            }
            else
            {
                validateContext.RemoveError(dataEntities, Validation.DisplayToFieldKey, 0, "E21");
            }
        }

        /// <summary>
        /// 表头表体不在同一实体
        /// 且他们有重复
        /// </summary>
        private bool DiffEntityHasRepeatedInEntity(ExtendedDataEntity[] dataEntities, ValidateContext validateContext,
            ref Dictionary<int, List<RepeatItem>> repeatItems)
        {
            // A single bill with no entry-entity fields has only one key, so it cannot repeat
            // itself and the grouping is skipped.
            if (dataEntities.Count() == 1 && !_isDiffEntityHasEntry)
                return false;
            List<KeyHelper.Key> lists = new List<KeyHelper.Key>();
            // Builds one key per entry row of each bill, or one key per bill when no entry entity
            // is configured. The key's values are ordered as head fields, then sub-head fields,
            // then entry fields.
            foreach (var dataEntity in dataEntities)
            {
                var obj = dataEntity.DataEntity;
                int index = dataEntity.DataEntityIndex;
                List<object> values = new List<object>();
                // 表头
                ValidateEntityInfo headValidate = _validateEntityInfos.FirstOrDefault(i => i.Entity is HeadEntity);
                if (headValidate != null)
                {
                    foreach (var fieldKey in headValidate.FieldKeys)
                    {
                        var field = validateContext.BusinessInfo.GetField(fieldKey);
                        // The field's own DynamicProperty value is used here as it is, without the
                        // id substitution that KeyHelper applies to base-data and lot fields.
                        values.Add(field.DynamicProperty.GetValue(obj));
                    }
                }

                // A sub-head entity stores its fields in a collection on the bill, and only that
                // collection's first row is read.
                ValidateEntityInfo subHeadValidate = _validateEntityInfos.FirstOrDefault(i => i.Entity is SubHeadEntity);
                // 校验实体中包括多个表头
                if (subHeadValidate != null)
                {
                    var subHeadEntities = obj[subHeadValidate.Entity.EntryName] as DynamicObjectCollection;
                    // Index 0 requires the sub-head collection to have at least one row.
                    var subHeadEntity = subHeadEntities[0] as DynamicObject;
                    foreach (var fieldKey in subHeadValidate.FieldKeys)
                    {
                        var field = validateContext.BusinessInfo.GetField(fieldKey);
                        values.Add(field.DynamicProperty.GetValue(subHeadEntity));
                    }
                }
                ValidateEntityInfo entryValidate = _validateEntityInfos.FirstOrDefault(i => i.Entity is EntryEntity);
                // 有或可能有明细数据
                if (entryValidate != null)
                {
                    // Rows are read from the first entry entity's collection. ToList copies the
                    // rows so that IndexOf below gives each row's position.
                    var entryEntities = (obj[_diffEntityEntry.EntryName] as DynamicObjectCollection).ToList();
                    foreach (var entryEntity in entryEntities)
                    {
                        List<object> entryValues = new List<object>();
                        // The head values are copied into each row's list. Example: head FA="X"
                        // and entry FB values "1", "1", "2" give keys [X,1], [X,1] and [X,2], and
                        // the first two form a group.
                        entryValues.AddRange(values);
                        ValidateEntityInfo info0 = _validateEntityInfos.FirstOrDefault(i => i.Entity == _diffEntityEntry);
                        if (info0 != null)
                        {
                            foreach (var fieldKey in info0.FieldKeys)
                            {
                                var field = validateContext.BusinessInfo.GetField(fieldKey);
                                entryValues.Add(field.DynamicProperty.GetValue(entryEntity));
                            }
                            // The bill's DataEntityIndex goes into Key.ObjIndex and the row's
                            // position in the collection goes into Key.RowIndex, which is the
                            // reverse of how GetKey fills these two.
                            int objIndex = entryEntities.IndexOf(entryEntity);
                            // With IsCheckEntryEntity set, the key also records the entry row's
                            // parent Id, so only rows of the same bill can match unless
                            // IsCheckIsAllEntity is set.
                            lists.Add(new KeyHelper.Key(entryValues.ToArray(), entryEntity, obj, index, objIndex, IsCheckIsAllEntity, IsCheckEntryEntity));
                        }
                    }
                }
                else
                {
                    // 没有明细数据还是需要按照上文加入已存在key数组
                    lists.Add(new KeyHelper.Key(values.ToArray(), obj, obj, index, 0, IsCheckIsAllEntity, IsCheckEntryEntity));
                }
            }
            // GroupBy relies on Key.GetHashCode and Key.Equals. A group with more than one key is
            // a repeat, whether its rows come from one bill or from several.
            var repeats = lists.GroupBy(v => v).Where(v => v.Count() > 1).Select(v => v.ToArray()).ToList();
            foreach (var repeat in repeats)
            {
                List<RepeatItem> repeatItemList = new List<RepeatItem>();
                // Sets remove duplicates within a group. objIndexs collects the DataEntityIndex of
                // every bill involved.
                HashSet<int> objIndexs = new HashSet<int>();
                HashSet<string> dataIndexs = new HashSet<string>();
                HashSet<string> pkValues = new HashSet<string>();
                foreach (var key in repeat)
                {
                    // Blank rows are checked at the key's row position across all configured
                    // entities, so a row counts as blank only when its head, sub-head and entry
                    // values are all blank.
                    if (IsCheckEmptyValue && DiffEntityCheckIsEmpty(validateContext, key.WholeDataEntity, key.RowIndex))
                    {
                        continue;
                    }
                    // The row number starts as the 1-based position. If the entry row has the Seq
                    // property, its Seq value is used instead.
                    int rowIndex = key.RowIndex + 1;
                    var dataObj = key.DataEntity;
                    if (_isDiffEntityHasEntry && _diffEntityEntry.SeqDynamicProperty != null && dataObj.DynamicObjectType.Properties.ContainsKey(_diffEntityEntry.SeqDynamicProperty.Name))
                    {
                        rowIndex = Convert.ToInt32(dataObj[_diffEntityEntry.SeqDynamicProperty.Name]);
                    }
                    dataIndexs.Add(Convert.ToString(rowIndex));
                    // This is the Id of the entry row, or the bill's Id when no entry is
                    // configured.
                    pkValues.Add(Convert.ToString(dataObj["Id"]));
                    objIndexs.Add(key.ObjIndex);
                }
                // Each group produces one RepeatItem, built after all its rows have been read.
                repeatItemList.Add(new RepeatItem()
                {
                    RepeatRow = string.Join(",", dataIndexs),
                    KeyValue = string.Join(",", pkValues),
                });
                // The same RepeatItem list is attached to every bill in the group. For example, a
                // value shared by bills 0 and 3 adds the item under both keys.
                foreach (var objIndex in objIndexs)
                {
                    if (repeatItems.ContainsKey(objIndex))
                    {
                        // Concat builds a new list, so a list already stored under another bill is
                        // not changed.
                        repeatItems[objIndex] = repeatItems[objIndex].Concat(repeatItemList).ToList();
                    }
                    else
                    {
                        repeatItems.Add(objIndex, repeatItemList);
                    }
                }
            }
            return repeatItems.Any();
        }

        /// <summary>
        /// 是否表头不在同一实体时检查表头是否都为空
        /// 都为空返回时True，否则为False
        /// </summary>
        private bool DiffEntityCheckIsEmpty(ValidateContext validateContext, DynamicObject dataEntity, int rowIndex)
        {
            // Returns false at the first configured value that is not blank, and returns true only
            // when every field of every configured entity is blank at this row. A lot field is
            // judged by its text property, and a field that does not resolve is ignored.
            Entity entity;
            Field field;
            LotField lotField;
            string propertyName;
            object objValue;
            foreach (var item in _validateEntityInfos)
            {
                entity = item.Entity;
                foreach (var fieldKey in item.FieldKeys)
                {
                    field = validateContext.BusinessInfo.GetField(fieldKey);
                    if (field != null)
                    {
                        lotField = field as LotField;
                        propertyName = lotField != null ? lotField.TextPropertyName : field.PropertyName;
                        // 判断是否为空
                        if (entity is EntryEntity)
                        {
                            var entitys = dataEntity[entity.EntryName] as DynamicObjectCollection;
                            // Entry fields are read at rowIndex, so rowIndex must be within the
                            // entry collection.
                            objValue = entitys[rowIndex][propertyName];
                        }
                        else if (entity is SubHeadEntity)
                        {
                            var entitys = dataEntity[entity.EntryName] as DynamicObjectCollection;
                            // Sub-head fields are read from the first row of their collection,
                            // whatever the rowIndex.
                            objValue = entitys[0][propertyName];
                        }
                        else
                        {
                            objValue = dataEntity[propertyName];
                        }

                        // Any referenced object counts as filled, whatever its contents.
                        if (objValue is DynamicObject)
                        {
                            return false;
                        }

                        // Other values count as blank when their text is null, empty or
                        // whitespace, so 0 counts as filled because its text is "0".
                        if (!string.IsNullOrWhiteSpace(Convert.ToString(objValue)))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 表头表体不在同一实体
        /// 且与数据库中数据有重复
        /// </summary>
        private bool DiffEntityHasRepeatedInDb(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx,
            ref Dictionary<int, List<RepeatItem>> repeatItems)
        {
            // DataItem is a struct. It is passed by ref to the builder below so that the table
            // name and the SQL pieces it fills stay visible here.
            DataItem dataItem = default(DataItem);
            if (dataEntities.Length > 0)
            {
                // Only the first row's bill key is taken. The SQL then excludes that one bill from
                // the stored rows it compares against.
                dataItem.BillPkId = GetBillPKID(dataEntities[0]);
            }

            // _headEntity must be set before the SQL is built, because the locale joins and the
            // head-join ordering in DiffEntityGetEntitySelectSql both read it.
            _headEntity = validateContext.BusinessInfo.Entrys[0];
            // 构建选择SQL语句并执行
            DiffEntityCreateTemplateTable(dataEntities, validateContext, ctx, ref dataItem);
            // 检查数据的复合字段在数据库中是否重复
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, DiffEntityGetEntitySelectSql(dataItem)))
            {
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // Columns are read by position: column 1 is the row Id, used as KeyValue,
                        // and column 2 is the DataEntityIndex, used as the dictionary key.
                        string key = reader.GetValue<string>(1);
                        int index = reader.GetValue<int>(2);
                        // Results are gathered per bill, then per row Id. The first hit for an Id
                        // starts a RepeatItem, and later hits for the same Id add to its
                        // RepeatRow.
                        if (repeatItems.ContainsKey(index))
                        {
                            var item = repeatItems[index].FirstOrDefault(p =>
                                StringUtils.EqualsIgnoreCase(p.KeyValue, key));
                            if (item == null)
                            {
                                item = new RepeatItem
                                {
                                    KeyValue = key,
                                    RepeatRow = reader.GetValue<long>(0).ToString()
                                };
                                repeatItems[index].Add(item);
                            }
                            else
                            {
                                item.RepeatRow = $"{item.RepeatRow},{reader.GetValue<long>(1)}";
                            }
                        }
                        else
                        {
                            // The first hit for a bill starts its list with one item.
                            repeatItems.Add(index, new List<RepeatItem>
                            {
                                new RepeatItem
                                {
                                    KeyValue = key,
                                    RepeatRow = reader.GetValue<long>(0).ToString()
                                }
                            });
                        }
                    }
                    reader.Close();
                }
            }
            // The temporary table is dropped once the reader is done. The name is passed with the
            // base Context rather than ctx.
            TemporaryTableUtil.DeleteTemporaryTableName(Context, dataItem.TempEntityTableName);
            return repeatItems.Any();
        }

        /// <summary>
        /// Order matters here. Building the SQL fills BuildFieldList, which BuildDynamicType and
        /// the insert rows both depend on.
        /// </summary>
        private void DiffEntityCreateTemplateTable(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx,
            ref DataItem dataItem)
        {
            // 创建临时表,并插入被检查的数据
            string createTmpTableSql = DiffEntityGetEntityTempTableSql(validateContext, ctx, ref dataItem);
            DynamicObjectType type = BuildDynamicType(dataItem);
            DynamicObject[] objs = DiffEntityBuildInsertDynamicObjects(dataEntities, type, dataItem, validateContext);
            using (KDTransactionScope tranScope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // The table is created in its own RequiresNew scope, which completes at once,
                // before the rows are saved in the outer scope.
                using (KDTransactionScope requireNewScope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(ctx, createTmpTableSql);
                    requireNewScope.Complete();
                }

                IDbDriver dbDriver = new OLEDbDriver(ctx);
                OperateOption option = OperateOption.Create();
                // The BulkCopy option is set on the save of the temporary rows.
                option.SetVariableValue("BulkCopy", true);
                IDataManager manager = DataManagerUtils.GetDataManager(type, dbDriver, option);
                manager.Save(objs);
                tranScope.Complete();
            }
        }

        /// <summary>
        /// Builds the CREATE TABLE text and, along the way, fills dataItem with the columns, the
        /// per-table join conditions and the WHERE filter. DiffEntityGetEntitySelectSql later joins
        /// these pieces into one query.
        /// </summary>
        private string DiffEntityGetEntityTempTableSql(ValidateContext validateContext, Context ctx, ref DataItem dataItem)
        {
            var createSql = new StringBuilder();

            dataItem.BuildFieldList = new List<BuildField>();
            // 返回一个新类型，将数据库的表转换成类，如果指定了实体的存放表名则用实体的存放表名
            dataItem.DiffEntityOtherFields = new Dictionary<Entity, List<Field>>();
            dataItem.DiffEntityLocaleFields = new Dictionary<Entity, List<Field>>();
            //临时表通过切分表列来构建
            dataItem.DiffEntitySplitTableFields = new Dictionary<Entity, List<Field>>();
            // 字段连接条件
            dataItem.DiffEntityFieldJoinCondition = new Dictionary<Entity, string>();
            // 辅助属性连接条件
            dataItem.DiffEntityLocaleFieldJoinCondition = new Dictionary<string, string>();
            // 切分表语句列
            dataItem.DicSplitTableConditon = new Dictionary<string, string>();

            dataItem.TempEntityTableName = TemporaryTableUtil.CreateTemporaryTableName(ctx);
            dataItem.DtTemplateTable = new DataTable() { TableName = dataItem.TempEntityTableName };
            Entity pkEntity = DiffEntityGetPkEntity(validateContext);
            // The row-number column is named after the key entity's Seq field key, for example
            // "FRowIndex_FSeq", or "FRowIndex_PK" when the entity has no Seq field.
            dataItem.TempRowNoColumnName = string.Format("FRowIndex_{0}", string.IsNullOrWhiteSpace(pkEntity.SeqFieldKey) ? "PK" : pkEntity.SeqFieldKey);
            // The temporary key column reuses the key entity's own key-column name, so the join
            // conditions can compare the same column name on both tables.
            dataItem.TempEntityPkIdColumnName = pkEntity.EntryPkFieldName;
            dataItem.DataEntityIndexColumnName = "FDataEntityIndex_ForResult";

            createSql.AppendLine(string.Format(" create table {0}(", dataItem.TempEntityTableName));
            createSql.AppendLine(string.Format(" {0} INT NOT NULL DEFAULT(0), ", dataItem.TempRowNoColumnName));
            // 返回Int类型，数据库里为int类型
            dataItem.BuildFieldList.Add(new BuildField()
            {
                type = typeof(Int32),
                name = dataItem.TempRowNoColumnName
            });

            Form form = validateContext.BusinessInfo.GetForm();
            // The key column's database type and its default come from the form's key type: '' for
            // a string key and 0 for any other.
            createSql.AppendLine(string.Format("{0} {1} NOT NULL DEFAULT({2}),", pkEntity.EntryPkFieldName, form.GetPkFieldDbType(), form.GetPkFieldType() == typeof(String) ? "''" : "0"));
            dataItem.BuildFieldList.Add(new BuildField()
            {
                type = pkEntity.PkFieldType,
                name = pkEntity.EntryPkFieldName,
                key = pkEntity.EntryPkFieldName
            });
            createSql.AppendLine(string.Format("{0} INT NOT NULL DEFAULT(0),", dataItem.DataEntityIndexColumnName));
            dataItem.BuildFieldList.Add(new BuildField()
            {
                type = typeof(int),
                name = dataItem.DataEntityIndexColumnName,
                key = dataItem.DataEntityIndexColumnName,
            });

            // The three fixed columns come first in InsertFieldList, ahead of the field columns.
            dataItem.InsertFieldList += string.Format("{0},{1},{2},", dataItem.TempRowNoColumnName, pkEntity.EntryPkFieldName, dataItem.DataEntityIndexColumnName);
            Field validField;
            // Walks the fields entity by entity. Each field adds a column and a BuildField, then
            // goes into one of three groups: locale, split table, or other.
            foreach (var item in _validateEntityInfos)
            {
                Entity subEntity = item.Entity;
                foreach (var validateEntryFieldKey in item.FieldKeys)
                {
                    // 不包含辅助属性字段、基础资料字段及文本四个字段、关联查询字段
                    validField = DiffEntityGetField(validateContext, validateEntryFieldKey);
                    if (validField != null)
                    {
                        // A comma is added after each field column except the one whose key equals
                        // the last FieldKey.
                        dataItem.InsertFieldList += string.Format("{0}{1}", validField.FieldName,
                            StringUtils.EqualsIgnoreCase(validField.Key, Validation.FieldKeys.LastOrDefault()) ? string.Empty : ",");
                        // 构造临时表字段定义
                        createSql.AppendLine(string.Format("{0}{1}", validField.ToDbStatement(),
                            ","));

                        // A lot field's column comes from its text column. The field is replaced
                        // by a TextField over that column for the grouping below.
                        if (validField is LotField)
                        {
                            LotField lotField = (LotField)validField;
                            TextField textField = new TextField();
                            textField.FieldName = lotField.TextFieldName;
                            textField.Key = lotField.Key;
                            textField.Editlen = lotField.Editlen;

                            dataItem.BuildFieldList.Add(new BuildField()
                            {
                                type = lotField.TextDynamicProperty.PropertyType,
                                name = lotField.TextFieldName,
                                key = validField.Key
                            });
                            validField = textField;
                        }
                        else if (validField is BaseDataField)
                        {
                            var baseDataField = (validField) as BaseDataField;
                            dataItem.BuildFieldList.Add(new BuildField()
                            {
                                type = baseDataField.RefIDDynamicProperty.PropertyType,
                                name = validField.FieldName,
                                key = validField.Key
                            });
                        }
                        else if (validField is RelatedFlexGroupField)
                        {
                            // Sets FieldType to int on the field object returned by GetField,
                            // after its column definition has already been written.
                            validField.FieldType = (int)SqlStorageType.SqlInt;
                            var rFField = (validField) as RelatedFlexGroupField;
                            dataItem.BuildFieldList.Add(new BuildField()
                            {
                                type = rFField.RefIDDynamicProperty.PropertyType,
                                name = validField.FieldName,
                                key = validField.Key
                            });
                        }
                        else
                        {
                            dataItem.BuildFieldList.Add(new BuildField()
                            {
                                type = validField.DynamicProperty.PropertyType,
                                name = validField.FieldName,
                                key = validField.Key
                            });
                        }

                        // A locale field marks its entity as not all split. Its join goes through
                        // the entity table's "_L" table.
                        if (IsLocaleField(validateEntryFieldKey))
                        {
                            if (dataItem.DiffEntityLocaleFields.ContainsKey(subEntity))
                            {

                                dataItem.DiffEntityLocaleFields[subEntity].Add(validField);
                            }
                            else
                            {
                                dataItem.DiffEntityLocaleFields.Add(subEntity, new List<Field> { validField });
                            }
                            dataItem.HasLocaleField = true;
                            item.IsAllSplit = false;
                        }
                        // 如果存在切分表的情况下，则需要记录切分字段名
                        else if (validField.Suffix != null)
                        {
                            // A split-table field marks its entity as not all locale and records
                            // each distinct suffix.
                            item.IsAllLocale = false;
                            if (!item.SuffixList.Exists(s => s == validField.Suffix))
                            {
                                item.SuffixList.Add(validField.Suffix);
                            }

                            if (dataItem.DiffEntitySplitTableFields.ContainsKey(subEntity))
                            {
                                dataItem.DiffEntitySplitTableFields[subEntity].Add(validField);
                            }
                            else
                            {
                                dataItem.DiffEntitySplitTableFields.Add(subEntity,
                                    new List<Field> { validField });
                            }
                        }
                        else
                        {
                            // A normal field marks its entity as neither all split nor all locale.
                            item.HasNormalField = true;
                            item.IsAllSplit = false;
                            item.IsAllLocale = false;
                            if (dataItem.DiffEntityOtherFields.ContainsKey(subEntity))
                            {
                                dataItem.DiffEntityOtherFields[subEntity].Add(validField);
                            }
                            else
                            {
                                dataItem.DiffEntityOtherFields.Add(subEntity, new List<Field> { validField });
                            }
                        }
                    }
                }

                // An entity with no normal fields is reached through its first split table or its
                // "_L" table. For example, table T_X with suffix "A" gives "T_X_A". Otherwise the
                // alias is used, or the table name when there is no alias.
                if (!item.HasNormalField)
                {
                    if (item.SuffixList.Any())
                    {
                        var suffix = item.SuffixList.First();
                        item.TableName = string.Format("{0}_{1}", subEntity.TableName, suffix);
                    }
                    else
                    {
                        item.TableName = string.Format("{0}_L", subEntity.TableName);
                    }
                }
                else
                {
                    item.TableName = GetDefaultTableName(subEntity);
                }
            }

            // Substring(0, 30) limits the constraint name to 30 characters and requires the
            // temporary table name to be at least 26 characters long.
            string tempPkName = $@"PK_{dataItem.TempEntityTableName}".Substring(0, 30);
            createSql.AppendLine(string.Format(" CONSTRAINT {0} PRIMARY KEY ({1})", tempPkName, dataItem.TempEntityPkIdColumnName));

            #region 建立表之间的联系
            createSql.AppendLine(");");

            // Builds locale join conditions keyed by table text. Each field compares the temporary
            // table with the "_L" table and treats two NULLs as equal.
            foreach (var item in dataItem.DiffEntityLocaleFields)
            {
                //目标表类型为辅助资料
                var targetLocaleTable = item.Key.TableName + "_L";
                //目标表类型为主表或子表
                var targetTable = GetDefaultTableName(item.Key);
                //源子表名与目标子表(辅助、主或子表)连接
                var joinTable = item.Key.TableName + $" {targetTable}";
                foreach (var locFields in item.Value)
                {
                    // The pattern "(t.F = l.F OR t.F IS NULL AND l.F IS NULL)" lets two NULL
                    // values match, which plain '=' would not. " AND " is added after every field
                    // except the last.
                    var queryStr = " ({1}.{0} = {2}.{0} OR {1}.{0} IS NULL AND {2}.{0} IS NULL) {3}".FormatWith(
                                locFields.FieldName, dataItem.TempEntityTableName, targetLocaleTable,
                                locFields == item.Value.LastOrDefault() ? string.Empty : " AND "
                                );
                    if (dataItem.DiffEntityLocaleFieldJoinCondition.ContainsKey(targetLocaleTable))
                        dataItem.DiffEntityLocaleFieldJoinCondition[targetLocaleTable] += queryStr;
                    else
                        dataItem.DiffEntityLocaleFieldJoinCondition.Add(targetLocaleTable, queryStr);
                }
                //分录+字段
                var sEntityInfo = GetEntityInfoByEntity(item.Key);
                // When the entity also has normal fields, the "_L" table is tied to the entity's
                // main table by its key column.
                if (sEntityInfo.HasNormalField)
                {
                    dataItem.DiffEntityLocaleFieldJoinCondition[targetLocaleTable] += string.Format("AND {0}.{1} = {2}.{1} ",
                                                                                                     targetTable,
                                                                                                     item.Key.EntryPkFieldName,
                                                                                                     targetLocaleTable);
                }

                // 全辅助
                if (sEntityInfo.IsAllLocale)
                {
                    // For an entity that has only locale fields, the main table is joined through
                    // the "_L" table on the entity key.
                    var queryStr2 = $"{targetLocaleTable}.{sEntityInfo.Entity.EntryPkFieldName} = {targetTable}.{sEntityInfo.Entity.EntryPkFieldName} ";
                    if (dataItem.DiffEntityLocaleFieldJoinCondition.ContainsKey(joinTable))
                        dataItem.DiffEntityLocaleFieldJoinCondition[joinTable] += queryStr2;
                    else
                        dataItem.DiffEntityLocaleFieldJoinCondition.Add(joinTable, queryStr2);
                }


                // Without head fields, the head table must still be joined so that the head key
                // and the head filters resolve. It is joined to each locale entity on the head
                // key.
                if (!_isDiffEntityHasHead)
                {
                    //目标表类型为主表或子表
                    var headTargetTable = GetDefaultTableName(_headEntity);
                    //源子表名与目标子表(辅助、主或子表)连接
                    var headJoinTable = _headEntity.TableName + $" {headTargetTable}";
                    var headQueryStr = "{0}.{1} = {2}.{1} {3}".FormatWith(
                        headTargetTable, _headEntity.EntryPkFieldName, targetTable, item.Key == dataItem.DiffEntityLocaleFields.Last().Key ? string.Empty : " AND ");
                    if (dataItem.DiffEntityLocaleFieldJoinCondition.ContainsKey(headJoinTable))
                        dataItem.DiffEntityLocaleFieldJoinCondition[headJoinTable] += headQueryStr;
                    else
                        dataItem.DiffEntityLocaleFieldJoinCondition.Add(headJoinTable, headQueryStr);
                }
            }

            // Normal fields join the temporary table to each entity's table under that entity's
            // table name. NULLs match NULLs here too.
            foreach (var item in dataItem.DiffEntityOtherFields)
            {
                var dataSubEntry = item.Key;

                foreach (var field in item.Value)
                {
                    var queryStr =
                        " ({2}.{0}={3}.{0} OR {2}.{0} IS NULL AND {3}.{0} IS NULL) {1} ".FormatWith(
                            field.FieldName, field == item.Value.LastOrDefault() ? string.Empty : " AND ", dataItem.TempEntityTableName,
                            GetTableName(dataSubEntry));
                    if (dataItem.DiffEntityFieldJoinCondition.ContainsKey(dataSubEntry))
                    {
                        dataItem.DiffEntityFieldJoinCondition[dataSubEntry] += queryStr;
                    }
                    else
                    {
                        dataItem.DiffEntityFieldJoinCondition.Add(dataSubEntry, queryStr);
                    }
                }
            }

            // Split fields are keyed by the split table name, and the conditions for one table are
            // joined with " AND ".
            foreach (var item in dataItem.DiffEntitySplitTableFields)
            {
                foreach (var field in item.Value)
                {
                    var queryStr =
                        @" ({1}.{0}={2}.{0} OR {1}.{0} IS NULL AND {2}.{0} IS NULL) ".FormatWith(
                            field.FieldName,
                            dataItem.TempEntityTableName,
                            field.TableName);

                    var key = field.TableName;
                    if (dataItem.DicSplitTableConditon.ContainsKey(key))
                    {
                        dataItem.DicSplitTableConditon[key] += " AND " + queryStr;
                    }
                    else
                    {
                        dataItem.DicSplitTableConditon.Add(key, queryStr);
                    }
                }
            }

            #endregion

            #region 构造检查数据的过滤条件

            // The WHERE filter starts by excluding stored rows with the same key as the temporary
            // row, so a row that is being saved again does not match itself.
            dataItem.FieldWhereCondition = string.Format(" {0}.{1} <> {2}.{1} ", dataItem.TempEntityTableName,
                                                          pkEntity.EntryPkFieldName, GetTableName(pkEntity));

            if (!string.IsNullOrWhiteSpace(dataItem.BillPkId))
            {
                var validateForm = validateContext.BusinessInfo.GetForm();
                // A string bill key is quoted, with any ' doubled. For example, O'K becomes
                // 'O''K'. A numeric key is inserted as it is.
                var billPkId = validateForm.PkFieldType == EnumPkFieldType.STRING ? string.Format("'{0}'", dataItem.BillPkId.Replace("'", "''")) : dataItem.BillPkId;
                WhereConditionAnd(ref dataItem.FieldWhereCondition);
                dataItem.FieldWhereCondition += string.Format(" {2}.{0} <> {1}", validateForm.PkFieldName,
                    billPkId, GetHeadTableName());
            }
            // Every entity group except the first is tied to the head table by the form key
            // column, so all matched rows belong to one stored bill.
            foreach (var item in _validateEntityInfos)
            {
                var validateForm = validateContext.BusinessInfo.GetForm();
                if (item != GetHeadEntityInfo())
                {
                    WhereConditionAnd(ref dataItem.FieldWhereCondition);
                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                    string.Format(" {2}.{0} = {1}.{0}",
                                                                   validateForm.PkFieldName,
                                                                   item.IsAllLocale ? GetDefaultTableName(item.Entity) : GetTableName(item.Entity),
                                                                   GetHeadTableName());
                }
            }

            // For an entity with only split fields, the first split table acts as its base, and
            // each further split table is tied to it by the entity key.
            foreach (var item in dataItem.DiffEntitySplitTableFields)
            {
                var validateEntity = item.Key;
                var info = GetEntityInfoByEntity(validateEntity);
                //保证至少留着第一个切分表与基表连接
                if (info.IsAllSplit)
                {
                    if (info.SuffixList.Count > 1)
                    {
                        var suffix0 = info.SuffixList.First();
                        // Removing the first suffix changes info.SuffixList itself, and that list
                        // lives in _validateEntityInfos.
                        info.SuffixList.Remove(suffix0);
                        foreach (var suffix in info.SuffixList)
                        {
                            WhereConditionAnd(ref dataItem.FieldWhereCondition);
                            dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                            string.Format(" {0}.{1} = {2}.{1} ",
                                                                           validateEntity.TableName + "_" + suffix,
                                                                           validateEntity.EntryPkFieldName,
                                                                           GetTableName(validateEntity));
                        }
                    }
                }
                else
                    foreach (var fieldParam in item.Value)
                    {
                        // For an entity with mixed field kinds, each split table is tied to the
                        // entity's main table and, if the entity also has locale fields, to its
                        // "_L" table.
                        if (dataItem.DiffEntityOtherFields.Count > 0)
                        {

                            WhereConditionAnd(ref dataItem.FieldWhereCondition);
                            dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                            string.Format(" {0}.{1} = {2}.{1} ", fieldParam.TableName,
                                                                           validateEntity.EntryPkFieldName,
                                                                           GetTableName(validateEntity));
                        }

                        if (dataItem.DiffEntityLocaleFields.Any(
                                        e => e.Key == validateEntity))
                        {
                            WhereConditionAnd(ref dataItem.FieldWhereCondition);
                            dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                            string.Format(" {0}.{1} = {2}.{1} ", fieldParam.TableName,
                                                                           validateEntity.EntryPkFieldName,
                                                                           validateEntity.TableName + "_L");
                        }
                    }
            }

            // When the key entity is the head, stored rows are limited to this form's Id, and the
            // Id is inserted as a literal in quotes.
            if (!string.IsNullOrWhiteSpace(validateContext.BusinessInfo.GetForm().FormIdFieldName))
            {
                if (pkEntity.Equals(_headEntity))
                {
                    WhereConditionAnd(ref dataItem.FieldWhereCondition);
                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                    string.Format(" {0}.{1}='{2}' ",
                                                                    GetTableName(pkEntity),
                                                                    validateContext.BusinessInfo.GetForm().FormIdFieldName, validateContext.BusinessInfo.GetForm().Id);
                }
            }
            // When the bill-number field is one of the normal fields, stored bills with a blank
            // number are left out.
            var fieldNo = validateContext.BusinessInfo.GetBillNoField();
            if (fieldNo != null)
            {
                if (dataItem.DiffEntityOtherFields.Values.Any(v => v.Contains(fieldNo)))
                {
                    WhereConditionAnd(ref dataItem.FieldWhereCondition);
                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                    string.Format(" ISNULL({0}.{1},' ') <> ' ' ", GetHeadTableName(), fieldNo.FieldName);
                }
            }

            // Locale rows are limited to the current thread culture's LCID.
            if (dataItem.HasLocaleField)
            {
                foreach (var item in dataItem.DiffEntityLocaleFields)
                {
                    WhereConditionAnd(ref dataItem.FieldWhereCondition);
                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                    string.Format(" {0}.FLocaleID={1}", item.Key.TableName + "_L", System.Globalization.CultureInfo.CurrentCulture.LCID);
                }
            }
            #endregion

            return createSql.ToString();
        }

        /// <summary>
        /// Builds one temporary row per entry row of each bill, or one per bill when no entry
        /// entity is configured. Each row's values are filled column by column from BuildFieldList.
        /// </summary>
        private DynamicObject[] DiffEntityBuildInsertDynamicObjects(ExtendedDataEntity[] dataEntities,
            DynamicObjectType type, DataItem dataItem, ValidateContext validateContext)
        {
            // 排除特殊的字段，如辅助属性，基础字段，分裂表等，通过实体的存放表名创建地址表名
            var baseEntityInfo = validateContext.BusinessInfo;
            var form = baseEntityInfo.GetForm();
            var objs = new DynamicObjectCollection(type);

            ValidateEntityInfo entryInfo = _validateEntityInfos.FirstOrDefault(e => e.Entity is EntryEntity);
            // The row number runs across the whole batch. For example, two bills with 2 and 3 rows
            // give numbers 1 to 5, and blank rows skipped below take no number.
            int rowNoIndex = 1;
            for (int i = 0; i < dataEntities.Length; i++)
            {
                var extDataEntity = dataEntities[i];
                var dataEntity = extDataEntity.DataEntity;
                // Without an entry entity, each bill contributes exactly one row, at index 0.
                int entryRow = 1;
                if (entryInfo != null)
                {
                    var entryEntities = (dataEntity[entryInfo.Entity.EntryName] as DynamicObjectCollection).ToList();
                    entryRow = entryEntities.Count;
                }
                for (int k = 0; k < entryRow; k++)
                {
                    if (IsCheckEmptyValue && DiffEntityCheckIsEmpty(validateContext, dataEntity, k))
                    {
                        continue;
                    }
                    var insertRow = new DynamicObject(type);
                    foreach (var buildField in dataItem.BuildFieldList)
                    {
                        // Finds the object that holds this field: the entry row k, the first
                        // sub-head row, or the bill itself. This is null for the fixed columns,
                        // which have no field key.
                        var objdDataEntity = DiffEntityGetDynamicObject(dataEntity, buildField.key, k);

                        if (StringUtils.EqualsIgnoreCase(buildField.name, dataItem.TempRowNoColumnName))
                        {
                            insertRow[buildField.name] = rowNoIndex;
                            rowNoIndex += 1;
                        }
                        else if (StringUtils.EqualsIgnoreCase(buildField.name, dataItem.TempEntityPkIdColumnName))
                        {
                            // The key column gets the entry row's Id, or the bill's Id when no
                            // entry entity exists, which matches the key entity chosen by
                            // DiffEntityGetPkEntity.
                            insertRow[buildField.name] = _isDiffEntityHasEntry ? (dataEntity[_diffEntityEntry.EntryName] as DynamicObjectCollection)[k]["Id"] : dataEntity["Id"];
                        }
                        else if (StringUtils.EqualsIgnoreCase(buildField.name, dataItem.DataEntityIndexColumnName))
                        {
                            insertRow[buildField.name] = extDataEntity.DataEntityIndex;
                        }
                        else if (StringUtils.EqualsIgnoreCase(buildField.name, form.MasterPKFieldName))
                        {
                            insertRow[buildField.name] = form.MasterIdDynamicProperty.GetValue(objdDataEntity);
                        }
                        else
                        {
                            var field = baseEntityInfo.GetField(buildField.key);
                            if (field is LotField)
                            {
                                //特殊处理展示字段
                                LotField lotField = (LotField)field;
                                // For a lot value that is an object, the display property named by
                                // SrcDisplayFieldName is stored. If no such property name is
                                // found, the column is left unset.
                                var fieldValue = lotField.GetFieldValue(objdDataEntity);
                                if (fieldValue is DynamicObject)
                                {
                                    var dyObj = fieldValue as DynamicObject;
                                    var nameProperty = lotField.GetRefPropertyNameByKey(lotField.SrcDisplayFieldName);
                                    if (!string.IsNullOrWhiteSpace(nameProperty))
                                        insertRow[buildField.name] = dyObj[nameProperty];
                                }
                                else
                                    insertRow[buildField.name] = lotField.GetFieldValue(objdDataEntity);
                            }
                            else if (field is BaseDataField)
                            {
                                //基础资料字段
                                var baseDataField = (field) as BaseDataField;
                                insertRow[buildField.name] = baseDataField.RefIDDynamicProperty.GetValue(objdDataEntity);
                            }
                            else if (field is RelatedFlexGroupField)
                            {
                                //关联关系字段
                                var rFField = (field) as RelatedFlexGroupField;
                                insertRow[buildField.name] = rFField.RefIDDynamicProperty.GetValue(objdDataEntity);
                            }
                            else if (field is MultiLangTextField)
                            {
                                //特殊处理多语言字段
                                var fieldv = field.DynamicProperty.GetValue<LocaleValue>(objdDataEntity);
                                // A blank multi-language value is stored as a single space.
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldv))
                                {
                                    insertRow[buildField.name] = " ";
                                }
                                else
                                {
                                    insertRow[buildField.name] = fieldv.ToString();
                                }
                            }
                            else
                            {
                                var fieldValue = field.DynamicProperty.GetValue(objdDataEntity);
                                // Strings are trimmed, and empty or whitespace values become a
                                // single space, the same substitution GetFieldValue and
                                // CreatBuilkInSertTable apply.
                                if (buildField.type == typeof(String))
                                {
                                    if (fieldValue != null)
                                    {
                                        fieldValue = (fieldValue as string).Trim();
                                    }
                                    fieldValue = ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue) ? " " : fieldValue;
                                }
                                insertRow[buildField.name] = fieldValue;
                            }
                        }
                    }

                    objs.Add(insertRow);
                }
            }
            return objs.ToArray();
        }

        /// <summary>
        /// 取单据头的内码
        /// </summary>
        private string GetBillPKID(ExtendedDataEntity dataEntity)
        {
            // Returns null for a null row, and an empty string when no head entry has the same
            // bill number (compared case-insensitively). Requires DataBillHeads to have been set
            // by the three-argument InitializeConfiguration.
            if (ObjectUtils.IsNullOrEmpty(dataEntity))
            {
                return null;
            }
            string billPkId = string.Empty;
            ExtendedDataEntity billHead = DataBillHeads.Where(n => StringUtils.EqualsIgnoreCase(n.BillNo, dataEntity.BillNo)).FirstOrDefault();
            if (!ObjectUtils.IsNullOrEmpty(billHead) && billHead.DataEntity != null)
            {
                billPkId = Convert.ToString(billHead.DataEntity["Id"]);
            }
            return billPkId;
        }

        /// <summary>
        /// 检查表头字段在数据库中是否重复
        /// </summary>
        private void CheckHeadFieldRepeatInDB(ExtendedDataEntity[] dataEntities, ValidateContext validateContext)
        {
            // Counts stored bills of this form whose configured head fields equal the first row's
            // values, leaving out the row's own key. Any result adds E21 to the row, and no result
            // removes it.
            QueryBuilderParemeter queryParam = new QueryBuilderParemeter();
            queryParam.FormId = validateContext.BusinessInfo.GetForm().Id;
            // Only the constant 1 is selected, because the check needs only the number of matches.
            queryParam.SelectItems.Add(new SelectorConstItemInfo("1"));
            string filter = "";
            string[] fieldKeys = Validation.FieldKeys;
            List<SqlParam> sqlParams = new List<SqlParam>();
            Form form = validateContext.BusinessInfo.GetForm();
            KDDbType dbType;
            // A field with a value becomes "F=@F". A blank string field matches NULL, '' or ' ',
            // and any other blank field matches NULL. For example, FA="X" with FB blank gives
            // "FA=@FA AND ( FB IS NULL OR FB = '' OR FB = ' ' )".
            for (int i = 0; i < fieldKeys.Length; i++)
            {
                SqlParam sqlParam = GetSqlParam(fieldKeys[i], validateContext, dataEntities, out dbType);
                if (sqlParam != null)
                {
                    sqlParams.Add(sqlParam);
                    if (i != fieldKeys.Length - 1)
                    {
                        filter += string.Format("{0}=@{0} AND ", fieldKeys[i]);
                    }
                    else
                    {
                        filter += string.Format("{0}=@{0} ", fieldKeys[i]);
                    }
                }
                else
                {
                    if (dbType == KDDbType.AnsiString || dbType == KDDbType.String)
                    {
                        filter += string.Format("( {0} IS NULL OR {0} = '' OR {0} = ' ' )", fieldKeys[i]);
                    }
                    else
                    {
                        filter += string.Format("{0} IS NULL ", fieldKeys[i]);
                    }
                    if (i != fieldKeys.Length - 1)
                    {
                        filter += " AND ";
                    }
                }
            }
            // Limits the search to this form's Id when the form has a form-id column.
            if (!ObjectUtils.IsNullOrEmpty(validateContext.BusinessInfo.GetForm().FormIdFieldName))
            {
                filter += string.Format(" AND {0}=@{0}", validateContext.BusinessInfo.GetForm().FormIdFieldName);
                sqlParams.Add(new SqlParam("@" + form.FormIdFieldName, KDDbType.AnsiString, queryParam.FormId));
            }
            BillStatusField billStatusField = validateContext.BusinessInfo.GetBillStatusField();
            // Stored bills whose status column holds 'Z' are left out.
            if (billStatusField != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(billStatusField.FieldName))
            {
                filter += string.Format(" AND {0} <> 'Z'", billStatusField.FieldName);
            }
            // The query always ends by excluding the row's own key, so a bill that is being saved
            // again does not match itself.
            queryParam.FilterClauseWihtKey = string.Format("{0} AND {1}<>@{1}", filter, form.PkFieldName);
            form.GetPkFieldType();
            // The key parameter is typed from the form's key type: AnsiString for a string key and
            // Int64 for any other.
            if (form.PkFieldType == EnumPkFieldType.STRING)
            {
                sqlParams.Add(new SqlParam("@" + form.PkFieldName, KDDbType.AnsiString, OrmUtils.GetPrimaryKeyValue(dataEntities[0].DataEntity, true)));
            }
            else
            {
                sqlParams.Add(new SqlParam("@" + form.PkFieldName, KDDbType.Int64, OrmUtils.GetPrimaryKeyValue(dataEntities[0].DataEntity, true)));
            }
            QueryService queryService = new QueryService();
            // Any stored match adds E21 with the configured description and returns at once.
            if (queryService.GetDynamicObjectCollection(Context, queryParam, sqlParams).Count > 0)
            {
                string errMessage = Validation.Description;
                ExtendedDataEntity dataEntity = dataEntities[0];
                validateContext.AddError(dataEntities, new ValidationErrorInfo(Validation.DisplayToFieldKey, OrmUtils.GetPrimaryKeyValue(dataEntity.DataEntity, true).ToString(), dataEntity.DataEntityIndex, dataEntity.RowIndex, "E21", GetMessage(dataEntity, validateContext, errMessage), GetTitle(validateContext), Level));
                return;
            }
            validateContext.RemoveError(dataEntities, Validation.DisplayToFieldKey, 0, "E21");
        }

        /// <summary>
        /// 根据字段构造查询参数，字段值为空时返回null
        /// </summary>
        private SqlParam GetSqlParam(string fieldKey, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, out KDDbType dbType)
        {
            // Returns null when the value is blank. dbType is still set in that case, so the
            // caller can choose the NULL test that suits the type.
            string paramName = "@" + fieldKey;
            SqlParam sqlParam = null;
            dbType = KDDbType.String;
            Field field = GetField(EntityKey, fieldKey, validateContext.BusinessInfo);
            object fieldValue = GetFieldValue(field, validateContext, dataEntities);
            // A lookup field is compared by its referenced key. An INT or LONG key maps to Int64,
            // and any other key type maps to AnsiString.
            if (field is ILookUpField)
            {
                LookUpObject lookUpObject = ((ILookUpField)field).LookUpObject;
                if (lookUpObject != null)
                {
                    switch (lookUpObject.PkFieldType)
                    {
                        case EnumPkFieldType.INT:
                        case EnumPkFieldType.LONG:
                            dbType = KDDbType.Int64;
                            break;
                        default:
                            dbType = KDDbType.AnsiString;
                            break;
                    }
                }
            }
            else
            {
                // Other fields map their storage type to a parameter type. An unlisted storage
                // type falls back to String.
                switch ((SqlStorageType)field.FieldType)
                {
                    case SqlStorageType.SqlSmallInt:
                        dbType = KDDbType.Int16;
                        break;
                    case SqlStorageType.SqlInt:
                        dbType = KDDbType.Int32;
                        break;
                    case SqlStorageType.SqlFloat:
                    case SqlStorageType.SqlDecimal:
                        dbType = KDDbType.Decimal;
                        break;
                    case SqlStorageType.SqlDatetime:
                        dbType = KDDbType.DateTime;
                        break;
                    case SqlStorageType.SqlVarchar:
                    case SqlStorageType.SqlChar:
                        dbType = KDDbType.AnsiString;
                        break;
                    case SqlStorageType.SqlNvarchar:
                    case SqlStorageType.SqlNchar:
                        dbType = KDDbType.String;
                        break;
                    case SqlStorageType.SqlBigInt:
                        dbType = KDDbType.Int64;
                        break;
                    default:
                        dbType = KDDbType.String;
                        break;
                }
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
            {
                sqlParam = new SqlParam(paramName, dbType, fieldValue);
            }
            return sqlParam;
        }

        /// <summary>
        /// 取第一条数据中字段用于比较的值
        /// </summary>
        private object GetFieldValue(Field field, ValidateContext validateContext, ExtendedDataEntity[] dataEntities)
        {
            // Only the first row is read, which suits the single-row arrays built by Validate.
            DynamicObject dataEntity = dataEntities[0].DataEntity;
            if (field is BaseDataField)
            {
                var baseDataField = field as BaseDataField;
                return baseDataField.RefIDDynamicProperty.GetValue(dataEntity);
            }
            if (field is RelatedFlexGroupField)
            {
                var rFField = field as RelatedFlexGroupField;
                return rFField.RefIDDynamicProperty.GetValue(dataEntity);
            }
            if (field is MultiLangTextField)
            {
                var localeValue = field.DynamicProperty.GetValue<LocaleValue>(dataEntity);
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(localeValue))
                {
                    return " ";
                }
                return localeValue.ToString();
            }
            // A checkbox becomes the char '1' when its text equals "true" (ignoring case), and '0'
            // otherwise.
            if (field is CheckBoxField)
            {
                char trueValue = '1';
                char falseValue = '0';
                object checkValue = field.DynamicProperty.GetValue(dataEntity);
                if (StringUtils.EqualsIgnoreCase(checkValue.ToString(), "true"))
                {
                    return trueValue;
                }
                return falseValue;
            }
            object fieldValue = field.DynamicProperty.GetValue(dataEntity);
            // A string is trimmed, and a blank becomes " ". GetSqlParam then treats " " as blank,
            // so a blank string ends up as the NULL, '' or ' ' test.
            if (field.DynamicProperty.PropertyType == typeof(string))
            {
                string text = fieldValue as string;
                if (text != null)
                {
                    fieldValue = text.Trim();
                }
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
                {
                    return fieldValue;
                }
                return " ";
            }
            return fieldValue;
        }

        /// <summary>
        /// hashkey类
        /// 用于记录已处理数据的key值是单个主键字段还是多个主键字段组合的
        /// 数据比较的时候按照hash值比较
        /// </summary>
        public sealed class KeyHelper
        {
            /// <summary>
            /// The field names of all FieldKeys joined by '+', for example "Material+Lot". A key
            /// that does not resolve adds an empty name, which gives "A++C".
            /// </summary>
            public string FieldNames
            {
                get { return _fieldNames; }
            }

            /// <summary>
            /// Validate sets these two flags after construction, and GetKey copies them into every
            /// Key it creates.
            /// </summary>
            public bool IsCheckIsAllEntity
            {
                get; set;
            }

            public bool IsCheckEntryEntity
            {
                get; set;
            }

            /// <summary>
            /// Chooses, for each field, the property whose value is compared. Fields that do not
            /// resolve, or that have no DynamicProperty, add no property, so _properties can be
            /// shorter than fieldKeys.
            /// </summary>
            public KeyHelper(string[] fieldKeys, ValidateContext context)
            {
                var dynamicProperties = new List<DynamicProperty>(fieldKeys.Length);
                StringBuilder keyBuilder = new StringBuilder();
                var separator = "";
                foreach (string item in fieldKeys)
                {
                    Field field = context.BusinessInfo.GetField(item);
                    keyBuilder.Append(separator).Append(field != null && field.Name != null ? field.Name.ToString() : "");
                    if (field != null && field.DynamicProperty != null)
                    {
                        // 如果存在单据头中含有基础或枚举字段，进行比较时应该使用其实际ID值
                        if (field is LotField)
                        {
                            // Lot and base-data text fields use their own compare property.
                            // Base-data and related flex fields compare the referenced Id, not the
                            // object.
                            dynamicProperties.Add(((LotField)field).GetCompareProperty());
                        }
                        else if (field is BaseDataTextField)
                        {
                            dynamicProperties.Add(((BaseDataTextField)field).GetCompareProperty());
                        }
                        else if (field is BaseDataField)
                        {
                            dynamicProperties.Add(((BaseDataField)field).RefIDDynamicProperty);
                        }
                        else if (field is RelatedFlexGroupField)
                        {
                            dynamicProperties.Add(((RelatedFlexGroupField)field).RefIDDynamicProperty);
                        }
                        else
                        {
                            dynamicProperties.Add(field.DynamicProperty);
                        }
                    }
                    separator = "+";
                }
                _properties = dynamicProperties.ToArray();
                _fieldNames = keyBuilder.ToString();
            }

            /// <summary>
            /// Reads the compared properties from the row. The Key gets ObjIndex 0 and the row's
            /// RowIndex, and it uses the row itself as both its data object and its parent object.
            /// </summary>
            public Key GetKey(ExtendedDataEntity x)
            {
                object[] values = new object[_properties.Length];
                DynamicObject entity = x.DataEntity;
                for (int i = 0; i < _properties.Length; i++)
                {
                    // Null, empty and whitespace values all become string.Empty, so these blank
                    // forms compare equal.
                    values[i] = ObjectUtils.IsNullOrEmptyOrWhiteSpace(_properties[i].GetValue(entity)) ? string.Empty : _properties[i].GetValue(entity);
                }
                return new Key(values, entity, entity, 0, x.RowIndex, IsCheckIsAllEntity, IsCheckEntryEntity);
            }

            /// <summary>
            /// 关键词类
            /// </summary>
            public struct Key
            {
                /// <summary>
                /// The values compared by position in Equals. Two keys with different numbers of
                /// values are never equal.
                /// </summary>
                public readonly object[] Values;

                /// <summary>
                /// 该键值对分录所属的Entity
                /// </summary>
                public readonly DynamicObject DataEntity;

                /// <summary>
                /// 分录对应的单据Entity
                /// </summary>
                public readonly DynamicObject WholeDataEntity;

                /// <summary>
                /// 数据项在DataEntityCollection里的位置（定位第几行分录）
                /// </summary>
                public readonly int ObjIndex;

                /// <summary>
                /// 数据项在DataEntity里的行索引
                /// </summary>
                public readonly int RowIndex;

                /// <summary>
                /// 根据数据项生成的哈希值
                /// </summary>
                private readonly int _hashCode;

                /// <summary>
                /// The parent row's Id when IsCheckEntryEntity is set and the parent is a
                /// DynamicObject. Otherwise it is the boxed int -1, which makes every such key
                /// share the same parent.
                /// </summary>
                private readonly object _parentIdValue;

                private readonly bool IsCheckIsAllEntity;

                /// <summary>
                /// Builds the hash once from the values and the parent Id. Each key keeps its own
                /// copy of IsCheckIsAllEntity.
                /// </summary>
                public Key(object[] values, DynamicObject entity, DynamicObject wholeDataObj, int objIndex, int rowIndex, bool isCheckIsAllEntity = false, bool isCheckEntryEntity = false)
                {
                    IsCheckIsAllEntity = isCheckIsAllEntity;
                    Values = values;
                    DataEntity = entity;
                    WholeDataEntity = wholeDataObj;
                    ObjIndex = objIndex;
                    RowIndex = rowIndex;
                    // entity must not be null, since its Parent is read here.
                    var parent = entity.Parent;
                    if (isCheckEntryEntity && parent != null)
                    {
                        var dataObj = parent as DynamicObject;
                        if (dataObj != null)
                            _parentIdValue = dataObj["Id"];
                        else
                        {
                            _parentIdValue = -1;
                        }
                    }
                    else
                    {
                        _parentIdValue = -1;
                    }

                    // The hash XORs the value hashes and ignores their order. For example, [a,b]
                    // and [b,a] hash the same but are not equal, and [x,x] hashes to 0.
                    int index = 0;
                    foreach (var item in values)
                    {
                        index ^= ObjectUtils.IsNullOrEmptyOrWhiteSpace(item) ? string.Empty.GetHashCode() : item.GetHashCode();
                    }
                    // The parent Id is mixed into the hash only when Equals also compares it, so
                    // equal keys still hash alike.
                    if (!IsCheckIsAllEntity)
                    {
                        index ^= _parentIdValue.GetHashCode();
                    }
                    _hashCode = index;
                }

                public override int GetHashCode()
                {
                    return _hashCode;
                }

                /// <summary>
                /// Equality uses this key's own IsCheckIsAllEntity. Parent Ids are compared with
                /// Equals on their boxed values.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj is Key)
                    {
                        Key model = (Key)obj;
                        if (!IsCheckIsAllEntity)
                        {
                            if (!model._parentIdValue.Equals(_parentIdValue))
                            {
                                return false;
                            }
                        }

                        if (model.Values.Length != Values.Length)
                        {
                            return false;
                        }

                        for (int i = 0; i < Values.Length; i++)
                        {
                            // Object.Equals compares each pair of values by type and value, so an
                            // int 1 and a long 1 are not equal.
                            if (!Object.Equals(Values[i], model.Values[i]))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// 主键的字段描述信息
            /// </summary>
            private DynamicProperty[] _properties;

            private string _fieldNames = string.Empty;
        }

        /// <summary>
        /// 重复项
        /// </summary>
        public class RepeatItem
        {
            /// <summary>
            /// 构成重复项的联合关键词
            /// </summary>
            public string KeyValue { get; set; }

            /// <summary>
            /// 构成重复项的数据（单据体中的行号，若单据体存在多个行，所有的行号，通过","_区分）
            /// </summary>
            public string RepeatRow { get; set; }

            /// <summary>
            /// 父级分录行号
            /// </summary>
            public int ParentRowIndex { get; set; }
        }

        /// <summary>
        /// A struct passed by ref to the builders. Its dictionaries and lists are references, so a
        /// method that gets a copy, such as DiffEntityGetEntitySelectSql, still changes the same
        /// collections.
        /// </summary>
        protected struct DataItem
        {
            public bool HasLocaleField;
            /// <summary>
            /// The temporary table name, its key column, its row-number column, and the column that
            /// holds each bill's DataEntityIndex for the cross-entity results.
            /// </summary>
            public string TempEntityTableName;
            public string TempEntityLocaleTableName;
            public string TempEntityPkIdColumnName;
            // 用于记录验证实体在单据体中的行号
            public string DataEntityIndexColumnName;
            public string TempRowNoColumnName;
            /// <summary>
            /// Starts as null. Each builder appends to it with +=, which treats null as an empty
            /// string.
            /// </summary>
            public string InsertFieldList;

            /// <summary>
            /// 关联条件
            /// </summary>
            public string FieldJoinCondition;

            /// <summary>
            /// 辅助资料关联条件
            /// </summary>
            public string LocaleFieldJoinCondition;

            /// <summary>
            /// WhereConditionAnd takes this field by ref, so it can append " AND " in place.
            /// </summary>
            public string FieldWhereCondition;

            /// <summary>
            /// 辅助属性字段集
            /// </summary>
            public IList<Field> LocaleFields;

            /// <summary>
            /// 排除辅助属性字段和切分表字段后剩余的字段
            /// </summary>
            public IList<Field> OtherFields;

            /// <summary>
            /// One entry per temporary-table column, giving its type, its column name and the field
            /// key its value comes from. BuildDynamicType and the insert-row builders both walk
            /// this list.
            /// </summary>
            public IList<BuildField> BuildFieldList;

            public DataTable DtTemplateTable;

            /// <summary>
            /// The key of the first row's bill, excluded from the stored rows. Empty or null means
            /// no exclusion.
            /// </summary>
            public string BillPkId;

            /// <summary>
            /// 切分表字段列表
            /// </summary>
            public IList<Field> SplitTableFields;

            /// <summary>
            /// Maps each split-table name to its join condition. The single-entity builder
            /// lowercases the keys, and the cross-entity builder keeps them as they are.
            /// </summary>
            public Dictionary<string, string> DicSplitTableConditon;

            /// <summary>
            /// 分录体关联字段
            /// </summary>
            public Dictionary<Entity, string> DiffEntityFieldJoinCondition;
            /// <summary>
            /// These dictionaries hold the cross-entity SQL pieces, each keyed by entity or by
            /// table text. DiffEntityGetEntityTempTableSql fills them, and
            /// DiffEntityGetEntitySelectSql reads them.
            /// </summary>
            public Dictionary<string, string> DiffEntityLocaleFieldJoinCondition;
            public Dictionary<Entity, List<Field>> DiffEntityLocaleFields;
            public Dictionary<Entity, List<Field>> DiffEntityOtherFields;
            /// <summary>
            /// 切分表
            /// </summary>
            public Dictionary<Entity, List<Field>> DiffEntitySplitTableFields;
        }

        /// <summary>
        /// Describes one temporary column. key is null for the row-number column, which has no
        /// field key.
        /// </summary>
        public class BuildField
        {
            public Type type { get; set; }

            public string name { get; set; }

            public string key { get; set; }
        }

        /// <summary>
        /// Puts the bill number, the bill-number field name and the form name in front of the
        /// message when the row has a bill number. Without EntityKey's entity, the message is
        /// returned as it is.
        /// </summary>
        private string GetMessage(ExtendedDataEntity row, ValidateContext validateContext, string errMessage)
        {
            string tipMessage = errMessage;
            Entity entrieEntityInfo = validateContext.BusinessInfo.GetEntity(EntityKey);
            if (entrieEntityInfo != null)
            {
                string billIdMessage = "";
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(row.BillNo))
                {
                    Field noField = validateContext.BusinessInfo.GetBillNoField();
                    if (noField != null)
                    {
                        // The label comes from the bill-number field's name. The wording "编号" is
                        // used when the form has no bill-number field.
                        billIdMessage = string.Format(ResManager.LoadKDString("{0}为“{1}”的{2}，", "002002030007981", SubSystemType.BASE), noField.Name, row.BillNo, validateContext.BusinessInfo.GetForm().Name);
                    }
                    else
                    {
                        billIdMessage = string.Format(ResManager.LoadKDString("编号为“{0}”的{1}，", "002002030008173", SubSystemType.BASE), row.BillNo, validateContext.BusinessInfo.GetForm().Name);
                    }
                }
                return (string.Format("{0}{1}", billIdMessage, tipMessage)).Trim();
            }
            return tipMessage;
        }

        /// <summary>
        /// 构建批量插入临时表的数据表及插入语句
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="validateContext"></param>
        /// <param name="dataEntities"></param>
        /// <param name="insertSql"></param>
        protected virtual DataTable CreatBuilkInSertTable(DataItem dataItem, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, ref string insertSql)
        {
            // Builds a DataTable whose lowercased columns follow InsertFieldList, plus a matching
            // INSERT with one @parameter per column, and fills one row per entity.
            DataTable dt = new DataTable();
            dt.TableName = dataItem.TempEntityTableName.ToLowerInvariant();
            var form = validateContext.BusinessInfo.GetForm();
            Entity entrieEntityInfo = GetEntity(EntityKey, validateContext.BusinessInfo);
            string[] insertColumns = dataItem.InsertFieldList.Split(new char[] { ',' });
            string sqlInsert = "INSERT INTO {0}({1}) values ({2})";
            StringBuilder insertValues = new StringBuilder();
            foreach (var item in insertColumns)
            {
                dt.Columns.Add(item.ToLowerInvariant());
                insertValues.Append(string.Format("@{0},", item.ToLowerInvariant()));
            }
            // Trim(',') drops the trailing comma after the last parameter.
            insertSql = string.Format(sqlInsert, dataItem.TempEntityTableName.ToLowerInvariant(), dataItem.InsertFieldList.ToLowerInvariant(), insertValues.ToString().ToLowerInvariant().Trim(','));
            foreach (var extDataEntity in dataEntities)
            {
                DataRow rowDt = dt.NewRow();
                // The row number is the 1-based RowIndex, and the key column holds the entity's
                // own primary key.
                rowDt[dataItem.TempRowNoColumnName.ToLowerInvariant()] = extDataEntity.RowIndex + 1;
                var pkValue = entrieEntityInfo.DynamicObjectType.PrimaryKey.GetValue<object>(extDataEntity.DataEntity);
                rowDt[entrieEntityInfo.EntryPkFieldName.ToLowerInvariant()] = pkValue;//分录内码
                foreach (var validateEntryFieldKey in Validation.FieldKeys)
                {
                    Field validateEntryField = GetField(EntityKey, validateEntryFieldKey, validateContext.BusinessInfo);
                    if (validateEntryField != null)
                    {
                        // 取得字段的值
                        var fieldValue = GetFieldValue<object>(validateEntryField, extDataEntity.DataEntity);
                        // An empty related-flex value becomes 0, and any other empty value becomes
                        // " ".
                        if (validateEntryField is RelatedFlexGroupField && ObjectUtils.IsNullOrEmpty(fieldValue))
                        {
                            fieldValue = 0;
                        }
                        else if (ObjectUtils.IsNullOrEmpty(fieldValue))
                        {
                            fieldValue = " ";
                        }
                        rowDt[validateEntryField.FieldName.ToLowerInvariant()] = fieldValue;
                    }
                }
                dt.Rows.Add(rowDt);
            }
            return dt;
        }

        #region 获取各类SQL语句及数据

        /// <summary>
        /// Builds the ORM type for the temporary table, with one simple property per BuildField and
        /// each column's alias set to its name.
        /// </summary>
        private DynamicObjectType BuildDynamicType(DataItem dataItem)
        {
            DataEntityTypeAttribute type = new DataEntityTypeAttribute() { Alias = dataItem.TempEntityTableName };
            DynamicObjectType _entityType = new DynamicObjectType(dataItem.TempEntityTableName, null, null, DataEntityTypeFlag.Class, type);
            foreach (var bf in dataItem.BuildFieldList)
            {
                SimplePropertyAttribute spa = null;
                if (StringUtils.EqualsIgnoreCase(bf.name, dataItem.TempEntityPkIdColumnName))
                {
                    // Only the key column is registered with SimplePropertyAttribute(true).
                    spa = new SimplePropertyAttribute(true) { Alias = bf.name };
                    _entityType.RegisterSimpleProperty(bf.name, bf.type, null, false, spa);
                }
                else if ((typeof(Boolean)).Equals(bf.type))
                {
                    // Booleans are stored as a fixed-length string of one character.
                    spa = new SimplePropertyAttribute() { Alias = bf.name, DbType = DbType.StringFixedLength, Size = 1 };
                    _entityType.RegisterSimpleProperty(bf.name, bf.type, null, false, spa);
                }
                else if (typeof(LocaleValue).IsAssignableFrom(bf.type))
                {
                    // LocaleValue columns are registered as string, which matches the text stored
                    // by the insert-row builders.
                    spa = new SimplePropertyAttribute() { Alias = bf.name };
                    _entityType.RegisterSimpleProperty(bf.name, typeof(string), null, false, spa);
                }
                else
                {
                    spa = new SimplePropertyAttribute() { Alias = bf.name };
                    _entityType.RegisterSimpleProperty(bf.name, bf.type, null, false, spa);
                }
            }
            return _entityType;
        }

        /// <summary>
        /// Builds the single-entity insert rows. The row number is RowIndex+1 rather than a running
        /// count, and the key column holds the row's Id.
        /// </summary>
        private DynamicObject[] BuildInsertDynamicObjects(ExtendedDataEntity[] dataEntities, DynamicObjectType type, DataItem dataItem, ValidateContext validateContext)
        {
            // 排除特殊的字段，如辅助属性，基础字段，分裂表等，通过实体的存放表名创建地址表名
            var baseEntityInfo = validateContext.BusinessInfo;
            var form = baseEntityInfo.GetForm();
            var objs = new DynamicObjectCollection(type);
            for (int i = 0; i < dataEntities.Length; i++)
            {
                // Blank rows are skipped, so they never reach the temporary table or the query.
                if (IsCheckEmptyValue && CheckIsEmpty(validateContext, dataEntities[i]))
                {
                    continue;
                }
                var insertRow = new DynamicObject(type);
                var extDataEntity = dataEntities[i];
                var dataEntity = extDataEntity.DataEntity;
                foreach (var buildField in dataItem.BuildFieldList)
                {
                    if (StringUtils.EqualsIgnoreCase(buildField.name, dataItem.TempRowNoColumnName))
                    {
                        insertRow[buildField.name] = dataEntities[i].RowIndex + 1;
                    }
                    else if (StringUtils.EqualsIgnoreCase(buildField.name, dataItem.TempEntityPkIdColumnName))
                    {
                        insertRow[buildField.name] = dataEntity["Id"];
                    }
                    else if (StringUtils.EqualsIgnoreCase(buildField.name, form.MasterPKFieldName))
                    {
                        insertRow[buildField.name] = form.MasterIdDynamicProperty.GetValue(dataEntity);
                    }
                    else
                    {
                        var field = baseEntityInfo.GetField(buildField.key);

                        if (field is LotField)
                        {
                            //特殊处理展示字段
                            LotField lotField = (LotField)field;
                            var fieldValue = lotField.GetFieldValue(dataEntity);
                            if (fieldValue is DynamicObject)
                            {
                                var dyObj = fieldValue as DynamicObject;
                                var nameProperty = lotField.GetRefPropertyNameByKey(lotField.SrcDisplayFieldName);
                                if (!string.IsNullOrWhiteSpace(nameProperty))
                                    insertRow[buildField.name] = dyObj[nameProperty];
                            }
                            else
                                insertRow[buildField.name] = lotField.GetFieldValue(dataEntity);
                        }
                        else if (field is BaseDataField)
                        {
                            //基础资料字段
                            var baseDataField = (field) as BaseDataField;
                            insertRow[buildField.name] = baseDataField.RefIDDynamicProperty.GetValue(dataEntity);
                        }
                        else if (field is RelatedFlexGroupField)
                        {
                            var rFField = (field) as RelatedFlexGroupField;
                            insertRow[buildField.name] = rFField.RefIDDynamicProperty.GetValue(dataEntity);
                        }
                        else if (field is MultiLangTextField)
                        {
                            //特殊处理多语言字段
                            var fieldValue = field.DynamicProperty.GetValue<LocaleValue>(dataEntity);
                            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
                            {
                                insertRow[buildField.name] = " ";
                            }
                            else
                            {
                                insertRow[buildField.name] = fieldValue.ToString();
                            }
                        }
                        else
                        {
                            var fieldValue = field.DynamicProperty.GetValue(dataEntity);
                            if (buildField.type == typeof(String))
                            {
                                if (fieldValue != null)
                                {
                                    fieldValue = (fieldValue as string).Trim();
                                }
                                fieldValue = ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue) ? " " : fieldValue;
                            }
                            insertRow[buildField.name] = fieldValue;
                        }
                    }
                }
                objs.Add(insertRow);
            }
            return objs.ToArray();
        }

        /// <summary>
        /// The key entity is the first entry entity when one is configured, and the first entity of
        /// the business info otherwise.
        /// </summary>
        private Entity DiffEntityGetPkEntity(ValidateContext validateContext)
        {
            if (!_isDiffEntityHasEntry)
            {
                return validateContext.BusinessInfo.Entrys[0];
            }

            return _diffEntityEntry;
        }

        /// <summary>
        /// Throws with the field key and its entity's name when the key does not resolve, so
        /// callers never get null from here.
        /// </summary>
        private Field DiffEntityGetField(ValidateContext validateContext, string fieldKey)
        {
            ValidateEntityInfo entityInfo = _validateEntityInfos.FirstOrDefault(v => v.FieldKeys.Contains(fieldKey));
            Field field = validateContext.BusinessInfo.GetField(fieldKey);
            if (field == null)
            {
                throw new ApplicationException(string.Format(ResManager.LoadKDString("要校验的字段{0}不存在于表{1}上。","002022030011878",SubSystemType.BASE),fieldKey,entityInfo.Entity.Name));
            }
            return field;
        }

        /// <param name="dataEntity"></param>
        /// <param name="fieldKey"></param>
        /// <param name="rowIndex">对应分录行的位置</param>
        /// <returns></returns>
        private DynamicObject DiffEntityGetDynamicObject(DynamicObject dataEntity, string fieldKey, int rowIndex = 0)
        {
            // Returns null when the key belongs to no configured entity. Otherwise it returns the
            // entry row at rowIndex, the first sub-head row, or the bill.
            var entityInfo = _validateEntityInfos.FirstOrDefault(i => i.FieldKeys.Contains(fieldKey));
            if (entityInfo == null)
                return null;
            var entity = entityInfo.Entity;
            if (entity == null)
            {
                return null;
            }
            var fieldValue = (entity is EntryEntity) ? (dataEntity[entity.EntryName] as DynamicObjectCollection)[rowIndex] :
                (entity is SubHeadEntity) ? (dataEntity[entity.EntryName] as DynamicObjectCollection)[0] as object : dataEntity;

            return fieldValue as DynamicObject;
        }

        /// <summary>
        /// 构建临时表选择语句
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private string DiffEntityGetEntitySelectSql(DataItem dataItem)
        {
            // Selects distinct temporary row number, row Id and DataEntityIndex, in the column
            // order that DiffEntityHasRepeatedInDb reads by position.
            var selectSql = new StringBuilder();
            selectSql.AppendLine(string.Format(@"select distinct {1}.{0} ,{1}.{2},{1}.{3} 
from {1}", dataItem.TempRowNoColumnName, dataItem.TempEntityTableName, dataItem.TempEntityPkIdColumnName, dataItem.DataEntityIndexColumnName));

            // 每一个实体都有一个借口链接
            foreach (var item in dataItem.DiffEntityFieldJoinCondition)
            {
                // Each entity with normal fields is joined under the name given by GetTableName,
                // and its condition compares field values.
                var enity = item.Key;
                // 加入字段关联
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.Value))
                {
                    selectSql.AppendLine(string.Format("inner join {0} {1} on {2}", enity.TableName, GetTableName(enity), item.Value));
                }
            }

            // 拼接切分表
            if (dataItem.DicSplitTableConditon != null && dataItem.DicSplitTableConditon.Count > 0)
            {
                // Split tables are joined by their bare names.
                foreach (var item in dataItem.DicSplitTableConditon.Keys)
                {
                    selectSql.AppendLine(string.Format(@"inner join {0} on {1}",
                                                        item,
                                                        dataItem.DicSplitTableConditon[item]));

                }
            }

            // 如果有辅助属性
            if (dataItem.HasLocaleField)
            {
                var key = "";
                var targetStr = "";
                // The head-table join key has the same "table alias" form used when it was added.
                key = _headEntity.TableName + " " + GetDefaultTableName(_headEntity);
                if (dataItem.DiffEntityLocaleFieldJoinCondition.ContainsKey(key))
                {
                    targetStr = dataItem.DiffEntityLocaleFieldJoinCondition[key];
                    // The head join is taken out and added back, which moves it after the other
                    // locale joins, so its condition follows the joins of the tables it names.
                    // Because the dictionary is shared, its contents are restored.
                    dataItem.DiffEntityLocaleFieldJoinCondition.Remove(key);
                    foreach (var item in dataItem.DiffEntityLocaleFieldJoinCondition)
                    {
                        selectSql.AppendLine(string.Format("inner join {0} on {1}", item.Key, item.Value));
                    }
                    dataItem.DiffEntityLocaleFieldJoinCondition.Add(key, targetStr);
                    selectSql.AppendLine(string.Format("inner join {0} on {1}", key, targetStr));
                }
                else
                {
                    foreach (var item in dataItem.DiffEntityLocaleFieldJoinCondition)
                    {
                        selectSql.AppendLine(string.Format("inner join {0} on {1}", item.Key, item.Value));
                    }
                }
            }

            // "1=1" lets the filter be appended with " AND " whether or not it is empty.
            selectSql.Append(string.Format(@"where 1=1 {0} {1} ", string.IsNullOrWhiteSpace(dataItem.FieldWhereCondition) ? string.Empty : " AND ", dataItem.FieldWhereCondition));
            selectSql.AppendLine(";");
            return selectSql.ToString();
        }

        #region 方法封装
        /// <summary>
        /// Returns the first configured entity, which may not be a HeadEntity. First requires at
        /// least one configured pair.
        /// </summary>
        private ValidateEntityInfo GetHeadEntityInfo()
        {
            return _validateEntityInfos.First();
        }

        private string GetHeadTableName()
        {
            var info = GetHeadEntityInfo();
            // When every field of the first entity is a locale field, the main table's alias or
            // name is used instead of its stored TableName.
            return !info.IsAllLocale ? info.TableName : GetDefaultTableName(info.Entity);
        }
        private ValidateEntityInfo GetEntityInfoByEntity(Entity entity)
        {
            var entityInfo = _validateEntityInfos.FirstOrDefault(i => i.Entity == entity);
            return entityInfo;
        }

        /// <summary>
        /// Returns an empty string for an entity that has no configured fields.
        /// </summary>
        private string GetTableName(Entity entity)
        {
            var entityInfo = GetEntityInfoByEntity(entity);
            if (entityInfo != null)
            {
                return entityInfo.TableName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the alias when one is set, and the table name otherwise.
        /// </summary>
        private string GetDefaultTableName(Entity entity)
        {
            return ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity.TableAlias) ? entity.TableName : entity.TableAlias;
        }

        /// <summary>
        /// Builds text such as "Head:A,B+Entry:C", with entities joined by '+' and fields by ','.
        /// The last separator of each part is removed.
        /// </summary>
        private string GetValidateFieldName(ValidateContext validateContext)
        {
            StringBuilder builder = new StringBuilder();
            Field field;
            foreach (var item in _validateEntityInfos)
            {
                builder.Append(item.Entity.Name + ":");
                foreach (string fieldKey in item.FieldKeys)
                {
                    field = validateContext.BusinessInfo.GetField(fieldKey);
                    builder.Append(field.Name + ",");
                }
                builder.Remove(builder.Length - 1, 1);
                builder.Append("+");
            }
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// Joins the names of the DisplayToFieldKey fields with ','. Keys that do not resolve are
        /// skipped.
        /// </summary>
        private string GetTitle(ValidateContext validateContext, char sFieldDelimChar = ',')
        {
            if (string.IsNullOrWhiteSpace(Validation.DisplayToFieldKey))
                return string.Empty;

            var splitFieldKeys = Validation.DisplayToFieldKey.Split(sFieldDelimChar);
            // 校验的字段几个不是空的字段信息也插入该表格
            string sTitle = string.Empty;
            Field fd;
            foreach (string key in splitFieldKeys)
            {
                fd = validateContext.BusinessInfo.GetField(key);
                if (fd != null)
                {
                    sTitle += (sTitle == string.Empty ? "" : ",") + fd.Name;
                }
            }
            return sTitle;
        }

        /// <summary>
        /// 由key的确定字段的值，判断字段是否为空
        /// </summary>
        /// <param name="validateContext"></param>
        /// <param name="extDataEntity"></param>
        /// <returns>True表示为空，否则为False</returns>
        private bool CheckIsEmpty(ValidateContext validateContext, ExtendedDataEntity extDataEntity)
        {
            // Returns true unless some configured field on the row has a value. Values are read
            // straight from the row by property name, so every configured field must be a property
            // of that row.
            bool isEmpty = true;
            Field field;
            string fieldKey;
            object fieldValue;
            foreach (string key in Validation.FieldKeys)
            {
                field = validateContext.BusinessInfo.GetField(key);

                if (field != null)
                {
                    fieldKey = field.PropertyName;
                    var lotField = field as LotField;
                    if (lotField != null)
                    {
                        fieldKey = lotField.TextPropertyName;
                    }

                    fieldValue = extDataEntity.DataEntity[fieldKey];
                    // A referenced object stops the loop at once as not empty.
                    if (fieldValue is DynamicObject)
                    {
                        if (fieldValue == null)
                        {
                            continue;
                        }
                        else
                        {
                            isEmpty = false;
                            break;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(extDataEntity.DataEntity[fieldKey])))
                    {
                        isEmpty = false;
                        break;
                    }
                }
            }

            return isEmpty;
        }
        #endregion

        /// <summary>
        /// Appends " AND " only when the condition already has text, and reports whether it did. A
        /// caller can therefore add a join only when something came before it.
        /// </summary>
        private bool WhereConditionAnd(ref string FieldWhereCondition)
        {
            var and = false;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(FieldWhereCondition))
            {
                and = true;
                FieldWhereCondition += " AND ";
            }
            return and;
        }

        /// <summary>
        /// 构建临时表插入的脚本
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="validateContext"></param>
        /// <param name="dataEntities"></param>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        protected virtual List<string> GetEntityInsertSql(Context ctx, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, DataItem dataItem)
        {
            // Builds INSERT ... SELECT ... UNION SELECT statements of at most 300 rows each. For
            // example, 650 rows give statements of 300, 300 and 50. Returns null for a null or
            // empty batch.
            if (dataEntities != null && dataEntities.GetLength(0) > 0)
            {
                // 排除特殊的字段，如辅助属性，基础字段，分裂表 
                StringBuilder ResultSql = new StringBuilder();
                var baseEntityInfo = GetEntity(EntityKey, validateContext.BusinessInfo);
                var form = validateContext.BusinessInfo.GetForm();
                string valueSqlStatement = string.Empty;

                // 修改为union all的方式

                List<string> insertTempTableSql = new List<string>();

                ResultSql.AppendLine(string.Format("INSERT INTO {0}({1})", dataItem.TempEntityTableName, dataItem.InsertFieldList));


                // 总行数
                int currentRow = 0;
                foreach (var extDataEntity in dataEntities)
                {
                    // The count is checked before each row is appended, so row 301 closes the
                    // current statement and starts a new one.
                    if (currentRow == 300)
                    {
                        currentRow = 0;
                        ResultSql.AppendLine(";");
                        insertTempTableSql.Add(ResultSql.ToString());
                        ResultSql = new StringBuilder();
                        ResultSql.AppendLine(string.Format("INSERT INTO {0}({1})", dataItem.TempEntityTableName, dataItem.InsertFieldList));
                    }

                    valueSqlStatement = string.Empty;
                    // Each value ends with a comma, and TrimEnd removes the last one before the
                    // SELECT is written.
                    valueSqlStatement += string.Format("{0},", extDataEntity.RowIndex + 1);
                    var pkValue = baseEntityInfo.DynamicObjectType.PrimaryKey.GetValue<object>(extDataEntity.DataEntity);
                    valueSqlStatement += ToSqlValueString(pkValue);//分录内码
                    foreach (string validateEntryFieldKey in Validation.FieldKeys)
                    {
                        Field validateEntryField = GetField(EntityKey, validateEntryFieldKey, validateContext.BusinessInfo);
                        if (validateEntryField != null)
                        {
                            // 取得字段的值
                            var fieldValue = GetFieldValue<object>(validateEntryField, extDataEntity.DataEntity);
                            // Empty related-flex values become 0 and other empty values become "
                            // ", the same as in CreatBuilkInSertTable.
                            if (validateEntryField is RelatedFlexGroupField && ObjectUtils.IsNullOrEmpty(fieldValue))
                            {
                                fieldValue = 0;
                            }
                            else if (ObjectUtils.IsNullOrEmpty(fieldValue))
                            {
                                fieldValue = " ";
                            }
                            valueSqlStatement += ToSqlValueString(fieldValue);
                        }
                    }
                    if (currentRow > 0)
                    {
                        // UNION removes identical SELECT rows, so two rows with the same values
                        // are inserted once.
                        ResultSql.AppendLine("UNION ");
                    }
                    ResultSql.AppendLine(" SELECT {0} ".FormatWith(valueSqlStatement.TrimEnd(',')));

                    currentRow += 1;
                }
                ResultSql.AppendLine(";");
                insertTempTableSql.Add(ResultSql.ToString());
                return insertTempTableSql;
            }
            return null;
        }

        /// <summary>
        /// 创建临时表备用
        /// 传入数据保存后会转换成string类型，需在此进行还原
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="validateContext"></param>
        protected virtual void CreatTemplateTable(Context ctx, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, ref DataItem dataItem)
        {
            // 创建临时表,并插入被检查的数据
            string createTmpTableSql = GetEntityTempTableSql(ctx, validateContext, ref dataItem);
            // As in the cross-entity version, the SQL is built first so that BuildFieldList exists
            // for the type and the insert rows.
            DynamicObjectType type = BuildDynamicType(dataItem);
            DynamicObject[] objs = BuildInsertDynamicObjects(dataEntities, type, dataItem, validateContext);
            using (KDTransactionScope tranScope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // The table is created in a RequiresNew scope that completes at once, before the
                // rows are bulk-saved in the outer scope.
                using (KDTransactionScope requireNewScope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(ctx, createTmpTableSql);
                    requireNewScope.Complete();
                }

                IDbDriver dbDriver = new OLEDbDriver(ctx);
                OperateOption option = OperateOption.Create();
                option.SetVariableValue("BulkCopy", true);
                IDataManager manager = DataManagerUtils.GetDataManager(type, dbDriver, option);
                manager.Save(objs);
                tranScope.Complete();
            }

        }

        /// <summary>
        /// 得到用于创建临时表的语句
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="validateContext"></param>
        /// <returns></returns>
        protected virtual string GetEntityTempTableSql(Context ctx, ValidateContext validateContext, ref DataItem dataItem)
        {
            // Builds the single-entity CREATE TABLE with lowercased columns. It also fills the
            // locale, split and other field lists, their join conditions and the WHERE filter.
            var baseEntityInfo = GetEntity(EntityKey, validateContext.BusinessInfo);
            var createSql = new StringBuilder();

            dataItem.LocaleFields = new List<Field>();
            dataItem.OtherFields = new List<Field>();
            dataItem.BuildFieldList = new List<BuildField>();
            // 排除特殊的字段，如辅助属性，基础字段，分裂表
            dataItem.SplitTableFields = new List<Field>();
            // 切分表语句列
            dataItem.DicSplitTableConditon = new Dictionary<string, string>();
            var tmpTable = new DataTable();
            dataItem.TempEntityTableName = TemporaryTableUtil.CreateTemporaryTableName(ctx);
            dataItem.DtTemplateTable = tmpTable;
            tmpTable.TableName = dataItem.TempEntityTableName;
            // Locale values are read from the entity table's "_L" table, for example T_X_L.
            dataItem.TempEntityLocaleTableName = string.Format("{0}_L", baseEntityInfo.TableName);
            dataItem.TempRowNoColumnName = string.Format("FRowIndex_{0}", string.IsNullOrWhiteSpace(baseEntityInfo.SeqFieldKey) ? "PK" : baseEntityInfo.SeqFieldKey);

            createSql.AppendLine(string.Format(" create table {0}(", dataItem.TempEntityTableName.ToLowerInvariant()));
            createSql.AppendLine(string.Format(" {0} INT NOT NULL DEFAULT(0), ", dataItem.TempRowNoColumnName.ToLowerInvariant())); //Int类型，数据库里为int类型 
            dataItem.BuildFieldList.Add(new BuildField
            {
                type = typeof(Int32),
                name = dataItem.TempRowNoColumnName.ToLowerInvariant()
            });
            var form = validateContext.BusinessInfo.GetForm();
            dataItem.TempEntityPkIdColumnName = baseEntityInfo.EntryPkFieldName;            
            createSql.AppendLine(string.Format("{0} {1} NOT NULL DEFAULT({2}),", baseEntityInfo.EntryPkFieldName.ToLowerInvariant(),form.GetPkFieldDbType(), form.GetPkFieldType() == typeof(String) ? "''" : "0"));

            dataItem.BuildFieldList.Add(new BuildField
            {
                type = form.GetPkFieldType(),
                name = baseEntityInfo.EntryPkFieldName.ToLowerInvariant(),
                key = baseEntityInfo.EntryPkFieldName.ToLowerInvariant()
            });
            // Two fixed columns come first in InsertFieldList: the row number and the entity key.
            dataItem.InsertFieldList += string.Format("{0},{1},", dataItem.TempRowNoColumnName, baseEntityInfo.EntryPkFieldName);
            foreach (var validateEntryFieldKey in Validation.FieldKeys)
            {
                // 不包含辅助属性字段及文本两个字段
                Field validateEntryField = GetField(EntityKey, validateEntryFieldKey, validateContext.BusinessInfo);
                if (validateEntryField != null)
                {
                    bool haveReplace = false;
                    // 校验器支持关联字段以及文本字段
                    // 过滤掉关联查询，变更为对应的值字段
                    if (validateEntryField is RelatedFlexGroupField)
                    {
                        // A related flex field is stored as int, so its column definition is
                        // written as int.
                        validateEntryField.FieldType = (int)SqlStorageType.SqlInt;
                    }
                    else if (validateEntryField is LotField)
                    {
                        // A lot field is replaced by a TextField over its text column. haveReplace
                        // stops a second BuildField from being added below.
                        LotField lotField = (LotField)validateEntryField;
                        TextField textField = new TextField();
                        textField.FieldName = lotField.TextFieldName;
                        textField.Key = lotField.Key;
                        textField.Editlen = lotField.Editlen;

                        dataItem.BuildFieldList.Add(new BuildField
                        {
                            type = lotField.TextDynamicProperty.PropertyType,
                            name = lotField.TextFieldName,
                            key = validateEntryField.Key
                        });

                        validateEntryField = textField;
                        haveReplace = true;
                    }

                    // No comma is added after the last FieldKey's column, and a "," follows on its
                    // own line after the loop.
                    dataItem.InsertFieldList += string.Format("{0}{1}", validateEntryField.FieldName, StringUtils.EqualsIgnoreCase(validateEntryField.Key, Validation.FieldKeys.LastOrDefault()) ? string.Empty : ",");
                    createSql.AppendLine(string.Format("{0}{1}", validateEntryField.ToDbStatement().ToLowerInvariant(),
                         StringUtils.EqualsIgnoreCase(validateEntryField.Key, Validation.FieldKeys.LastOrDefault()) ? string.Empty : ","));


                    if (!haveReplace)
                    {
                        if (validateEntryField is BaseDataField)
                        {
                            var baseDataField = (validateEntryField) as BaseDataField;
                            dataItem.BuildFieldList.Add(new BuildField
                            {
                                type = baseDataField.RefIDDynamicProperty.PropertyType,
                                name = validateEntryField.FieldName,
                                key = validateEntryField.Key
                            });
                        }
                        else if (validateEntryField is RelatedFlexGroupField)
                        {
                            var rFField = (validateEntryField) as RelatedFlexGroupField;
                            dataItem.BuildFieldList.Add(new BuildField
                            {
                                type = rFField.RefIDDynamicProperty.PropertyType,
                                name = validateEntryField.FieldName,
                                key = validateEntryField.Key
                            });
                        }
                        else
                        {
                            dataItem.BuildFieldList.Add(new BuildField
                            {
                                type = validateEntryField.DynamicProperty.PropertyType,
                                name = validateEntryField.FieldName,
                                key = validateEntryField.Key
                            });
                        }
                    }

                    // A field goes into exactly one list: locale first, then split table (by its
                    // suffix), then other.
                    if (IsLocaleField(validateEntryFieldKey))
                    {
                        dataItem.LocaleFields.Add(validateEntryField);
                        dataItem.HasLocaleField = true;
                    }
                    //如果存在切分表的情况下，则需要记录切分字段名
                    else if (validateEntryField.Suffix != null)
                    {
                        dataItem.SplitTableFields.Add(validateEntryField);
                    }
                    else
                    {
                        dataItem.OtherFields.Add(validateEntryField);
                    }
                }
            }

            createSql.AppendLine(",");
            // Limits the constraint name to 30 characters, which needs a temporary table name of
            // at least 26 characters.
            var pkName = string.Format("PK_{0}", dataItem.TempEntityTableName).Substring(0, 30);
            createSql.AppendLine(string.Format(" CONSTRAINT {0} PRIMARY KEY  ({1})", pkName, dataItem.TempEntityPkIdColumnName));

            createSql.AppendLine(");");


            // When normal fields exist, the "_L" table is tied to the entity table by the entity
            // key. Each locale field then compares the temporary table with the "_L" table,
            // treating NULLs as equal.
            foreach (var field in dataItem.LocaleFields)
            {
                if (dataItem.OtherFields.Count > 0)
                {
                    dataItem.LocaleFieldJoinCondition = dataItem.LocaleFieldJoinCondition +
                                                        string.Format("{0}.{1}={2}.{1} AND ",
                                                                      string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias,
                                                                      baseEntityInfo.EntryPkFieldName,
                                                                      dataItem.TempEntityLocaleTableName);
                }

                dataItem.LocaleFieldJoinCondition = dataItem.LocaleFieldJoinCondition +
                    " ({2}.{0}={3}.{0} OR {2}.{0} IS NULL AND {3}.{0} IS NULL) {1} ".FormatWith(
                    field.FieldName, field == dataItem.LocaleFields.LastOrDefault() ? string.Empty : " AND ", dataItem.TempEntityTableName, dataItem.TempEntityLocaleTableName);
            }

            // Normal fields join the temporary table to the entity table under its alias, or its
            // name when there is no alias.
            foreach (var field in dataItem.OtherFields)
            {
                dataItem.FieldJoinCondition = dataItem.FieldJoinCondition +
                    " ({2}.{0}={3}.{0} OR {2}.{0} IS NULL AND {3}.{0} IS NULL) {1} ".FormatWith(
                    field.FieldName, field == dataItem.OtherFields.LastOrDefault() ? string.Empty : " AND ", dataItem.TempEntityTableName, string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias);

            }
            foreach (var field in dataItem.SplitTableFields)
            {
                var queryStr =
                    @" ({1}.{0}={2}.{0} OR {1}.{0} IS NULL AND {2}.{0} IS NULL) ".FormatWith(
                        field.FieldName,
                        dataItem.TempEntityTableName,
                        field.TableName);

                // The key is lowercased, and GetEntitySelectSql looks it up with a lowercased name
                // as well.
                var key = field.TableName.ToLowerInvariant();
                if (dataItem.DicSplitTableConditon.ContainsKey(key))
                {
                    dataItem.DicSplitTableConditon[key] += " AND " + queryStr;
                }
                else
                {
                    dataItem.DicSplitTableConditon.Add(key, queryStr);
                }
            }
            #region 构造检查数据的过滤条件

            // The own-key exclusion and the bill exclusion are added only when normal fields
            // exist, because only then is the entity table joined.
            if (dataItem.OtherFields.Count > 0)
            {
                var tableName = string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias;
                dataItem.FieldWhereCondition = string.Format(" {0}.{1}<>{2}.{1} ", dataItem.TempEntityTableName, baseEntityInfo.EntryPkFieldName, tableName);
                //备用的分录内码不为空，则增加分录内码的比较条件
                if (!string.IsNullOrWhiteSpace(dataItem.BillPkId))
                {
                    var  tableNameStr = "";
                    // Walks up past sub-entry entities to the first entity that is not one. The
                    // bill key is excluded on that entity's table, which GetEntitySelectSql joins
                    // in the same way.
                    var item = baseEntityInfo;
                    while (item != null)
                    {
                        if (item is SubEntryEntity)
                        {
                            item = ((SubEntryEntity)item).ParentEntity;
                            continue;
                        }
                        tableName = string.IsNullOrWhiteSpace(item.TableAlias) ? item.TableName : item.TableAlias;
                        var validateForm = validateContext.BusinessInfo.GetForm();
                        var billPkId = validateForm.PkFieldType == EnumPkFieldType.STRING ? string.Format("'{0}'", dataItem.BillPkId.Replace("'", "''")) : dataItem.BillPkId;
                        tableNameStr += string.Format(" AND {2}.{0} <> {1}", validateForm.PkFieldName, billPkId, tableName);
                        break;
                    }

                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition + tableNameStr;
                }
            }

            // With locale fields, the "_L" table is tied to the entity table only if the filter
            // already had text. The temporary row is then excluded from matching its own "_L" row.
            if (dataItem.LocaleFields.Count > 0)
            {
                if (WhereConditionAnd(ref dataItem.FieldWhereCondition))
                {
                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                   string.Format(" {0}.{1} = {2}.{1} ",
                                                                 dataItem.TempEntityLocaleTableName,
                                                                 baseEntityInfo.EntryPkFieldName,
                                                                 string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias
                                                                 );
                }
                WhereConditionAnd(ref dataItem.FieldWhereCondition);
                dataItem.FieldWhereCondition = dataItem.FieldWhereCondition + string.Format(" {0}.{1}<>{2}.{1} ", dataItem.TempEntityTableName, baseEntityInfo.EntryPkFieldName, dataItem.TempEntityLocaleTableName);
            }
            //当切分表存在时，增加切分表的关联条件
            if (dataItem.SplitTableFields.Count > 0)
            {
                foreach (var sF in dataItem.SplitTableFields)
                {
                    WhereConditionAnd(ref dataItem.FieldWhereCondition);
                    if (dataItem.OtherFields.Count > 0)
                    {
                        dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                       string.Format(" {0}.{1} = {2}.{1} ",
                                                                     sF.TableName,
                                                                     baseEntityInfo.EntryPkFieldName,
                                                                     string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias);
                    }
                    else if (dataItem.LocaleFields.Count > 0)
                    {
                        dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                       string.Format(" {0}.{1} = {2}.{1} ",
                                                                     sF.TableName,
                                                                     baseEntityInfo.EntryPkFieldName,
                                                                     dataItem.TempEntityLocaleTableName);
                    }

                    WhereConditionAnd(ref dataItem.FieldWhereCondition);
                    dataItem.FieldWhereCondition = dataItem.FieldWhereCondition + string.Format(" {0}.{1}<>{2}.{1} ",
                                                                                                  dataItem.TempEntityTableName,
                                                                                                  baseEntityInfo.EntryPkFieldName,
                                                                                                  sF.TableName);
                }
            }
            // Limits stored rows to this form's Id when the checked entity is the first entity of
            // the business info.
            if (!string.IsNullOrWhiteSpace(validateContext.BusinessInfo.GetForm().FormIdFieldName) && baseEntityInfo.Equals(validateContext.BusinessInfo.Entrys[0]))
            {
                dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                string.Format(" and {0}.{1}='{2}' ",
                                                              string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias,
                                                              validateContext.BusinessInfo.GetForm().FormIdFieldName, validateContext.BusinessInfo.GetForm().Id);
            }

            // When the bill-number field is one of the normal fields, rows with a blank number are
            // left out.
            var fieldNo = validateContext.BusinessInfo.GetBillNoField();
            if (fieldNo != null)
            {
                foreach (var key in dataItem.OtherFields)
                {
                    if (fieldNo.Key == key.Key)
                    {
                        dataItem.FieldWhereCondition = dataItem.FieldWhereCondition +
                                                       string.Format(" AND ISNULL({0}.{1},' ') <> ' ' ",
                                                                     string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias,
                                                                     key.FieldName);
                    }
                }
            }

            // Limits locale rows to the current thread culture's LCID.
            if (dataItem.HasLocaleField)
            {
                WhereConditionAnd(ref dataItem.FieldWhereCondition);
                dataItem.FieldWhereCondition = dataItem.FieldWhereCondition + string.Format("  {0}.FLocaleID={1}", dataItem.TempEntityLocaleTableName, System.Globalization.CultureInfo.CurrentCulture.LCID);
            }

            #endregion

            return createSql.ToString();
        }

        /// <summary>
        /// 构建临时表与业务表比较的选择语句
        /// </summary>
        private string GetEntitySelectSql(Context ctx, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, DataItem dataItem)
        {
            // Selects distinct temporary row number and row Id, which HasRepeatedDataInEntryTable
            // reads by position.
            var selectSql = new StringBuilder();
            var baseEntityInfo = GetEntity(EntityKey, validateContext.BusinessInfo);
            selectSql.AppendLine(string.Format("select distinct {1}.{0} ,{1}.{2} \r\nfrom {1}", dataItem.TempRowNoColumnName, dataItem.TempEntityTableName, dataItem.TempEntityPkIdColumnName));

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataItem.FieldJoinCondition))
            {
                // The entity table is joined only when normal fields exist. Otherwise the
                // temporary table reaches stored data only through the split-table and "_L" joins.
                selectSql.AppendLine(string.Format("inner join {0} {1} on {2}", baseEntityInfo.TableName,
                    string.IsNullOrWhiteSpace(baseEntityInfo.TableAlias) ? baseEntityInfo.TableName : baseEntityInfo.TableAlias,
                    dataItem.FieldJoinCondition));
                // 子单据体需要逐级关联到父单据体
                if (baseEntityInfo is SubEntryEntity)
                {
                    Entity entity = baseEntityInfo;
                    while (entity is SubEntryEntity)
                    {
                        string tableName = string.IsNullOrWhiteSpace(entity.TableAlias) ? entity.TableName : entity.TableAlias;
                        EntryEntity parentEntity = ((SubEntryEntity)entity).ParentEntity;
                        if (parentEntity == null)
                        {
                            break;
                        }
                        string parentPkFieldName = parentEntity.EntryPkFieldName;
                        string parentTableName = string.IsNullOrWhiteSpace(parentEntity.TableAlias) ? parentEntity.TableName : parentEntity.TableAlias;
                        selectSql.AppendLine(string.Format(" INNER JOIN {0} {1} ON {2}.{3} = {4}.{3}", parentEntity.TableName, parentTableName, tableName, parentPkFieldName, parentTableName));
                        entity = parentEntity;
                    }
                }
            }

            // 拼接切分表
            if (dataItem.DicSplitTableConditon != null && dataItem.DicSplitTableConditon.Count > 0)
            {
                var splitTables = dataItem.DicSplitTableConditon.Keys.ToList();
                foreach (var item in splitTables)
                {
                    // Split tables are joined by name, and their conditions are looked up with the
                    // lowercased name.
                    selectSql.AppendLine(string.Format("inner join {0} on {1}", item, dataItem.DicSplitTableConditon[item.ToLowerInvariant()]));
                }
            }

            // 如果有辅助属性
            if (dataItem.HasLocaleField)
            {
                // The "_L" table is joined using LocaleFieldJoinCondition.
                selectSql.AppendLine(string.Format("inner join {0} on {1}", dataItem.TempEntityLocaleTableName, dataItem.LocaleFieldJoinCondition));
            }

            selectSql.Append(string.Format("where 1=1 {0} {1} ", string.IsNullOrWhiteSpace(dataItem.FieldWhereCondition) ? string.Empty : " AND ", dataItem.FieldWhereCondition));
            selectSql.AppendLine(";");
            return selectSql.ToString();
        }


        /// <summary>
        /// 检查数据包内复合字段是否重复
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="repeatItemList"></param>
        /// <returns></returns>
        protected virtual bool HasRepeatedDataInEntryEntity(KeyHelper helper, ExtendedDataEntity[] dataEntities, ValidateContext validateContext, ref List<RepeatItem> repeatItemList)
        {
            // 1、校验器中包含配置相应的单据编号字段，则只对有编号的数据进行重复性校验
            // 2、如果没有配置单据编号字段，则对全部数据进行校验
            Field billNoField = validateContext.BusinessInfo.GetBillNoField();
            // When the bill-number field is one of the configured fields, rows without a bill
            // number are left out of the grouping. Otherwise every row takes part.
            IEnumerable<ExtendedDataEntity[]> repeats = null;
            if (billNoField != null && Validation.FieldKeys.Contains(billNoField.Key))
            {
                repeats = dataEntities
                .Where(p => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.BillNo)).GroupBy(p => helper.GetKey(p)).Where(g => g.Count() > 1).Select(g => g.ToArray());
            }
            else
            {
                repeats = dataEntities.GroupBy(p => helper.GetKey(p)).Where(g => g.Count() > 1).Select(g => g.ToArray());
            }
            foreach (var dataEntriesGroup in repeats)
            {
                RepeatItem repeatItem = new RepeatItem();
                //分录是否重复，重复的分录行在'，'相连
                List<string> RepeatRows = new List<string>();
                List<string> keyValues = new List<string>();
                Entity entrieInfo = validateContext.BusinessInfo.GetEntity(EntityKey);
                // Collects the row numbers and Ids of each group. Blank rows are skipped when
                // IsCheckEmptyValue is set.
                foreach (var dataEntry in dataEntriesGroup)
                {
                    //获取当前校验实体中不为空的数量，判断前需要判断该标识是否为True
                    // 为true则执行该操作
                    if (IsCheckEmptyValue && CheckIsEmpty(validateContext, dataEntry))
                    {
                        continue;
                    }

                    // The row number is RowIndex+1, or SubRowIndex+1 for a sub entry. If the row
                    // has its entity's Seq property, the Seq value replaces it.
                    int rowIndex = dataEntry.RowIndex + 1;
                    // 如果是子单据体，则需要备用父单据行及本行数据，
                    // 当最后进行校验结果提示时，显示父单据体及对应的行
                    if (isSubEntityEntry)
                    {
                        rowIndex = dataEntry.SubRowIndex + 1;
                    }
                    var dataObj = dataEntry.DataEntity;
                    if (entrieInfo.SeqDynamicProperty != null && dataObj.DynamicObjectType.Properties.ContainsKey(entrieInfo.SeqDynamicProperty.Name))
                    {
                        rowIndex = Convert.ToInt32(dataObj[entrieInfo.SeqDynamicProperty.Name]);
                    }
                    RepeatRows.Add(Convert.ToString(rowIndex));
                    keyValues.Add(Convert.ToString(dataObj["Id"]));
                }
                repeatItem.RepeatRow = string.Join(",", RepeatRows);
                repeatItem.KeyValue = string.Join(",", keyValues);
                // 如果是子单据体
                if (isSubEntityEntry)
                {
                    SubEntryEntity subEntityInfo = entrieInfo as SubEntryEntity;
                    // The parent row is taken from the first row of the group.
                    repeatItem.ParentRowIndex = GetSubEntityParentRow(subEntityInfo, dataEntriesGroup.FirstOrDefault());
                }
                repeatItemList.Add(repeatItem);
            }
            return repeatItemList.Count > 0;
        }

        private int GetSubEntityParentRow(SubEntryEntity subEntryEntity, ExtendedDataEntity dataEntity)
        {
            // Uses the parent's Seq value when the parent row has that property. Otherwise it
            // falls back to the row's own RowIndex+1.
            int currentRow = dataEntity.RowIndex + 1;
            DynamicObject dyParent = dataEntity.DataEntity.Parent as DynamicObject;
            if (subEntryEntity.ParentEntity != null
                    && subEntryEntity.ParentEntity.SeqDynamicProperty != null
                    && dyParent != null
                    && dyParent.DynamicObjectType.Properties.ContainsKey(subEntryEntity.ParentEntity.SeqDynamicProperty.Name))
            {
                currentRow = Convert.ToInt32(subEntryEntity.ParentEntity.SeqDynamicProperty.GetValue(dyParent));
            }
            return currentRow;
        }

        protected virtual bool HasRepeatedDataInEntryTable(Context ctx, ExtendedDataEntity[] dataEntities, ValidateContext validateContext, ref List<RepeatItem> RepeatItems)
        {
            bool hasRepeatRow = false;
            DataItem dataItem = default(DataItem);
            //备用的分录ID为空
            string sPkEntryId = null;
            if (dataEntities.Length > 0)
            {
                // 将其他非分录内码全部赋值为备用的分录ID，以便将其排除进行后续判断
                sPkEntryId = GetBillPKID(dataEntities[0]);
                dataItem.BillPkId = sPkEntryId;
            }
            //创建临时表并存储数据，之后查询数据存储于repeatItems中
            CreatTemplateTable(ctx, validateContext, dataEntities, ref dataItem);

            // 检查数据的复合字段在数据库中是否重复
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, GetEntitySelectSql(ctx,validateContext, dataEntities, dataItem)))
            {
                if (dataReader != null)
                {
                    while (dataReader.Read())
                    {
                        // Column 1 is the row Id, and items are matched by it case-insensitively.
                        // The first hit takes column 0, the row number, as RepeatRow.
                        string key = dataReader.GetValue<string>(1);
                        var item = RepeatItems.Where(p => StringUtils.EqualsIgnoreCase(p.KeyValue, key)).FirstOrDefault();
                        if (item == null)
                        {
                            item = new RepeatItem();
                            item.KeyValue = key;
                            item.RepeatRow = dataReader.GetValue<long>(0).ToString();
                            RepeatItems.Add(item);
                        }
                        else
                        {
                            item.RepeatRow += ("," + dataReader.GetValue<long>(1));
                        }
                    }
                    dataReader.Close();
                    // The result is set only when the reader was opened, so a null reader returns
                    // false.
                    hasRepeatRow = RepeatItems.Count > 0;
                }
            }
            // The temporary table is dropped after reading, using the base Context.
            TemporaryTableUtil.DeleteTemporaryTableName(Context, dataItem.TempEntityTableName);
            return hasRepeatRow;
        }

        /// <summary>
        /// Writes one SQL literal followed by a comma. A DateTime becomes "{ts'yyyy-MM-dd
        /// HH:mm:ss'}", other value types are written unquoted (a bool as True), and everything
        /// else is quoted with ' doubled, so O'K becomes 'O''K' and null becomes ''.
        /// </summary>
        private string ToSqlValueString(object fieldValue)
        {
            if (fieldValue is ValueType)
            {
                if (fieldValue is DateTime)
                {
                    return "{{ts'{0}'}},".FormatWith(((DateTime)fieldValue).ToString("yyyy-MM-dd  HH:mm:ss").Replace("'", "''"));
                }
                else
                {
                    return "{0},".FormatWith(Convert.ToString(fieldValue).Replace("'", "''"));
                }
            }
            return "'{0}',".FormatWith(Convert.ToString(fieldValue).Replace("'", "''"));
        }
        #endregion
    }
}
