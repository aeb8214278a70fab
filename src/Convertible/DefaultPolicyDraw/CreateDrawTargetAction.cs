/*
 * Builds extended data packages that bind rows of one target bill to the source rows they are
 * drawn from. Field maps are grouped by the target entity that owns each mapped field. The form
 * model is then reset onto TargetData and plug-ins may seed the result set. The first data group
 * is bound to the header, to the first row of each mapped sub-header, to a new entry row for each
 * item and to new sub-entry rows for each nested item. Each package keeps its filtered source
 * objects under the conversion source key. The row offset and the save operation name are then
 * written into Option for later steps.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Core.PlugInProxy;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 增加下推目标项，给表单准备目标数据集合
    /// </summary>
    public sealed class CreateDrawTargetAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 目标单的业务信息集合
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 转换插件代理
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 传入的目标数据包
        /// </summary>
        [InputProperty]
        public DynamicObject TargetData { get; set; }

        /// <summary>
        /// 分组后的数据
        /// </summary>
        [InputProperty]
        public IEnumerable<object> GroupingData { get; set; }

        /// <summary>
        /// 动态单据插件代理
        /// </summary>
        [InputProperty]
        public DynamicFormModelProxy ModelProxy { get; set; }

        /// <summary>
        /// 带扩展数据包的目标单集合
        /// </summary>
        [OutputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        /// <summary>
        /// 操作选项
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }

        /// <summary>
        /// 原单动态对象集合
        /// </summary>
        [OutputProperty]
        public List<DynamicObject> SrcDynObjs { get; set; }
        /// <summary>
        /// Only maps with a target key and either a source key or a formula are grouped, keyed by
        /// the entity that ConvertHelper resolves for the target field; every other map plays no
        /// part in choosing entities or rows.
        /// </summary>
        public override void Do()
        {
            /*
             * 先把明确要下推的字段按目标实体分组分离开
             * 单头绑定到单头实体的第一行上；
             * 如果有子单头，子单头实体的第一行同样绑定源数据；
             * 
             * 然后处理所有的目标分录（包括二级），对于每一个目标分录，把源数据放入扩展数据包的源数据属性中；
             * 这样才能更好的处理KEY相同的情况。
             */

            IEnumerable<IGrouping<Entity, FieldMapElement>> _EntityIGroupings = from p in Configuration.FieldMaps
                                                                                where !string.IsNullOrWhiteSpace(p.TargetFieldKey) && (!string.IsNullOrWhiteSpace(p.SourceFieldKey) || !string.IsNullOrWhiteSpace(p.Formula))
                                                                                group p by ConvertHelper.GetEntity(TargetBusinessInfo, p.TargetFieldKey) into g
                                                                                select g;

            // This set is replaced below by the one the plug-in event returns, so anything a
            // plug-in adds stays and the packages built here are appended to it.
            ExtendedDataEntitySet _Results = new ExtendedDataEntitySet();

            // Reset on each call; it gathers the header's and entry rows' source objects, while
            // sub-entry source lists are stored only on their packages.
            SrcDynObjs = new List<DynamicObject>();
            // 单据头扩展包集合
            int i = 0;
            // Header packages are held apart and added to the result only at the end, after all
            // entry and sub-entry packages.
            List<ExtendedDataEntity> HeadExtendedDataEntityList = new List<ExtendedDataEntity>();
            // Row creation and reads below all go through ModelProxy, so it is bound to TargetData
            // before any entry row is counted or created.
            ModelProxy.BeginIniti();
            ModelProxy.DataObject = TargetData;
            ModelProxy.ForceClearNoDataRow();
            // 插件数据初始化事件
            CreateDrawTargetEventArgs _CreateDrawTargetEventArgs = new CreateDrawTargetEventArgs(Context, GroupingData, TargetData, TargetBusinessInfo, _Results);
            // 先拿插件代理类进行反射，然后再 Fire;
            EventProxy.FireOnCreateDrawTarget(_CreateDrawTargetEventArgs);
            // From here on the set held by the event args is used, so a plug-in may substitute a
            // different set.
            _Results = _CreateDrawTargetEventArgs.TargetExtendedDataEntities;

            // Only the first group becomes a bill; any further groups are not read here.
            object _FistGroupData = GroupingData.FirstOrDefault();

            // With no group, no packages are built and Option is left untouched; the header key
            // still receives an empty array at the end.
            if (_FistGroupData != null)
            {
                // 记录左后一行的索引值
                Dictionary<string, int> tagteEntityOffSetIndex = new Dictionary<string, int>();

                // 填充单头数据包
                ExtendedDataEntity _TargetHeadExtendedDataEntitie = new ExtendedDataEntity(TargetData, i, 0);
                // 过滤之后的源数据
                var _DataObjList = ConvertHelper.GetDataObjList(_FistGroupData);
                // The header package carries every filtered source object of the group, which is
                // the same list later given to each sub-header first row.
                _TargetHeadExtendedDataEntitie[ConvertHelper.ConvSourceExtKey] = _DataObjList;
                SrcDynObjs.AddRange(_DataObjList);
                HeadExtendedDataEntityList.Add(_TargetHeadExtendedDataEntitie);

                #region 添加子单头/二级分按数据包头

                // Each mapped sub-header binds only its first row, and a sub-header with no rows
                // gets no package.
                foreach (var _EntityIGrouping in _EntityIGroupings.Where(t => t.Key is SubHeadEntity))
                {
                    var _Key = _EntityIGrouping.Key;
                    var _EntityDataObject = ModelProxy.GetEntityDataObject(_Key);
                    // 添加子单头实体的第一行数据
                    if (_EntityDataObject != null && _EntityDataObject.Count >= 1)
                    {
                        var _TargetEntryExtentedDataEntity = new ExtendedDataEntity(_EntityDataObject[0], i, 0) { };
                        _TargetEntryExtentedDataEntity[ConvertHelper.ConvSourceExtKey] = _DataObjList;
                        _Results.AddExtendedDataEntities(_Key.Key, _TargetEntryExtentedDataEntity);
                    }
                }

                #endregion

                #region 添加分录实体数据包头

                // GetTargetEntryEntity prefers the parent of a mapped sub-entry; a null result
                // means no entry or sub-entry rows are made.
                EntryEntity _TargetEntryEntity = GetTargetEntryEntity(_EntityIGroupings);
                if (_TargetEntryEntity != null)
                {
                    int SourcePackageIndex = 0;
                    List<ExtendedDataEntity> _TargetEntryExtentedDataEntityList = new List<ExtendedDataEntity>();

                    // 遍历源单数据包
                    int tacgetRowIndex = ModelProxy.GetEntryRowCount(_TargetEntryEntity.Key);
                    // New rows start after the rows already in the entry, and that start is stored
                    // under the entry key; for example, with 2 existing rows, new rows start at
                    // index 2 and 2 is stored.
                    tagteEntityOffSetIndex[_TargetEntryEntity.Key] = tacgetRowIndex;// 当前生成行的开始位置

                    // Each item of the first group becomes one entry row; a non-enumerable group
                    // creates no rows, yet an empty entry array is still added below.
                    var isEnumerableData = _FistGroupData as IEnumerable<object>;
                    if (isEnumerableData != null)
                    {
                        foreach (object _DataGroupItem in isEnumerableData)
                        {
                            // Each row is created at the running index, read back and then the
                            // index advances; starting at 2, three items fill rows 2, 3 and 4.
                            ModelProxy.CreateNewEntryRow(_TargetEntryEntity, tacgetRowIndex);
                            var _EntityDataObject = ModelProxy.GetEntityDataObject(_TargetEntryEntity, tacgetRowIndex);

                            tacgetRowIndex = tacgetRowIndex + 1;
                            // The package index counts from 0 whatever the row offset, so in the
                            // example above row 2 gets package index 0.
                            ExtendedDataEntity _TargetEntryExtentedDataEntity = new ExtendedDataEntity(_EntityDataObject, i, SourcePackageIndex);
                            // 过滤之后的源数据
                            var _DataObjList01 = ConvertHelper.GetDataObjList(_DataGroupItem);
                            _TargetEntryExtentedDataEntity[ConvertHelper.ConvSourceExtKey] = _DataObjList01;
                            SrcDynObjs.AddRange(_DataObjList01);
                            //增加标记为是动新增数据,在Parser生成的SQL里标记
                            _TargetEntryExtentedDataEntity["_Convert_IsNewEntity_"] = true;
                            // The new-entity flag set just above travels with the package so later
                            // SQL generation can tell drawn rows from existing ones.
                            _TargetEntryExtentedDataEntityList.Add(_TargetEntryExtentedDataEntity);
                            // SourcePackageIndex is incremented before any sub-entry rows are
                            // built, so those rows subtract one to get the parent's index.
                            SourcePackageIndex++;

                            #region 如果存在二级分录，则对二级分录originalEntries的参照关系

                            // 取一个二级分录（此时只允许存在一个二级分录）
                            IGrouping<Entity, FieldMapElement> _SubEntryGourp = _EntityIGroupings.FirstOrDefault(t => t.Key is SubEntryEntity);
                            // Only the first sub-entry grouping is used, and only when its parent
                            // is this entry entity.
                            if (_SubEntryGourp != null && ((SubEntryEntity)_SubEntryGourp.Key).ParentEntity == _TargetEntryEntity)
                            {
                                SubEntryEntity _TargetSubEntryEntry = (SubEntryEntity)_SubEntryGourp.Key;

                                // 二级分字段信息
                                List<ExtendedDataEntity> _TargetSubEntryExtentedDataEntityList = new List<ExtendedDataEntity>();
                                // Sub-entry row numbers restart at 0 for every entry row.
                                int _TargetSubEntryRowIndex = 0;

                                // 准备数据：表单数据初始化
                                if (ModelProxy.GetEntryRowCount(_TargetSubEntryEntry.Key) > 0)
                                {
                                    // When the sub-entry already has a row, the one at index 0 is
                                    // deleted before new sub-entry rows are created from index 0.
                                    ModelProxy.DeleteEntryRow(_TargetSubEntryEntry.Key, 0);
                                }

                                // Each nested item of the current entry item becomes one sub-entry
                                // row.
                                var _SubEntryIsEnumerableData = _DataGroupItem as IEnumerable<object>;
                                if (_SubEntryIsEnumerableData != null)
                                {
                                    foreach (var _SubEntryDataGroupItem in _SubEntryIsEnumerableData)
                                    {
                                        ModelProxy.CreateNewEntryRow(_TargetSubEntryEntry, _TargetSubEntryRowIndex);
                                        var _SubEntityDataObject = ModelProxy.GetEntityDataObject(_TargetSubEntryEntry, _TargetSubEntryRowIndex);
                                        ExtendedDataEntity _TargetSubEntryExtentedDataObjectEntity = new ExtendedDataEntity(_SubEntityDataObject, i, SourcePackageIndex - 1, _TargetSubEntryRowIndex, string.Empty);
                                        // These source objects are stored on the sub-entry package
                                        // only and are not added to SrcDynObjs.
                                        _TargetSubEntryExtentedDataObjectEntity[ConvertHelper.ConvSourceExtKey] = ConvertHelper.GetDataObjList(_SubEntryDataGroupItem);
                                        //增加标记为是动新增数据,在Parser生成的SQL里标记
                                        _TargetSubEntryExtentedDataObjectEntity["_Convert_IsNewEntity_"] = true;
                                        _TargetSubEntryExtentedDataEntityList.Add(_TargetSubEntryExtentedDataObjectEntity);
                                        _TargetSubEntryRowIndex++;
                                    }
                                }
                                // Called once per entry row with that row's children, even when
                                // the array is empty.
                                _Results.AddExtendedDataEntities(_TargetSubEntryEntry.Key, _TargetSubEntryExtentedDataEntityList.ToArray());
                            }

                            #endregion
                        }
                    }

                    // Entry packages are added after every sub-entry package has been added.
                    _Results.AddExtendedDataEntities(_TargetEntryEntity.Key, _TargetEntryExtentedDataEntityList.ToArray());
                }

                // The counter rises only after all packages are built, so each package here
                // carries bill index 0.
                i++;//按照顺序处理分录数据包
                // The offset dictionary stays empty when no entry entity was found.
                Option.SetVariableValue("TargetEntityOffSetIndex", tagteEntityOffSetIndex);
                Option.SetVariableValue("OperationNumber", FormOperationEnum.Save.ToString());

                #endregion
            }

            // 添加单头数据包
            _Results.AddExtendedDataEntities(TargetBusinessInfo.GetEntity(0).Key, HeadExtendedDataEntityList.ToArray());
            // The output holds plug-in packages, then sub-header, sub-entry, entry and finally
            // header packages, in that order of adding.
            TargetExtendedDataEntities = _Results;
        }

        // 获取目标分录对象
        private EntryEntity GetTargetEntryEntity(IEnumerable<IGrouping<Entity, FieldMapElement>> _EntityIGroupings)
        {
            // Resolution order: a plain entry entity from the maps, then the configured
            // TargetEntryKey, and a mapped sub-entry's parent overrides both.
            EntryEntity _Result = null;
            // 优先从 Entity 节点获取分录信息
            IGrouping<Entity, FieldMapElement> _EntryGroup = _EntityIGroupings.FirstOrDefault(t => t.Key is EntryEntity && !(t.Key is SubEntryEntity));
            if (_EntryGroup != null)
            {
                _Result = _EntryGroup.Key as EntryEntity;
            }
            else if (!String.IsNullOrWhiteSpace(Configuration.TargetEntryKey))
            {
                // Used only when no map targets a plain entry entity, so a configured key cannot
                // override a mapped entry.
                _Result = TargetBusinessInfo.GetEntryEntity(Configuration.TargetEntryKey);
            }

            //取二级分录映射关系中，对应的一级分录
            IGrouping<Entity, FieldMapElement> _SubEntryGourp = _EntityIGroupings.FirstOrDefault(t => t.Key is SubEntryEntity);
            if (_SubEntryGourp != null)
            {
                // For example, if maps hit entry A and a sub-entry of entry C, the result is C, so
                // sub-entry rows always hang under the entry that gets the new rows.
                _Result = ((SubEntryEntity)_SubEntryGourp.Key).ParentEntity;
            }

            return _Result;
        }
    }
}
