/*
 * Adds the amount coming from a target bill onto a source row's commit field during write-back.
 * CustomReadFields names the fields to load: the commit field plus the variables of the rule's max
 * distribute formula. DoTask either overwrites the field with a carried value or adds
 * SourceRow.Val to what is stored. DoTaskLast then raises the after-commit-amount plug-in event
 * and logs the commit value found on the source entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.BusinessFlow.WriteBackLogicUnit
{
    /// <summary>
    /// 反写提交量逻辑单元
    /// </summary>
    class CommitAmountLogic : AbstractBillWritebackLogic
    {
        /// <summary>
        /// 逻辑单元准入条件
        /// </summary>
        protected override bool CanWriteBack
        {
            get
            {
                return base.CanWriteBack;
            }
        }

        /// <summary>
        /// 自定义读取字段集合
        /// </summary>
        /// <returns></returns>
        public override List<string> CustomReadFields()
        {
            // Starts from the base list, so the commit field and formula variables are added on
            // top of the base fields; duplicates are not removed here.
            List<string> fieldList = base.CustomReadFields();

            //提交值 字段
            AddFieldElement(fieldList, Rule.SourceCommitFieldKey);

            //如果反写提交量 有自定义字段， 则读取目标与源单 单据体所有数据
            string[] sourceWriteBackFormulaFields = CalcExprParser.GetExprVariables(Rule.MaxDistributeFormula, BFUtils.GetExprssionTip(Rule));
            if (sourceWriteBackFormulaFields != null && sourceWriteBackFormulaFields.Length > 0)
            {
                fieldList.AddRange(sourceWriteBackFormulaFields);
            }

            return fieldList;
        }

        /// <summary>
        /// Handles only multi-select base data fields with a table name; any other field is
        /// ignored. It finds the object that holds the field: the active row for entry fields, its
        /// parent bill for head fields, and the first sub-head row for sub-head fields. It then
        /// gives each of the field's rows a new value from that table's sequence.
        /// </summary>
        void SetPkValue(Field field)
        {
            if (field is MulBaseDataField)
            {
                MulBaseDataField mulBaseData = field as MulBaseDataField;
                if (string.IsNullOrWhiteSpace(mulBaseData.TableName))
                {
                    return;
                }
                DynamicObject row = BOSDynamicRow.ActiveObject;
                if (mulBaseData.Entity is HeadEntity)
                {
                    row = BOSDynamicRow.ActiveObject.Parent as DynamicObject;
                }
                else if (mulBaseData.Entity is SubHeadEntity)
                {
                    DynamicObject parent = BOSDynamicRow.ActiveObject.Parent as DynamicObject;
                    DynamicObjectCollection subHeadData = mulBaseData.Entity.DynamicProperty.GetValue(parent) as DynamicObjectCollection;
                    row = subHeadData[0];
                }
                DynamicObjectCollection entryData = mulBaseData.DynamicProperty.GetValue(row) as DynamicObjectCollection;
                if (entryData != null && entryData.Count > 0)
                {
                    SequenceReader sequence = new SequenceReader(this.Context);
                    // One sequence value is requested per row, so seqValues[i] lines up with row
                    // i; with 3 rows, 3 values are written in order into property 0 of each row.
                    var seqValues = sequence.GetSequence<long>(mulBaseData.TableName, entryData.Count).ToArray();
                    int iIndex = 0;
                    foreach (var rowEntryData in entryData)
                    {
                        rowEntryData[0] = seqValues[iIndex];
                        iIndex++;
                    }
                }

            }
        }

        protected override void DoTaskBefore()
        {
        }

        /// <summary>
        /// 把源单行的真实反写量累加到源单提交字段；携带值规则直接写入所带的值
        /// </summary>
        protected override void DoTask()
        {
            // Carried-value rules replace the stored value instead of adding to it.
            if (WriteBackRow.WT == (int)WriteBackType.CVal)
            {
                BOSDynamicRow.SetFieldValue(SourceCommitField.Key, WriteBackRow.CVal);
                // The carried value's multi-select rows get fresh keys from the field's table.
                SetPkValue(SourceCommitField);
                return;
            }
            // Convert.ToDecimal turns null into 0, so an empty field starts from zero; for
            // example, a stored 40 plus Val 15 gives 55, and a Val of -15 gives 25.
            decimal commitValue = Convert.ToDecimal(BOSDynamicRow.GetFieldValue(SourceCommitField.Key));
            BOSDynamicRow.SetFieldValue(SourceCommitField.Key, commitValue + SourceRow.Val);
        }

        protected override void DoTaskLast()
        {

            // The plug-in sees the row after DoTask has changed it, together with the rule,
            // write-back row and source row.
            var serverPlugProxy = EngineContext.ServicePlugInProxy;
            var afterCommitAmountEventArgs = new Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterCommitAmountEventArgs()
            {
                SourceBusinessInfo = SourceBusinessInfo,
                SourceEntity = SourceEntity,
                SourceDataObject = _billDataEntity,
                SourceActiveRow = _entityDataEntity,
                SourceCommitField = SourceCommitField,
                Rule = Rule,
                WriteBackRuleRow = WriteBackRow,
                WriteBackSourceRow = SourceRow,
                OperationName = EngineContext.CurrWriteBackOpType.ToString()
            };
            serverPlugProxy.FireAfterCommitAmount(afterCommitAmountEventArgs);

            // The value is read and logged only if the source entity's type has the commit
            // property; otherwise nothing is logged.
            var commitPropertyName = $"{SourceCommitField.DynamicProperty.Name}";
            //校验反写后是否把数据反写到了提交满足字段里
            if (this.SourceRow.SourceDataEntity.DynamicObjectType.Properties.Contains(commitPropertyName))
            {
                var commitFieldValue = this.SourceCommitField.DynamicProperty.GetValue(this.SourceRow.SourceDataEntity);
                EngineContext.WBLogHelper.AddWBRowInfo(WriteBackRow.Id, WriteBackRow.Row, WBMsgType.afterCommitAmountValue, commitFieldValue, this.SourceRow);
            }

        }
    }
}
