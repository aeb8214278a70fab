/*
 * Builds the source-bill query parameter for a conversion: which source fields to select, how to
 * order the rows, and a case-insensitive map from field keys to their select aliases. Do first
 * adds fixed columns: header key, form id, bill number, entry and sub-entry keys, sequence and
 * flow fields. It then adds the source field of each field map and each variable used by formula
 * maps, handing each one to ConvertHelper.AddSelectItem together with the target form and main
 * organization. Plugins may adjust the alias map and select list through OnQueryBuilderParemeter
 * before the result is published in QueryBuilderParemeter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 创建查询参数
    /// </summary>
    public sealed class QueryBuilderParemeterAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 执行转换时用户上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源单业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标单业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        [InputProperty]
        public long TargetMainOrgID { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// Keys match case-insensitively; the header key is stored under FBillHead and each entry
        /// or sub-entry key under its entity key.
        /// </summary>
        [OutputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }

        [OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }


        /// <summary>
        /// A new alias map and parameter are created on each call, so outputs from an earlier call
        /// are not reused.
        /// </summary>
        public override void Do()
        {
            this.DicFieldAlias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            QueryBuilderParemeter qbParemeter = new QueryBuilderParemeter();
            qbParemeter.FormId = this.SourceBusinessInfo.GetForm().Id;
            qbParemeter.BusinessInfo = this.SourceBusinessInfo;

            //默认该有字段
            this.DefaultSelectItems(qbParemeter);

            //增加字段映射定义中的源表达式
            foreach (FieldMapElement fm in this.Configuration.FieldMaps)
            {
                // Maps without a source field key add nothing in this pass.
                if (String.IsNullOrWhiteSpace(fm.SourceFieldKey))
                {
                    continue;
                }
                string key = fm.SourceFieldKey;
                ConvertHelper.AddSelectItem(this.Context, this.DicFieldAlias, qbParemeter, this.SourceBusinessInfo, this.TargetBusinessInfo, this.Configuration, 
                    this.TargetMainOrgID,fm, key);
            }

            //增加公式映射定义中的源表达式
            foreach (FieldMapElement fm in this.Configuration.FieldMaps)
            {
                // Only formula maps, plain or combined with a link, add their formula variables.
                if (fm.ValueConvertMode != ValueConvertMode.Formula && fm.ValueConvertMode != ValueConvertMode.LinkAndFormula)
                {
                    continue;
                }

                if (String.IsNullOrWhiteSpace(fm.Formula))
                {
                    continue;
                }

                string formula = fm.Formula;
                // Variables come from the expression parser; an empty or null result skips the
                // map.
                string[] keys = GetFormulaKeys(formula);
                if (keys == null || keys.Length == 0)
                {
                    continue;
                }
                for (int i = 0; i < keys.Length; i++)
                {
                    string key = keys[i];
                    //替换Sources前缀表达式
                    if (key.Contains("Sources"))
                    {
                        // A key written as Sources.FQty becomes FQty so it resolves as a source
                        // field; keys without that prefix pass through unchanged.
                        key = key.Replace("Sources.", "");
                    }
                    ConvertHelper.AddSelectItem(this.Context, this.DicFieldAlias, qbParemeter, this.SourceBusinessInfo, this.TargetBusinessInfo, this.Configuration,
                        this.TargetMainOrgID, fm, key);
                }
                
            }

            // The event gets the live alias map and select list, so plugin changes go straight
            // into the query parameter.
            QueryBuilderParemeterEventArgs pEventArgs = 
                new QueryBuilderParemeterEventArgs(this.Context,this.SourceBusinessInfo,this.DicFieldAlias,qbParemeter.SelectItems);
            this.EventProxy.FireOnQueryBuilderParemeter(pEventArgs);

            // Published only after the event, so the output already holds any plugin changes.
            this.QueryBuilderParemeter = qbParemeter;
        }

        private void DefaultSelectItems(QueryBuilderParemeter qbParemeter)
        {
            Form form = this.SourceBusinessInfo.GetForm();

            //表头主键
            string hPk = form.PkFieldName;
            // The header key is selected first and starts the ORDER BY, so rows come grouped by
            // bill.
            qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(hPk));
            this.DicFieldAlias["FBillHead"] = hPk;
            qbParemeter.OrderByClauseWihtKey = hPk;



            // The form id column is selected only when the form defines one, aliased to itself.
            if (!string.IsNullOrWhiteSpace(form.FormIdFieldName))
            {
                string stackingFormID = form.FormIdFieldName;
                qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(stackingFormID));
                this.DicFieldAlias[stackingFormID] = stackingFormID;
            }
            
            //单据编号
            Field bField = SourceBusinessInfo.GetBillNoField();
            // Forms without a bill number field skip this column.
            if (bField != null)
            {
                string billNo = bField.Key;
                qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(billNo));
                this.DicFieldAlias[billNo] = billNo;
            }

            //单据体
            if (!string.IsNullOrWhiteSpace(this.Configuration.SourceEntryKey))
            {
                Entity entryEntity = this.SourceBusinessInfo.GetEntryEntity(this.Configuration.SourceEntryKey);
                this.AddPKField(qbParemeter, entryEntity);
                // For entity type 1 with a sequence field, rows inside a bill are ordered by
                // sequence, otherwise by entry key. E.g. FID and entry FEntity with FSeq give
                // "FID,FEntity_FSeq".
                if (entryEntity.EntityType == 1 && !string.IsNullOrWhiteSpace(entryEntity.SeqFieldKey))
                {
                    string seq = entryEntity.Key + "_" + entryEntity.SeqFieldKey;
                    qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(seq));
                    this.DicFieldAlias[seq] = seq;
                    qbParemeter.OrderByClauseWihtKey = qbParemeter.OrderByClauseWihtKey + "," + seq;
                }
                else
                {
                    string id = entryEntity.Key + "_" + entryEntity.EntryPkFieldName;
                    qbParemeter.OrderByClauseWihtKey = qbParemeter.OrderByClauseWihtKey + "," + id;
                }
            }
            //单据子体
            if (!string.IsNullOrWhiteSpace(this.Configuration.SourceSubEntryKey))
            {
                Entity entity = this.SourceBusinessInfo.GetEntryEntity(this.Configuration.SourceSubEntryKey);
                this.AddPKField(qbParemeter, entity);
            }
            //添加单据体唯一键
            if (!string.IsNullOrWhiteSpace(this.Configuration.SourceSubEntryKey))
            {
                Entity entryEntity = this.SourceBusinessInfo.GetEntryEntity(this.Configuration.SourceSubEntryKey);
                this.AddPKField(qbParemeter, entryEntity);
                // Sub-entry order is appended after the entry order, giving e.g.
                // "FID,FEntity_FSeq,FSubEntity_FSeq".
                if (entryEntity.EntityType == 1 && !string.IsNullOrWhiteSpace(entryEntity.SeqFieldKey))
                {
                    string seq = entryEntity.Key + "_" + entryEntity.SeqFieldKey;
                    qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(seq));
                    this.DicFieldAlias[seq] = seq;
                    qbParemeter.OrderByClauseWihtKey = qbParemeter.OrderByClauseWihtKey + "," + seq;
                }
                else
                {
                    string id = entryEntity.Key + "_" + entryEntity.EntryPkFieldName;
                    qbParemeter.OrderByClauseWihtKey = qbParemeter.OrderByClauseWihtKey + "," + id;
                }
            }

            //取流程字段流程状态
            BusinessFlowField flowField = this.GetBusinessFlowField();
            // The flow field, when the source entry has one, is selected under its own key.
            if (flowField != null)
            {
                qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(flowField.Key));
                this.DicFieldAlias[flowField.Key] = flowField.Key;
            }
        }


        private BusinessFlowField GetBusinessFlowField()
        {
            // Looks in the entity named by SourceEntryKey; a null entity yields no flow field.
            Entity entity = this.SourceBusinessInfo.GetEntity(this.Configuration.SourceEntryKey);
            if (entity == null)
            {
                return null;
            }

            // Only the first BusinessFlowField of the entity is used.
            BusinessFlowField field = entity.Fields.FirstOrDefault(item => item is BusinessFlowField) as BusinessFlowField;
            return field;
        }


        private void AddPKField(QueryBuilderParemeter qbParemeter, Entity entryEntity)
        {
            // Column names join the entity key and key field with an underscore, e.g.
            // FEntity_FEntryID; a later call for the same entity overwrites its alias.
            string pk1 = entryEntity.Key + "_" + entryEntity.EntryPkFieldName;
            qbParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(pk1));
            this.DicFieldAlias[entryEntity.Key] = pk1;
        }

        private static string[] GetFormulaKeys(string formula)
        {
            // Blank formulas give null, which Do treats like an empty variable list.
            if (String.IsNullOrWhiteSpace(formula))
            {
                return null;
            }
            string expr = formula;
            return CalcExprParser.GetExprVariables(expr);
        }
    }
}
