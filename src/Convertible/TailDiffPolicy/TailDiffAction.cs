/*
 * Runs the tail-difference allocation step of a bill conversion by linking each converted target
 * entry row to the distinct source entry rows it came from, then passing that map and the target
 * bill heads to TailDiffHelper. A row's source rows come from a list stored on its extended entity
 * under ConvertHelper.ConvSourceExtKey. If that list is missing and the target entry key is the
 * parent of the first link entity, they are found by matching the link rows' SId values against
 * SrcDynObjs. All inputs are set as properties before Do runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.TailDiffPolicy
{
    /// <summary>
    /// Configuration, which is handed to the helper, comes from the base unit typed by
    /// ConvertTailDiffPolicyElement.
    /// </summary>
    public sealed class TailDiffAction : ConvertLogicalUnit<ConvertTailDiffPolicyElement>
    {
        /// <summary>
        /// 上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 单据转换规则
        /// </summary>
        [InputProperty]
        public ConvertRuleElement Rule { get; set; }

        /// <summary>
        /// 源单
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标单
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 转换结果
        /// </summary>
        [InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        /// <summary>
        /// 字段别名
        /// </summary>
        [InputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }


        /// <summary>
        /// 源单动态对象组
        /// </summary>
        [InputProperty]
        public List<DynamicObject> SrcDynObjs { get; set; }

        /// <summary>
        /// 执行顺序
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public int ExecSort { get; set; }

        /// <summary>
        /// 是否启用尾差分摊
        /// </summary>
        [InputProperty]
        public bool IsEnableTailDiff { get; set; }

        public override void Do()
        {
            if (!IsEnableTailDiff)
            {
                return;
            }
            // First throws if Rule.Policies holds no DefaultConvertPolicyElement; both entry keys
            // used below come from that policy.
            DefaultConvertPolicyElement policy = Rule.Policies.First(x => x is DefaultConvertPolicyElement) as DefaultConvertPolicyElement;
            string srcEntryKey = policy.SourceEntryKey;
            // Every later read or comparison of a source row's key goes through this resolved
            // property name.
            string srcEntryPkPropertyName = GetSrcFieldPropertyName(srcEntryKey);
            string targetEntryKey = policy.TargetEntryKey;
            ExtendedDataEntity[] targetEntryEntities =
                    TargetExtendedDataEntities.FindByEntityKey(targetEntryKey);
            // With no target entry rows there is nothing to allocate, so the helper is never
            // called.
            if (targetEntryEntities == null || targetEntryEntities.Length == 0)
            {
                return;
            }

            // Keyed by the target row's data entity, so each target row maps to exactly one set of
            // source rows.
            Dictionary<DynamicObject, IEnumerable<DynamicObject>> srcEntryFlag = new Dictionary<DynamicObject, IEnumerable<DynamicObject>>();

            LinkEntity linkEntity = null;

            bool isCheckBillHead = false;

            foreach (var targetEntryItem in targetEntryEntities)
            {
                List<DynamicObject> listSrcEntryObjs = targetEntryItem[ConvertHelper.ConvSourceExtKey] as List<DynamicObject>;
                if (listSrcEntryObjs != null)
                {
                    // Keys that are missing or not numeric become 0, so such rows collapse into
                    // one; keys 5, 5, 7 leave two rows.
                    srcEntryFlag[targetEntryItem.DataEntity] = listSrcEntryObjs.DistinctBy(x => ObjectUtils.Object2Int64(x[srcEntryPkPropertyName], 0L));
                   
                }
                else
                {
                    // Looked up lazily, at most once, and only when some row lacks a stored source
                    // list; the first link entity is always used.
                    if (linkEntity == null)
                    {
                        // 单据头关联子单头
                        linkEntity = TargetBusinessInfo.GetForm().LinkSet.LinkEntitys[0];
                    }

                    // 是否检查为目标单头
                    if (!isCheckBillHead)
                    {
                        // Evaluated until it first turns true and then kept; while false, rows
                        // without a stored list get no entry in the map.
                        isCheckBillHead = StringUtils.EqualsIgnoreCase(targetEntryKey, linkEntity.ParentEntityKey) && SrcDynObjs != null;
                    }

                    if (isCheckBillHead)
                    {
                        // 目标单头数据
                        DynamicObjectCollection targetBillHeadObjs = targetEntryItem.DataEntity[linkEntity.Key] as DynamicObjectCollection;

                        // 目标单头源单Id
                        IEnumerable<long> srcPkIds = targetBillHeadObjs.Select(x => ObjectUtils.Object2Int64(x["SId"], 0L));

                        // srcPkIds is lazy, so each Contains call re-reads the link rows; source
                        // rows are kept when their key equals some link row's SId.
                        IEnumerable<DynamicObject> srcEntryEntities = SrcDynObjs
                                .Where(x => srcPkIds.Contains(ObjectUtils.Object2Int64(x[srcEntryPkPropertyName], 0L)))
                                .DistinctBy(x => ObjectUtils.Object2Int64(x[srcEntryPkPropertyName], 0L));

                        srcEntryFlag[targetEntryItem.DataEntity] = srcEntryEntities;
                    } 
                }

            }

            // No target row could be linked to source rows, so allocation is skipped.
            if (srcEntryFlag.Count == 0)
            {
                return;
            }

            // The bill head data of every converted target bill is handed over along with the
            // entry map.
            List<DynamicObject> targetBillHeadEntities = TargetExtendedDataEntities.FindByEntityKey("FBillHead").Select(x => x.DataEntity).ToList();

            TailDiffHelper tailDiffHelper = new TailDiffHelper();
            // HandlerInDo selects the allocation mode used when this unit runs inside Do.
            tailDiffHelper.HandlerTailDiff(Context, TailDiffType.HandlerInDo, TargetBusinessInfo, SourceBusinessInfo, 
                srcEntryFlag, targetBillHeadEntities, Configuration, srcEntryPkPropertyName);
        }

        /// <summary>
        /// Maps a field key to its source property alias, falling back to the key itself when
        /// DicFieldAlias has no entry or an empty one.
        /// </summary>
        private string GetSrcFieldPropertyName(string key)
        {
            string fieldName;
            DicFieldAlias.TryGetValue(key, out fieldName);
            if (ObjectUtils.IsNullOrEmpty(fieldName))
            {
                fieldName = key;
            }
            return fieldName;
        }
    }
}
