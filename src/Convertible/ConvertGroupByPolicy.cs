/*
 * Supplies the grouping step of a conversion policy and a three-level grouping of source rows.
 * When OnCreating or OnDrawing runs, the configured GroupByMode decides which grouping action
 * units are appended to the collection. GetGroupingsResult nests three lookups whose keys come
 * from GetGroupValue. At the first level, when the row count exceeds the per-bill maximum and the
 * target form's bill parameter is absent or its IsEnableNotSplitBF flag is false, a dictionary
 * shared by every row of that call counts entry ids per key. It appends a batch number to the key,
 * so no bill goes past the limit.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.BusinessEntity.BillGlobalParam;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.Convertible.GroupByPolicy;
using System.Text;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible {
    public class ConvertGroupByPolicy : ConvertPolicy<ConvertGroupByPolicyElement> {
        public ConvertGroupByPolicy(ConvertGroupByPolicyElement configuration)
            : base(configuration) {
        }

        /// <summary>
        /// 创建后
        /// </summary>
        /// <param name="units"></param>
        protected override void OnCreating(LogicalUnitCollection units) {
            base.OnCreating(units);

            // 切换分组策略
            SwitchGroupByMode(units);
        }

        /// <summary>
        /// 转换后
        /// </summary>
        /// <param name="units"></param>
        protected override void OnDrawing(LogicalUnitCollection units) {
            base.OnDrawing(units);

            // 切换分组策略
            SwitchGroupByMode(units);
        }

        /// <summary>
        /// A mode not matched by any case adds no unit. SpecificFieldsRepeat appends two units in a
        /// fixed order: the field-item action first, then the field grouping action.
        /// </summary>
        private void SwitchGroupByMode(LogicalUnitCollection units) {
            switch (Configuration.GroupByMode) {
                case GroupByMode.AlwaysMerge:
                    units.Add(CreateLogicalUnit<GroupByDefaultAction>());
                    break;
                case GroupByMode.OneToOne:
                    units.Add(CreateLogicalUnit<GroupByOneToOneAction>());
                    break;
                case GroupByMode.SpecificFieldsRepeat:    // 按字段合并
                    units.Add(CreateLogicalUnit<AddGroupByFieldItemAction>());
                    units.Add(CreateLogicalUnit<GroupByFieldAction>());
                    break;
                case GroupByMode.ByFormula:     // 根据公式分组进行合并生单动作
                    units.Add(CreateLogicalUnit<GroupByFormulaAction>());
                    break;
            }
        }

        /// <summary>
        /// 按照指定字段进行分类分组，并对结果集进行遍历
        /// </summary>
        /// <param name="sourceData">转换的元数据</param>
        /// <param name="groupFields">分组字段，多个字段用逗号分隔</param>
        /// <param name="maxOneBillRows">单据内最大行数</param>
        /// <returns>遍历的集合</returns>
        internal static IEnumerable<object> GetGroupingsResult(
                DynamicObjectCollection sourceData,
                string groupFields,
                string groupFields2,
                string groupFields3,
                int maxOneBillRows,
                Context ctx,
                string targetFormId,
                string sourceEntryPkFieldName = "") {
            //获取作用于单据的单据动转参数-是否允许超出单据体最大行数时是否拆分单据的参数
            Dictionary<string, GroupKeyInfo> dctGroup1RowCount = null;
            // A maximum of zero is treated as 10000 rows per bill.
            maxOneBillRows = (maxOneBillRows == 0) ? 10000 : maxOneBillRows;
            // With this many rows or fewer, the dictionary stays null and GetGroupValue never adds
            // batch numbers.
            if (sourceData.Count > maxOneBillRows) {
                bool selectAllStatus = false;
                var service = new SystemParameterService();
                BillGlobalParameter billGlobalParam = service.GetBillParameter(ctx, targetFormId);
                if (billGlobalParam != null) {
                    selectAllStatus = billGlobalParam.IsEnableNotSplitBF;
                }
                //允许超出单据体最大行数时是否拆分单据
                if (!selectAllStatus) {
                    dctGroup1RowCount = new Dictionary<string, GroupKeyInfo>();
                }
            }
            // The outer ToLookup runs at once and visits sourceData in order, so batch numbers
            // follow row order. The second and third levels use plain field keys and are only
            // built when the result is enumerated.
            var groupings = sourceData.ToLookup(r => GetGroupValue(
                                            r, groupFields,
                                            dctGroup1RowCount, maxOneBillRows, sourceEntryPkFieldName))
                            .Select(g => g.ToLookup(r =>
                            GetGroupValue(r, groupFields2))
                            .Select(g2 => g2.ToLookup(r => GetGroupValue(r, groupFields3))
                                   .Select(g3 => g3)));

            return groupings;
        }

        /// <summary>
        /// 按字段分组
        /// </summary>
        /// <param name="obj">转换的数据</param>
        /// <param name="groupFields">分组字段，前端传值多个字段使用符号逗号隔开</param>
        /// <param name="dctGroup1RowCount">键是分组key值，值是分组key对应的分录id数量；为null时表示允许超出单据体最大行数时拆分单据的单据动转参数为否，无需进行分单处理</param>
        /// <param name="maxOneBillRows">单据内最大行数</param>
        /// <returns>分组，字符串和符号@组合的字段</returns>
        private static string GetGroupValue(DynamicObject obj, string groupFields, Dictionary<string, GroupKeyInfo> dctGroup1RowCount = null, int maxOneBillRows = 0, string sourceEntryPkFieldName = "") {
            //// 先进行字段分组
            string groupKey = "@"; //// 单源单简单分单—>@分隔符例子->分组key值：@ ，联合分单—>分组key值：A@,表示A的分组；A@B@这样表示A和B的联合分组的分组
            // Blank groupFields leaves the key as "@", which puts every row in one group.
            if (!string.IsNullOrWhiteSpace(groupFields)) {
                var fields = groupFields.Split(',');
                StringBuilder sbGroupField = new StringBuilder();
                foreach (var field in fields) {
                    // An empty segment still adds "@". A name the row's type lacks adds nothing.
                    // For example, fields "A,B" with A=1 and B=x give the key "1@x@".
                    if (string.IsNullOrWhiteSpace(field)) {
                        sbGroupField.Append("@");
                    } else {
                        var fieldTrim = field.Trim();
                        var isField = obj.DynamicObjectType.Properties.ContainsKey(fieldTrim);
                        if (isField) {
                            sbGroupField.Append($"{obj[fieldTrim]}@");
                        }
                    }
                }
                groupKey = sbGroupField.ToString();
            }
            //再进行分单二级分组处理，仅分单才会有超过单据最大行记录数的情况
            if (dctGroup1RowCount != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(sourceEntryPkFieldName)) {
                // A missing or non-numeric entry id is read as 0.
                long entryId = ObjectUtils.Object2Int64(obj[sourceEntryPkFieldName], 0);
                GroupKeyInfo g1Info = null;
                if (!dctGroup1RowCount.TryGetValue(groupKey, out g1Info)) {
                    g1Info = new GroupKeyInfo() { GroupKey = groupKey, EntryIds = new List<long>() };
                    dctGroup1RowCount.Add(groupKey, g1Info);
                }
                // Example with a maximum of 2 and rows for key "K@" with entry ids 1, 1, 2, 3. The
                // second 1 is already present and changes nothing. Id 2 fills the batch. Id 3
                // finds the batch full, so the batch index becomes 1 and the list restarts as [3].
                // Rows sharing an entry id within a batch stay together.
                if (g1Info.EntryIds.Count >= maxOneBillRows && !g1Info.EntryIds.Contains(entryId)) {//一级分组累积一个单据体超过允许的最大行数时，二级分组开始拆分新的单据
                    g1Info.CurrBatchIndex += 1;//进行新单据拆分
                    g1Info.EntryIds.Clear();//清空老的分录Id记录
                    g1Info.EntryIds.Add(entryId);
                } else if (!g1Info.EntryIds.Contains(entryId)) {
                    g1Info.EntryIds.Add(entryId);//添加分录记录
                }
                // Batch 0 keeps the unchanged key, so the first bill of a group has the same key
                // as when no splitting happens.
                if (g1Info.CurrBatchIndex > 0) {//指定0时，为默认值时，不需要拼接
                    groupKey = $"{groupKey}{g1Info.CurrBatchIndex}@";//重新构建分组Key，第一级加上编号作为第二级拆分的分组方式
                }
            }
            return groupKey;
        }

        /// <summary>
        /// Holds per-key state for the first-level split. CurrBatchIndex counts the bills started
        /// after the first one, and EntryIds holds the distinct entry ids in the current batch.
        /// </summary>
        private class GroupKeyInfo {
            public string GroupKey { get; set; }
            public int RowCount { get; set; }
            public int CurrBatchIndex { get; set; }
            public int CurrBatchRowCount { get; set; }
            public List<long> EntryIds { get; set; }
        }
    }
}
