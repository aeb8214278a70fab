/*
 * Sets the status of conversion records from code, while validating only chosen rows of one entry
 * entity. Initialize must run before Excute. It stores pairs of a header primary key and an entry
 * row Id, and these pairs later reach the validation service. Excute fills in primary keys and
 * hands the entities to the base class. When the base class asks for a validation service, the
 * override returns one that builds a SpecEntrySet. For the entry holding the status field, that
 * set adds only the rows listed for each header Id; every other entry is added the base way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Collections.Generic;
namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 通过代码方式设置转换记录状态
    /// </summary>
    public class SetEntryStatus : AbstractSetStatus
    {
        public SetEntryStatus(Context ctx)
            : base(ctx)
        {
            
        }

        /// <summary>
        /// Each pair in pkEntryIds holds a header primary key as Key and one entry row Id as Value.
        /// A header can appear in several pairs, one per row that should be validated.
        /// </summary>
        public void Initialize(BusinessInfo info, string operation, OperateOption option, List<KeyValuePair<object, object>> pkEntryIds, List<object> paras)
        {
            base.Initialize(info, operation, option);
            this.PkEntryIds = pkEntryIds;
            this.Paras = paras;
        }

        public override IOperationResult Excute(DynamicObject[] dataEntities)
        {
            // With no sub business info set, the main BusinessInfo is used.
            if (this._subBusinessInfo == null)
            {
                this._subBusinessInfo = base.BusinessInfo;
            }
            this.GetParameters();
            // An empty array skips key assignment. Otherwise the first entity's type is used for
            // all of them.
            if (dataEntities.Length > 0)
            {
                DynamicObjectType dyType = dataEntities[0].DynamicObjectType;
                //因为这里不会经过Save操作，所以可以主动补充一下Id，不然生成Rowid不成功
                SequenceReader reader = new SequenceReader(base.Context);
                reader.AutoSetPrimaryKey(dataEntities, dyType);
            }
            return base.Excute(dataEntities);
        }

        /// <summary>
        /// 用于校验特定转换需特定校验的校验器
        /// 添加了特定的没有业务校验，只是单据体关联更新的ExtendedDataEntitySet
        /// </summary>
        /// <returns></returns>
        protected override ValidationService CreateValidationService()
        {
            // The entity key comes from the status field, so rows are filtered only in the entry
            // that holds that field.
            SpecEntryValidationService validationService = new SpecEntryValidationService(base.Context, ((Field)this.StatusField).EntityKey, this.PkEntryIds);
            return validationService;
        }

        /// <summary>
        /// 此校验器的作用是创建一个支持特定分录校验方式的ExtendedDataEntitySet
        /// </summary>
        private class SpecEntryValidationService : ValidationService
        {
            private string EntityKey { get; set; }

            private List<KeyValuePair<object, object>> PkEntryIds { get; set; }

            public SpecEntryValidationService(Context ctx, string entityKey, List<KeyValuePair<object, object>> pkEntryIds) : base(ctx)
            {
                this.EntityKey = entityKey;
                this.PkEntryIds = pkEntryIds;
            }

            protected override ExtendedDataEntitySet CreateExtendedDataEntitySet(IEnumerable<DynamicObject> dataEntities, ValidateContext validateContext)
            {
                SpecEntrySet set = new SpecEntrySet();
                set.Parse(dataEntities, validateContext.BusinessInfo, this.EntityKey, this.PkEntryIds);
                return set;
            }
        }

        /// <summary>
        /// 特定分录需要校验时，使用此ExtendedDataEntitySet
        /// </summary>
        private class SpecEntrySet : ExtendedDataEntitySet
        {
            private string EntityKey { get; set; }

            private List<KeyValuePair<object, object>> PkEntryIds { get; set; }

            public void Parse(IEnumerable<DynamicObject> dataEntities, BusinessInfo info, string entityKey, List<KeyValuePair<object, object>> pkEntryIds)
            {
                // Both values are stored before base.Parse so they are ready when the overridden
                // AddEntryRows runs during parsing.
                EntityKey = entityKey;
                PkEntryIds = pkEntryIds;
                base.Parse(dataEntities, info);
            }

            /// <summary>
            /// 添加当前对象的所有行数据
            /// </summary>
            /// <param name="info"></param>
            /// <param name="dataEntityIndex"></param>
            /// <param name="dict"></param>
            /// <param name="dataEntity"></param>
            /// <param name="entryEntity"></param>
            protected override void AddEntryRows(BusinessInfo info, int dataEntityIndex, Dictionary<string, ForWriteList<ExtendedDataEntity>> dict, DynamicObject dataEntity, EntryEntity entryEntity)
            {
                // The key comparison ignores case.
                if (StringUtils.EqualsIgnoreCase(entryEntity.Key, EntityKey))
                {
                    //针对需特定校验的分录，只选择需要的进行校验
                    IEnumerable<DynamicObject> subDataEntities = (IEnumerable<DynamicObject>)((Entity)entryEntity).DynamicProperty.GetValue(dataEntity);
                    ForWriteList<ExtendedDataEntity> entryRows = dict[entryEntity.Key];
                    string billNo = base.GetBillNo(info, dataEntity);
                    //获取当前主表ID对应的需校验的分录ID
                    var entryIds = GetEntryIds(PkEntryIds, dataEntity["Id"].ToString());
                    // The index counts every row, skipped ones included, so each added row keeps
                    // its position in the full entry collection. For example, with rows A, B and C
                    // where only C is listed, C is added with index 2.
                    int index = 0;
                    foreach (DynamicObject entryRow in subDataEntities)
                    {
                        // Both sides are strings, so Contains compares by string value. An
                        // unlisted row adds nothing, and neither do its child entities.
                        if (entryIds.Contains(entryRow["Id"].ToString()))
                        {
                            entryRows.Add(new ExtendedDataEntity(entryRow, dataEntityIndex, index, billNo));
                            if (entryEntity.ChildEntitys.Count > 0)
                            {
                                base.ParseChildEntitys(dataEntityIndex, index, dict, entryEntity, entryRow, billNo);
                            }
                        }
                        index++;
                    }
                }
                else
                {
                    base.AddEntryRows(info, dataEntityIndex, dict, dataEntity, entryEntity);
                }
            }

            /// <summary>
            /// Returns the Value of every pair whose Key, as a string, equals the header Id. If
            /// nothing matches, the list is empty and no row of this entry is validated for that
            /// header. Duplicate pairs give duplicate Ids, which is harmless for Contains.
            /// </summary>
            private List<object> GetEntryIds(List<KeyValuePair<object, object>> pkEntryIds, string pkId)
            {
                List<object> ids = new List<object>();
                var entrys = pkEntryIds.Where(p => p.Key.ToString() == pkId).ToList();
                foreach (var entryItem in entrys)
                {
                    ids.Add(entryItem.Value.ToString());
                }

                return ids;
            }
        }
    }
}
