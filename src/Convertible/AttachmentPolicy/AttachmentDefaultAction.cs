/*
 * Attachment links are carried from source bills to target bills during a conversion, at header,
 * entry and sub-entry level. Do first returns early when the first target head entity's type lacks
 * a BOS_ConvertTakeDataInfo property, or when no level is enabled. Otherwise InitPropery resolves
 * the source primary-key properties, collects target bill ids for ConvertToNew and reads the entry
 * offset map. ResolveData then runs once for each enabled level: it gathers source ids per target
 * entity, fetches their attachments in one query, builds result records with target indices and
 * appends them to a ConvertTakeDataInfo held on each target's root object.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;
using System;
using System.Linq;
using Kingdee.BOS.App.Core.Convertible.AttachmentPolicy;
using Kingdee.BOS.App.Core.Attachment;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.Convertible.AttachmentPolicy
{
    /// <summary>
    /// 附件层级默认实现
    /// </summary>
    public sealed class AttachmentDefaultAction : ConvertLogicalUnit<ConvertAttachmentPolicyElement>
    {
        /// <summary>
        /// 源单主键字段元数据对象
        /// </summary>
        private DynamicProperty _srcBillPKProperty;

        /// <summary>
        /// 源分录主键字段元数据对象
        /// </summary>
        private DynamicProperty _srcEntryPkProperty;

        /// <summary>
        /// 源子分录主键字段元数据对象
        /// </summary>
        private DynamicProperty _srcSubEntryPKProperty;

        /// <summary>
        /// 默认转换规则策略
        /// </summary>
        private DefaultConvertPolicyElement _defPolicyModel;

        /// <summary>
        /// 目标转换对象分录层次偏移
        /// </summary>
        private Dictionary<string, int> _targetEntityOffSetIndex;

        /// <summary>
        /// 获取或设置转换上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 获取或设置转换规则模型
        /// </summary>
        [InputProperty]
        public ConvertRuleElement Rule { get; set; }

        /// <summary>
        /// 获取或设置源单业务信息
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 获取或设置目标单业务信息
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 获取或设置目标扩展数据实体
        /// </summary>
        [InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        /// <summary>
        /// 获取或设置字段别名对象
        /// </summary>
        [InputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }

        /// <summary>
        /// 获取或设置源单对象集合
        /// </summary>
        [InputProperty]
        public DynamicObjectCollection SourceData { get; set; }

        /// <summary>
        /// 获取或设置转换选项
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }

        /// <summary>
        /// 执行附件转换逻辑
        /// </summary>
        public override void Do()
        {
            // Only the first head entity is inspected. If head entities exist but their type has
            // no BOS_ConvertTakeDataInfo property, results would have nowhere to be stored, so
            // attachments are skipped entirely. When no head entities are found, processing
            // continues.
            var exdeHs = this.TargetExtendedDataEntities.FindByEntityKey(this.TargetBusinessInfo.GetEntity(0).Key);
            if (exdeHs != null && exdeHs.Count() > 0 && !exdeHs.First().DataEntity.DynamicObjectType.Properties.Contains("BOS_ConvertTakeDataInfo"))
            {
                return;
            }

            // 三个层次都未启用，直接返回
            if (!(base.Configuration.EnabledHeader || base.Configuration.EnabledEntry || base.Configuration.EnabledSubEntry))
            {
                return;
            }

            // InitPropery must run before any ResolveData call, because it fills _defPolicyModel,
            // the source PK properties, the target bill ids and the offset map that ResolveData
            // and GetTargetEntityKey read.
            this.InitPropery();

            if (base.Configuration.EnabledHeader)
            {
                ResolveData(AttachmenLevel.Header, this._srcBillPKProperty, string.Empty);
            }

            // The entry and sub-entry levels also need a resolved source PK property. When the
            // aliased name is not a property of the source rows, that level is skipped even if it
            // is enabled.
            if (base.Configuration.EnabledEntry && this._srcEntryPkProperty != null)
            {
                ResolveData(AttachmenLevel.Entry, this._srcEntryPkProperty, _defPolicyModel.SourceEntryKey);
            }

            if (base.Configuration.EnabledSubEntry && this._srcSubEntryPKProperty != null)
            {
                ResolveData(AttachmenLevel.SubEntry, this._srcSubEntryPKProperty, _defPolicyModel.SourceSubEntryKey);
            }
        }

        /// <summary>
        /// 解析源单数据
        /// </summary>
        /// <param name="level">处理层次</param>
        /// <param name="srcEntityPKProperty">源实体主键字段元数据对象</param>
        /// <param name="strEntityKey">源实体标识</param>
        private void ResolveData(AttachmenLevel level, DynamicProperty srcEntityPKProperty, string strEntityKey)
        {
            // 目标实体标识
            var targetEntityKeyT = GetTargetEntityKey(level);
            // These are the target entities for this level, found by the key from
            // GetTargetEntityKey; when there are none, the level adds nothing.
            var targetExdes = this.TargetExtendedDataEntities.FindByEntityKey(targetEntityKeyT.Item1);
            if (targetExdes != null && targetExdes.Length > 0)
            {
                //获取 源、目标单据Id 及相关 ID
                var srcBillFormId = this.SourceBusinessInfo.GetForm().Id;
                var targetBillFormId = this.TargetBusinessInfo.GetForm().Id;
                List<string> lstIds = new List<string>();
                var exdeToSrcExtMap = new Dictionary<ExtendedDataEntity, List<DynamicObject>>();
                foreach (var exde in targetExdes)
                {
                    var lstSource = exde[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;
                    if (lstSource != null && lstSource.Count > 0)
                    {
                        // Source rows under one target are de-duplicated by their PK string, so
                        // three rows sharing id 1001 yield one id and one set of attachment
                        // copies. lstIds gets one entry per distinct source per target, so the
                        // same id can appear once for each target it feeds.
                        var srcExts = lstSource.GroupBy(g => ObjectUtils.Object2String(srcEntityPKProperty.GetValueFast(g)))
                        .Select(g => g.First()).ToList();
                        srcExts.ForEach(x => lstIds.Add(ObjectUtils.Object2String(srcEntityPKProperty.GetValueFast(x))));

                        exdeToSrcExtMap[exde] = srcExts;
                    }
                }

                // A single call fetches attachments for all collected ids of this level, passing
                // the target form id and target bill ids along with them.
                var attchments = AttachmentDal.GetAttachment(this.Context, srcBillFormId, level, strEntityKey, lstIds, targetBillFormId, this._lstTargetBilld);
                // With no attachments, nothing is written to any target at this level.
                if (attchments.Count == 0) return;

                foreach (var keyValue in exdeToSrcExtMap)
                {
                    var taskInfo = new ConvertTakeDataInfo();
                    var actions = new List<ConvertAttachmentResultInfo>();
                    foreach (var exdeSrc in keyValue.Value)
                    {
                        string srcId = ObjectUtils.Object2String(srcEntityPKProperty.GetValueFast(exdeSrc));

                        // Attachment rows are matched on FInterId for header-level attachments and
                        // on FEntryInterID for entry and sub-entry ones, compared as strings with
                        // the source id.
                        string entityIdStr = level == AttachmenLevel.Header ? "FInterId" : "FEntryInterID";
                        var query = attchments.Where(x => ObjectUtils.Object2String(x[entityIdStr]) == srcId);

                        if (attchments.Count != 0)
                        {
                            foreach (var attachment in query)
                            {
                                var action = new ConvertAttachmentResultInfo();
                                action.Level = level;
                                // HeaderIndex locates the target bill. Entry and sub-entry indices
                                // are set below only when the target level needs them.
                                action.HeaderIndex = keyValue.Key.DataEntityIndex;
                                action.AttachmentId = ObjectUtils.Object2Int(attachment["FID"]);
                                action.TargetEntityKey = targetEntityKeyT.Item1;
                                action.TargetFormId = targetBillFormId;

                                if (targetEntityKeyT.Item2 != AttachmenLevel.Header)
                                {
                                    int offset = 0;
                                    if (_targetEntityOffSetIndex != null && _targetEntityOffSetIndex.ContainsKey(targetEntityKeyT.Item1))
                                    {
                                        offset = _targetEntityOffSetIndex[targetEntityKeyT.Item1];
                                    }
                                    // For example, a target row at RowIndex 2 whose entry key has
                                    // an offset of 3 gets EntryIndex 5. Without an offset map, or
                                    // without that key in it, the offset is 0 and the RowIndex is
                                    // used as is.
                                    action.EntryIndex = keyValue.Key.RowIndex + offset;
                                }

                                if (targetEntityKeyT.Item2 == AttachmenLevel.SubEntry)
                                {
                                    action.SubEntryIndex = keyValue.Key.SubRowIndex;
                                }

                                actions.Add(action);
                            }
                        }
                    }

                    taskInfo.Attchments = actions;
                    // The result is stored on the root object found by walking Parent links. This
                    // puts entry and sub-entry results in the same head container as header
                    // results.
                    var head = keyValue.Key.DataEntity;
                    while (head.Parent is DynamicObject) head = (DynamicObject)head.Parent;
                    // 直接将数据存放到扩展实体上面,存放的单据体只允许是头部扩展数据容器
                    var storedTakeInfo = head["BOS_ConvertTakeDataInfo"];
                    // The first writer creates the container. Later levels, or other target rows
                    // under the same head, append their actions to the stored list instead of
                    // replacing it.
                    if (storedTakeInfo == null)
                    {
                        head["BOS_ConvertTakeDataInfo"] = taskInfo;
                    }
                    else
                    {
                        var oldTaskInfo = (storedTakeInfo as ConvertTakeDataInfo);
                        if (oldTaskInfo.Attchments == null)
                        {
                            oldTaskInfo.Attchments = actions;
                        }
                        else
                        {
                            oldTaskInfo.Attchments.AddRange(actions);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初始化成员数据
        /// </summary>
        private void InitPropery()
        {
            // 主实体领域
            // 分录实体领域
            // 子分录实体领域
            this._defPolicyModel = this.Rule.Policies.First(x => x is DefaultConvertPolicyElement) as DefaultConvertPolicyElement;
            // All PK properties are looked up on the type of the first source row, so SourceData
            // must be non-empty. A name that is not a property of that type leaves the matching
            // field null, which disables that level in Do.
            var strSrcBillPKFieldName = this.SourceBusinessInfo.GetForm().PkFieldName;
            this.SourceData[0].DynamicObjectType.Properties.TryGetValue(strSrcBillPKFieldName, out this._srcBillPKProperty);
            // Entry and sub-entry keys are first mapped through DicFieldAlias to the column name
            // used in the source rows.
            var strSrcEntryPkFieldName = this.GetEntityPkFieldName(this._defPolicyModel.SourceEntryKey);
            this.SourceData[0].DynamicObjectType.Properties.TryGetValue(strSrcEntryPkFieldName, out this._srcEntryPkProperty);
            var strSrcSubEntryPkFieldName = this.GetEntityPkFieldName(this._defPolicyModel.SourceSubEntryKey);
            this.SourceData[0].DynamicObjectType.Properties.TryGetValue(strSrcSubEntryPkFieldName, out this._srcSubEntryPKProperty);

            // 搜集临时目标单单号
            string operNumber = string.Empty;
            Option.TryGetVariableValue<string>("OperationNumber", out operNumber);
            // Target bill ids are collected only for the ConvertToNew operation, and blank ids or
            // "0" are left out.
            if (operNumber == nameof(FormOperationEnum.ConvertToNew))
            {
                var exdeHs = this.TargetExtendedDataEntities.FindByEntityKey("FBillHead");
                if (exdeHs != null && exdeHs.Length > 0)
                {
                    foreach (var exdeH in exdeHs)
                    {
                        var _targetId = ObjectUtils.Object2String(exdeH.DataEntity["Id"]);
                        if (!string.IsNullOrWhiteSpace(_targetId) && _targetId != "0")
                        {
                            this._lstTargetBilld.Add(_targetId);
                        }
                    }
                }
            }

            // 目标转换对象分录层次偏移
            Option.TryGetVariableValue<Dictionary<string, int>>("TargetEntityOffSetIndex", out _targetEntityOffSetIndex);
        }

        /// <summary>
        /// 获取指定实体主键的字段名称。分录单据类型存在需要指定多个分录情况
        /// </summary>
        /// <param name="entityKey">单据实体标识</param>
        /// <returns>实体主键的字段名称</returns>
        private string GetEntityPkFieldName(string entityKey)
        {
            string fieldName;
            // When the key has no alias, or its alias is empty, the entity key itself is returned
            // as the field name.
            this.DicFieldAlias.TryGetValue(entityKey, out fieldName);
            if (ObjectUtils.IsNullOrEmpty(fieldName)) fieldName = entityKey;
            return fieldName;
        }

        /// <summary>
        /// 获取目标单据领域所对应的实体标识
        /// </summary>
        /// <param name="level">附件层次</param>
        private Tuple<string, AttachmenLevel> GetTargetEntityKey(AttachmenLevel level)
        {
            // The header level always targets FBillHead. The entry and sub-entry targets come from
            // the default policy, so this depends on InitPropery having set _defPolicyModel.
            if (level == AttachmenLevel.Header)
            {
                return Tuple.Create("FBillHead", AttachmenLevel.Header);
            }

            if (level == AttachmenLevel.Entry)
            {
                return Tuple.Create(_defPolicyModel.TargetEntryKey, AttachmenLevel.Entry);
            }

            if (level == AttachmenLevel.SubEntry)
            {
                return Tuple.Create(_defPolicyModel.TargetSubEntryKey, AttachmenLevel.SubEntry);
            }

            // Any other level gets an empty entity key paired with the level that was passed in.
            return Tuple.Create("", level);
        }

        /// <summary>
        /// Holds the target bill ids gathered by InitPropery and passed to the attachment query. It
        /// starts empty, so operations other than ConvertToNew pass an empty list.
        /// </summary>
        private List<string> _lstTargetBilld = new List<string>();
    }
}
