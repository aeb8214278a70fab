/*
 * Builds one target bill per item of GroupingData through the dynamic form model proxy. Each
 * created head, sub-head, entry and sub-entry data object is wrapped in an ExtendedDataEntity that
 * records its bill index, row index and the source rows it came from. Do first groups the
 * configured field maps by the target entity that owns each target field. That cached grouping
 * decides which sub-head entities get wrappers and which entry and sub-entry are filled. All proxy
 * work runs between BeginIniti and EndIniti, and each bill starts with CreateNewData, so later
 * proxy reads refer to that bill. The assembled set goes to the OnCreateTarget plug-in event, and
 * whatever set the event leaves becomes the output.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.DefaultValueService;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush
{
    /// <summary>
    /// 根据来源数据构建目标动态对象
    /// </summary>
    public sealed class CreateTargetAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// Field maps that have a target key plus either a source key or a formula, grouped by the
        /// target entity owning the target field. It is filled by Do and read by every helper, so
        /// the helpers depend on Do having set it first.
        /// </summary>
        private IEnumerable<IGrouping<Entity, FieldMapElement>> _EntityIGroupings;
        /// <summary>
        /// Entry entity that receives rows for each bill, resolved once per Do; when it is null no
        /// entry or sub-entry wrappers are produced.
        /// </summary>
        private EntryEntity _targetEntry;
        /// <summary>
        /// 转换的上下文
        /// </summary>
        [InputProperty]
        public Kingdee.BOS.Context Context
        {
            get;
            set;
        }
        /// <summary>
        /// 目标单据类型内码
        /// </summary>
        [InputProperty]
        public string TargetBillTypeId
        {
            get;
            set;
        }
        /// <summary>
        /// 源数据分组数据（不同亍过滤数据行不是原始数据行，可能更细化的组合）
        /// </summary>
        /// <remarks>
        /// 例如：因为目标单据体分录存在源单关联表身，一条过滤后的数据行对应目标单据体多条分录数据
        /// 由此GroupingData就对应着目标分录的组
        /// </remarks>
        [InputProperty]
        public IEnumerable<Object> GroupingData
        {
            get;
            set;
        }
        /// <summary>
        /// 目标业务定义
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo
        {
            get;
            set;
        }
        /// <summary>
        /// 动态表单代理
        /// </summary>
        [InputProperty]
        public DynamicFormModelProxy ModelProxy
        {
            get;
            set;
        }
        /// <summary>
        /// 转换事件代理
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy
        {
            get;
            set;
        }
        /// <summary>
        /// 转换生成的目标数据
        /// </summary>
        [OutputProperty]
        public ExtendedDataEntitySet PushTargetExtendedDataEntities
        {
            get;
            set;
        }
        /// <summary>
        /// 转换处理中的源动态对象数据
        /// </summary>
        [OutputProperty]
        public List<DynamicObject> SrcDynObjs
        {
            get;
            set;
        }
        /// <summary>
        /// 引用源数据构建目标数据
        /// </summary>
        public override void Do()
        {
            // Maps with no target key, or with neither a source key nor a formula, are dropped.
            // ToList materializes the grouping so the helpers' repeated queries do not re-run the
            // GetEntity lookups.
            this._EntityIGroupings = (from p in base.Configuration.FieldMaps
                                      where !string.IsNullOrWhiteSpace(p.TargetFieldKey) && (!string.IsNullOrWhiteSpace(p.SourceFieldKey) || !string.IsNullOrWhiteSpace(p.Formula))
                                      group p by ConvertHelper.GetEntity(this.TargetBusinessInfo, p.TargetFieldKey) into g
                                      select g).ToList<IGrouping<Entity, FieldMapElement>>();
            ExtendedDataEntitySet extendedDataEntitySet = new ExtendedDataEntitySet();
            int billIndex = 0;
            List<ExtendedDataEntity> headEntities = new List<ExtendedDataEntity>();
            this.SrcDynObjs = new List<DynamicObject>();
            BillTypeField billTypeField;
            // The bill type is set before any CreateNewData call, so the default value calculator
            // already holds it when the new bills are created.
            this.SetDefValueCalculatorBillType(out billTypeField);
            // Must follow the grouping above because the entry is chosen from the grouped
            // entities.
            this._targetEntry = this.GetTargetEntryEntity();
            this.ModelProxy.BeginIniti();
            foreach (object groupingItem in this.GroupingData)
            {
                // CreateNewData replaces the proxy's DataObject, so the entity objects and row
                // counts read later in this iteration belong to the bill for this grouping item.
                this.ModelProxy.CreateNewData();
                DynamicObject dataObject = this.ModelProxy.DataObject;
                // FFormId is written only when the target form declares a form-id field name.
                if (!string.IsNullOrWhiteSpace(this.TargetBusinessInfo.GetForm().FormIdFieldName))
                {
                    dataObject["FFormId"] = ((AbstractElement)this.TargetBusinessInfo.GetForm()).Id;
                }
                // billIndex is the bill's position in the set; the head itself always uses row
                // index 0.
                ExtendedDataEntity extendedDataEntity = new ExtendedDataEntity(dataObject, billIndex, 0);
                List<DynamicObject> dataObjList = ConvertHelper.GetDataObjList(groupingItem);
                // The source rows of the whole group are attached to the head and also collected
                // into SrcDynObjs.
                extendedDataEntity[ConvertHelper.ConvSourceExtKey] = dataObjList;
                this.SrcDynObjs.AddRange(dataObjList);
                extendedDataEntity["_Convert_IsNewEntity_"] = true;
                headEntities.Add(extendedDataEntity);
                // With three grouping items, billIndex runs 0, 1, 2, and every sub-head, entry and
                // sub-entry wrapper made in an iteration carries that iteration's index.
                this.CreateSubHeadEntity(extendedDataEntitySet, billIndex, dataObjList);
                this.CreateEntryEntity(extendedDataEntitySet, billIndex, groupingItem);
                billIndex++;
            }
            // Head wrappers are added in one batch after the loop, under the key of entity 0,
            // which is the entity later steps look up as the head.
            extendedDataEntitySet.AddExtendedDataEntities(this.TargetBusinessInfo.GetEntity(0).Key, headEntities.ToArray());
            this.ModelProxy.EndIniti();
            CreateTargetEventArgs createTargetEventArgs = new CreateTargetEventArgs(this.Context, this.GroupingData, this.TargetBusinessInfo, extendedDataEntitySet);
            // Plug-ins may replace the set, so the output is read back from the event args rather
            // than from the local set.
            this.EventProxy.FireOnCreateTarget(createTargetEventArgs);
            extendedDataEntitySet = createTargetEventArgs.TargetExtendedDataEntities;
            this.PushTargetExtendedDataEntities = extendedDataEntitySet;
        }
        /// <summary>
        /// 设置默认值计算器单据类型
        /// </summary>
        /// <param name="billTypeField">默认值计算器中使用的单据类型字段控件</param>
        private void SetDefValueCalculatorBillType(out BillTypeField billTypeField)
        {
            // Takes the first bill type field of the target; if there is none, or TargetBillTypeId
            // is empty, the calculator is left as it is.
            billTypeField = (this.TargetBusinessInfo.GetFieldList().FirstOrDefault((Field p) => p is BillTypeField) as BillTypeField);

            if (billTypeField != null && !string.IsNullOrEmpty(this.TargetBillTypeId))
            {
                // The bill type is applied only when the proxy's default value calculator is a
                // BillTypeDefaultValue.
                BillTypeDefaultValue billTypeDefaultValue = this.ModelProxy.GetService<IDefaultValueCalculator>() as BillTypeDefaultValue;
                if (billTypeDefaultValue != null)
                {
                    billTypeDefaultValue.BillTypeId = this.TargetBillTypeId;
                }
            }
        }
        /// <summary>
        /// 创建目标单头子实体
        /// </summary>
        /// <param name="targetExtSet">目标扩展数据集</param>
        /// <param name="dataEntityIndex">目标扩展数据集中，目标数据包的位置</param>
        /// <param name="lstDataObjs">源数据对象集合</param>
        private void CreateSubHeadEntity(ExtendedDataEntitySet targetExtSet, int dataEntityIndex, List<DynamicObject> lstDataObjs)
        {
            // Only sub-heads that have mapped fields get a wrapper; a sub-head with no field map
            // is skipped.
            foreach (IGrouping<Entity, FieldMapElement> subHeadGrouping in 
                from t in this._EntityIGroupings
                where t.Key is SubHeadEntity
                select t)
            {
                Entity subHeadEntity = subHeadGrouping.Key;
                // A sub-head holds a single object per bill, so element 0 of the proxy's
                // collection for the current bill is taken.
                DynamicObject subHeadObject = this.ModelProxy.GetEntityDataObject(subHeadEntity)[0];
                ExtendedDataEntity extendedDataEntity = new ExtendedDataEntity(subHeadObject, dataEntityIndex, 0);
                // The sub-head shares the head's source row list, because both describe the same
                // grouping item.
                extendedDataEntity[ConvertHelper.ConvSourceExtKey] = lstDataObjs;
                extendedDataEntity["_Convert_IsNewEntity_"] = true;
                targetExtSet.AddExtendedDataEntities(subHeadEntity.Key, new ExtendedDataEntity[]
                {
                    extendedDataEntity
                });
            }
        }
        /// <summary>
        /// 根据分组数据创建目标单据体分录，并加入目标扩展数据集（ExtendedDataEntitySet）
        /// </summary>
        /// <param name="targetExtSet">目标扩展数据集</param>
        /// <param name="dataEntityIndex">目标数据项位置</param>
        /// <param name="GroupingRows">源数据分组行</param>
        private void CreateEntryEntity(ExtendedDataEntitySet targetExtSet, int dataEntityIndex, object GroupingRows)
        {
            // Without an entry, nothing is added under any entry key, not even an empty array.
            if (this._targetEntry == null)
            {
                return;
            }
            int rowIndex = 0;
            List<ExtendedDataEntity> entryEntities = new List<ExtendedDataEntity>();
            // If the grouping item is not an IEnumerable<object>, no rows are built, but an empty
            // array is still registered under the entry key.
            if (GroupingRows is IEnumerable<object>)
            {
                IEnumerable<object> groupingRows = GroupingRows as IEnumerable<object>;
                int groupingCount = groupingRows.Count<object>();
                int entryRowCount = this.ModelProxy.GetEntryRowCount(this._targetEntry.Key);
                // Rows are only added, never removed. With 5 grouping rows and 2 existing rows, 3
                // rows are created. With 1 grouping row and 2 existing rows, the extra row stays
                // and gets no wrapper.
                if (groupingCount > entryRowCount)
                {
                    this.ModelProxy.BatchCreateNewEntryRow(this._targetEntry.Key, groupingCount - entryRowCount);
                }
                int currentRowIndex = 0;
                foreach (object groupingRow in groupingRows)
                {
                    // Positions the proxy on the row whose data object is read next.
                    this.ModelProxy.SetEntryCurrentRowIndex(this._targetEntry.Key, currentRowIndex);
                    DynamicObject entityDataObject = this.ModelProxy.GetEntityDataObject(this._targetEntry, currentRowIndex);
                    currentRowIndex++;
                    // rowIndex and currentRowIndex advance together here; rowIndex is the entry
                    // position stored in the wrapper.
                    ExtendedDataEntity extendedDataEntity = new ExtendedDataEntity(entityDataObject, dataEntityIndex, rowIndex);
                    List<DynamicObject> dataObjList = ConvertHelper.GetDataObjList(groupingRow);
                    this.SrcDynObjs.AddRange(dataObjList);
                    extendedDataEntity[ConvertHelper.ConvSourceExtKey] = dataObjList;
                    extendedDataEntity["_Convert_IsNewEntity_"] = true;
                    entryEntities.Add(extendedDataEntity);
                    // Each grouping row is passed down as the source for that entry row's
                    // sub-entry rows, and it runs while this entry row is the proxy's current row.
                    this.CreateSubEntryEntity(targetExtSet, dataEntityIndex, rowIndex, groupingRow, this._targetEntry);
                    rowIndex++;
                }
            }
            targetExtSet.AddExtendedDataEntities(this._targetEntry.Key, entryEntities.ToArray());
        }
        /// <summary>
        /// 获取目标单据体
        /// </summary>
        /// <returns>目标单据体定义</returns>
        private EntryEntity GetTargetEntryEntity()
        {
            EntryEntity entryEntity = null;
            // Prefers an entry with mapped fields, excluding sub-entries, and falls back to the
            // configured TargetEntryKey.
            IGrouping<Entity, FieldMapElement> grouping = this._EntityIGroupings.FirstOrDefault((IGrouping<Entity, FieldMapElement> t) => t.Key is EntryEntity && !(t.Key is SubEntryEntity));
            if (grouping != null)
            {
                entryEntity = (grouping.Key as EntryEntity);
            }
            else if (!string.IsNullOrWhiteSpace(base.Configuration.TargetEntryKey))
            {
                entryEntity = this.TargetBusinessInfo.GetEntryEntity(base.Configuration.TargetEntryKey);
            }
            // A mapped sub-entry overrides both choices with its parent entry, so entry rows exist
            // to hold the sub-entry rows.
            IGrouping<Entity, FieldMapElement> subEntryGrouping = this._EntityIGroupings.FirstOrDefault((IGrouping<Entity, FieldMapElement> t) => t.Key is SubEntryEntity);
            if (subEntryGrouping != null)
            {
                entryEntity = ((SubEntryEntity)subEntryGrouping.Key).ParentEntity;
            }
            return entryEntity;
        }
        /// <summary>
        /// 处理子分录数据
        /// </summary>
        private void CreateSubEntryEntity(ExtendedDataEntitySet targetExtSet, int dataEntityIndex, int rowIndex, object subEntryGrouping, EntryEntity targetEntry)
        {
            // Only the first sub-entry grouping is used, and only when its parent is the entry
            // being filled.
            IGrouping<Entity, FieldMapElement> grouping = this._EntityIGroupings.FirstOrDefault((IGrouping<Entity, FieldMapElement> t) => t.Key is SubEntryEntity);
            if (grouping != null && ((SubEntryEntity)grouping.Key).ParentEntity == targetEntry)
            {
                SubEntryEntity subEntryEntity = (SubEntryEntity)grouping.Key;
                List<ExtendedDataEntity> subEntryEntities = new List<ExtendedDataEntity>();
                IEnumerable<object> subEntryRows = subEntryGrouping as IEnumerable<object>;
                // The row top-up follows the same add-only rule as the entry rows: missing rows
                // are created and surplus rows are kept.
                int subRowCount = subEntryRows.Count<object>();
                int entryRowCount = this.ModelProxy.GetEntryRowCount(subEntryEntity.Key);
                if (subRowCount > entryRowCount)
                {
                    this.ModelProxy.BatchCreateNewEntryRow(subEntryEntity.Key, subRowCount - entryRowCount);
                }
                int subRowIndex = 0;
                foreach (object subEntryRow in subEntryRows)
                {
                    this.ModelProxy.SetEntryCurrentRowIndex(subEntryEntity.Key, subRowIndex);
                    DynamicObject entityDataObject = this.ModelProxy.GetEntityDataObject(subEntryEntity, subRowIndex);
                    // A null row object is skipped without advancing subRowIndex, so the next
                    // source row asks for the same index again. For example, if index 1 returns
                    // null for the second source row, the third source row tries index 1 again.
                    if (entityDataObject != null)
                    {
                        // The wrapper records the bill index, the parent entry row index and the
                        // sub-entry row index together.
                        ExtendedDataEntity extendedDataEntity = new ExtendedDataEntity(entityDataObject, dataEntityIndex, rowIndex, subRowIndex, string.Empty);
                        extendedDataEntity[ConvertHelper.ConvSourceExtKey] = ConvertHelper.GetDataObjList(subEntryRow);
                        extendedDataEntity["_Convert_IsNewEntity_"] = true;
                        subEntryEntities.Add(extendedDataEntity);
                        subRowIndex++;
                    }
                }
                // Called once per entry row, so each bill can add several batches under the same
                // sub-entry key.
                targetExtSet.AddExtendedDataEntities(subEntryEntity.Key, subEntryEntities.ToArray());
            }
        }
    }
}
