using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 反写行的生成、填充与历史比对
    /// </summary>
    internal partial class BusinessFlowWriteBack
    {
        /// <summary>
        /// 为新增、修改后的关联行生成反写行；删除的行沿用快照中的反写行
        /// </summary>
        private void CreateSheetWriteBackRows(IDynamicFormModel model, AED<Row<Id>> aed)
        {
            foreach (var item in aed.AddList)
            {
                model.DataObject = DynamicFormModelHelper.GetHeadDataObject(item.DataEntity);
                this.CreateArticulationRowWriteBackRows(model, item);
            }
            foreach (var item in aed.EditList)
            {
                model.DataObject = DynamicFormModelHelper.GetHeadDataObject(item.Item1.DataEntity);
                this.CreateArticulationRowWriteBackRows(model, item.Item1);
            }
        }

        /// <summary>
        /// 为关联行生成一条规则的反写行
        /// </summary>
        private void CreateArticulationRowWriteBackRow(IDynamicFormModel model, Row<Id> row, WriteBackRuleElement rule)
        {
            WRule<Id> writeBackRow = new WRule<Id>();
            writeBackRow.Id = rule.Id;
            writeBackRow.Row = row;
            writeBackRow.TargetDataEntity = row.DataEntity;
            row.WRules.Add(writeBackRow);
        }

        /// <summary>
        /// 填充关联行的反写行：规则信息、反写金额，以及（尚无源单行时）按路由树找到的反写源单行。
        /// 条件不成立的反写行没有源单行。
        /// </summary>
        private void FillArticulationRowWriteBackRows(IDynamicFormModel model, Row<Id> row, Dictionary<string, RouteTreeNode> routeTrees)
        {
            List<RouteTreeNode> rowFirstNodes = row.SourceInstanceMasters
                .Where(masterId => routeTrees != null && routeTrees.ContainsKey(masterId))
                .Select(masterId => routeTrees[masterId]).ToList();
            foreach (WRule<Id> writeBackRow in row.WRules)
            {
                writeBackRow.Row = row;
                if (writeBackRow.TargetDataEntity == null)
                {
                    writeBackRow.TargetDataEntity = row.DataEntity;
                }
                this.FillWriteBackRuleInfo(writeBackRow, row);
                WriteBackRuleElement rule = null;
                RuleMapping mapping = null;
                if (!_dctWriteBackRules.TryGetValue(writeBackRow.Id, out rule) || !_dctRuleMapping.TryGetValue(writeBackRow.Id, out mapping))
                {
                    continue;
                }
                writeBackRow.IsCancelPrecision = rule.IsCancelPrecision;
                // 已有源单行（来自快照的历史反写行）保持不变
                if (writeBackRow.SRs.Count > 0 || row.DataEntity == null)
                {
                    continue;
                }
                if (mapping.ConditionVerifyParameter != null)
                {
                    mapping.ConditionVerifyParameter.ActiveRow = row.DataEntity;
                    if (!ConditionParser.VerifyExpression(mapping.ConditionVerifyParameter))
                    {
                        continue;
                    }
                }
                this.FillWriteBackRowAmount(model, row, writeBackRow, mapping);

                Dictionary<string, List<RouteTreeNodeReverse>> parentNodes = rowFirstNodes.Count == 0
                    ? new Dictionary<string, List<RouteTreeNodeReverse>>()
                    : this.SearchParentNodes(row, writeBackRow, rowFirstNodes, rule);
                if (parentNodes.Count > 0)
                {
                    foreach (var item in parentNodes)
                    {
                        RouteTreeNodeReverse node = item.Value[0];
                        writeBackRow.SRs.Add(new WSRow<Id>() { SId = node.Id, Val = writeBackRow.Val, MaxVal = node.MaxAmount });
                    }
                }
                else if (row.SId != null && this.IsWriteBackSourceNode(row.SId, rule))
                {
                    writeBackRow.SRs.Add(new WSRow<Id>() { SId = row.SId, Val = writeBackRow.Val });
                }
            }
        }

        /// <summary>
        /// 比对关联行的当前与历史反写行：新增行的反写行为新增，删除行的为删除；
        /// 修改行按规则配对，只在一边的为新增或删除
        /// </summary>
        private AED<WRule<Id>> SyncArticulationRow(AED<Row<Id>> aed)
        {
            AED<WRule<Id>> result = new AED<WRule<Id>>();
            foreach (var row in aed.AddList)
            {
                result.AddList.AddRange(this.RowRules(row));
            }
            foreach (var row in aed.DeleteList)
            {
                result.DeleteList.AddRange(this.RowRules(row));
            }
            foreach (var item in aed.EditList)
            {
                List<WRule<Id>> hisRules = this.RowRules(item.Item2).ToList();
                foreach (WRule<Id> current in this.RowRules(item.Item1))
                {
                    WRule<Id> history = hisRules.FirstOrDefault(r => StringUtils.EqualsIgnoreCase(r.Id, current.Id));
                    if (history == null)
                    {
                        result.AddList.Add(current);
                    }
                    else
                    {
                        hisRules.Remove(history);
                        result.EditList.Add(System.Tuple.Create(current, history));
                    }
                }
                result.DeleteList.AddRange(hisRules);
            }
            return result;
        }

        private IEnumerable<WRule<Id>> RowRules(Row<Id> row)
        {
            foreach (WRule<Id> rule in row.WRules)
            {
                rule.Row = row;
                if (rule.TargetDataEntity == null)
                {
                    rule.TargetDataEntity = row.DataEntity;
                }
                // A snapshot stores the link row's own source row without its id.
                foreach (WSRow<Id> source in rule.SRs.Where(s => s.SId == null))
                {
                    source.SId = row.SId;
                }
                yield return rule;
            }
        }
    }
}
