/*
 * Checks whether a write-back pushes a source row past its limit, by evaluating the rule's excess
 * check formula against the active source row. CustomReadFields has to run first: it builds the
 * per-row check-type delegate and lists the formula variables to load. CanWriteBack picks the
 * check type for each row, lets plug-ins cancel the check or supply their own formula, and in
 * once-over mode may rewrite the formula around the amount already written. DoTask evaluates the
 * chosen expression, lets plug-ins override the outcome, and queues a warning when the row
 * exceeds. ExcessCheckBeforeWriteLogic reuses all of this but always refuses entry.
 */
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Collections.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.BusinessFlow.WriteBackLogicUnit
{
    /// <summary>
    /// 超额检查(正式检查公式)逻辑单元
    /// </summary>
    class ExcessCheckLogic : AbstractBillWritebackLogic
    {
        /// <summary>
        /// Check type of the row being processed; CanWriteBack sets it again for every row, because
        /// rows can select different types.
        /// </summary>
        private ExcessCheckType _excessCheckType = ExcessCheckType.AllowExceed;

        /// <summary>
        /// Expression that DoTask evaluates. CanWriteBack sets it from the rule, and it may then be
        /// replaced by a rewritten formula or by a plug-in formula.
        /// </summary>
        private BOSExpression _realExpression;

        /// <summary>
        /// Created once and then reused. The select-formula delegate and DoTask both share it, and
        /// each of them resets Condition, ActiveRow and ErrorTip before evaluating.
        /// </summary>
        private VerifyExpressionParameter _verifyParameter;

        /// <summary>
        /// 逻辑单元准入条件
        /// </summary>
        protected override bool CanWriteBack
        {
            get
            {
                // Holds the reason the row is skipped. The finally block logs it only when set, so
                // the path that reaches the formula check leaves no entry here.
                var sLog = string.Empty;
                // GetCurrRowExcessCheckType is null until CustomReadFields has built it, so that
                // call must come first.
                try
                {
                    // 此处每个行数据, 超限都可能不一样
                    _excessCheckType = GetCurrRowExcessCheckType();
                    // 调用基类验证
                    var isPassBasic = base.CanWriteBack;
                    //入口参数初始化
                    var serverPlugProxy = EngineContext.ServicePlugInProxy;
                    var arg = new Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.BeforeCheckHighLimitEventArgs()
                    {
                        SourceBusinessInfo = SourceBusinessInfo,
                        SourceEntity = SourceEntity,
                        SourceDataObject = _billDataEntity,
                        SourceActiveRow = _entityDataEntity,
                        Rule = Rule,
                        OperationName = EngineContext.CurrWriteBackOpType.ToString(),
                        WriteBackRuleRow = WriteBackRow,
                    };
                    //触发超额判断前
                    serverPlugProxy.FireBeforeCheckHighLimit(arg);

                    //取消超额判断
                    if (arg.Cancel)
                    {
                        sLog = "插件取消";
                        // Returning false skips the formula check for this row.
                        return false;
                    }

                    if (_excessCheckType == ExcessCheckType.AllowExceed)
                    {
                        sLog = "允许超额";
                        return false;
                    }
                    // When the plug-in asks to check only at the last time, the check runs only
                    // once the engine's write count for this source row id and rule group is zero.
                    if (arg.OnlyCheckAtLastTime && EngineContext.WriteTimes(SourceRow.SId.CId, Rule.RuleGroup) > 0)
                    {
                        sLog = "同一批次，非最后一条";
                        return false;
                    }
                    // The row is skipped only when neither the rule nor the plug-in supplies a
                    // formula.
                    if (string.IsNullOrWhiteSpace(Rule.ExcessCheckFormula) && string.IsNullOrWhiteSpace(arg.ExcessCheckFormula))
                    {
                        sLog = "没有检查公式条件";
                        return false;
                    }
                    //业务实体的检查限额表达式
                    if (Rule.ExcessCheckExpression == null)
                    {
                        // The parsed expression is cached on the rule, so later rows reuse it
                        // instead of parsing again.
                        Rule.ExcessCheckExpression = new BOSExpression(Rule.ExcessCheckFormula, ExpressionKind.Formula);
                    }
                    // This starts from the rule's expression; CanCheckInOverOneTimeModel, called
                    // next, may swap it for a rewritten one.
                    _realExpression = Rule.ExcessCheckExpression;
                    //表达式验证
                    isPassBasic = CanCheckInOverOneTimeModel();
                    //根据需求CRM00000360133 ，这个对接通用的模块，实现可以选择反写超额的时候是否检查基础资料的控制
                    if (arg.MustCheck)
                    {
                        // MustCheck forces the check even when once-over mode could not decide
                        // from the signs of the amounts.
                        isPassBasic = true;
                    }
                    // true-表示通过反写限额公式检查
                    var result = isPassBasic;

                    if (!string.IsNullOrWhiteSpace(arg.ExcessCheckFormula))
                    {
                        // The plug-in formula replaces any rewritten formula, but it is set after
                        // the result is fixed, so it does not change whether the check runs.
                        _realExpression = new BOSExpression(arg.ExcessCheckFormula, ExpressionKind.Formula);
                    }
                    return result;
                }
                finally
                {
                    if(sLog != string.Empty)
                    {
                        EngineContext.WBLogHelper.AddWBRowInfo(WriteBackRow.Id, WriteBackRow.Row, WBMsgType.excessCheckControl, sLog, SourceRow);
                    }
                }
            }
        }

        public override List<string> CustomReadFields()
        {
            // Builds the delegate that CanWriteBack calls for each row.
            BuildGetCheckTypeFunc();

            List<string> fieldList = base.CustomReadFields();

            //如果超额检查 有自定义字段， 则读取目标与源单 单据体所有数据
            string[] arrExceedWriteBackFormulaFields = CalcExprParser.GetExprVariables(Rule.ExcessCheckFormula, BFUtils.GetExprssionTip(Rule));
            // Variables of the check formula are loaded so the formula can be evaluated on the
            // source row.
            if (arrExceedWriteBackFormulaFields != null && arrExceedWriteBackFormulaFields.Length > 0)
            {
                fieldList.AddRange(arrExceedWriteBackFormulaFields);
            }

            //如果超额检查允许 有选择公式， 则读取目标与源单 单据体所有数据
            string[] sChooseSwitchFields = CalcExprParser.GetExprVariables(Rule.ExcessSelectFormula, BFUtils.GetExprssionTip(Rule));
            // Variables of the select formula are loaded as well, because the check-type delegate
            // evaluates it row by row.
            if (sChooseSwitchFields != null && sChooseSwitchFields.Length > 0)
            {
                fieldList.AddRange(sChooseSwitchFields);
            }

            return fieldList;
        }

        protected override void DoTaskBefore()
        {
        }

        protected override void DoTask()
        {
            // This is the rule's default message; the after-check plug-in may replace it.
            string sCheckTipMessage = Rule.ExcessCheckMessage.ToString();
            var bResult = false;
            // The constructor receives _realExpression, but Condition is set again just below, so
            // the expression of the current row is the one evaluated.
            if (_verifyParameter == null)
            {
                _verifyParameter = new VerifyExpressionParameter(
                    EngineContext.Context,
                    SubSrcBusinessInfo,
                    SourceEntity.Key,
                    _realExpression,
                    EngineContext.FunctionLib
                    );
            }
            _verifyParameter.Condition = _realExpression;
            _verifyParameter.ActiveRow = _entityDataEntity;
            _verifyParameter.ErrorTip = BFUtils.GetExprssionTip(Rule);
            // A true result means the row is over its limit, as it is passed on as
            // IsExcessHighLimit.
            bResult = Kingdee.BOS.Core.Metadata.Util.ConditionParser.VerifyExpression(_verifyParameter);

            var serverPlugProxy = EngineContext.ServicePlugInProxy;
            var arg = new Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterCheckHighLimitEventArgs()
            {
                SourceBusinessInfo = SourceBusinessInfo,
                SourceEntity = SourceEntity,
                SourceDataObject = _billDataEntity,
                SourceActiveRow = _entityDataEntity,
                Rule = Rule,
                OperationName = EngineContext.CurrWriteBackOpType.ToString(),
                WriteBackRuleRow = WriteBackRow,
                IsExcessHighLimit = bResult,
                ErrorMessage = sCheckTipMessage,
            };
            //执行超额表达式判断后
            serverPlugProxy.FireAfterCheckHighLimit(arg);
            // The plug-in's values win, so it can suppress or raise the warning and reword its
            // message.
            bResult = arg.IsExcessHighLimit;
            sCheckTipMessage = arg.ErrorMessage;

            // Excess is collected as a warning message, not thrown. The message has two lines: the
            // row position tip followed by the message, then the rule name.
            if (bResult)
            {
                StringBuilder excessMessage = new StringBuilder();
                string sMaxDistributeErrorTip = this.BuildRowIndexTip() + sCheckTipMessage;
                excessMessage.AppendLine(sMaxDistributeErrorTip);
                string sRuleMsg = string.Format(ResManager.LoadKDString("对应的超额反写规则：{0}", "002002000024708", SubSystemType.BOS), Rule.Name.ToString());
                excessMessage.AppendLine(sRuleMsg);
                EngineContext.ExcessWarnMessages.Add(excessMessage.ToString());
            }
            // The outcome is logged whether or not the row exceeded.
            EngineContext.WBLogHelper.AddWBRowInfo(WriteBackRow.Id, WriteBackRow.Row, WBMsgType.excessCheckLogic, bResult, SourceRow);
        }


        protected override void DoTaskLast()
        {
        }

        /// <summary>
        /// 判断是否可以在单次模式下进行超额检测: 当单行数据反写多次时, 掺杂正数或负数时, 无法确认是否有超, 需要生成公式时进行替换
        /// </summary>
        /// <returns>在对应模式下可以检查时, 返回true, 否则返回false</returns>
        private bool CanCheckInOverOneTimeModel()
        {
            // Over-type write-back always passes, and its formula is left unchanged.
            if (Rule.WriteBackType == WriteBackType.Over)
            {
                return true;
            }
            // Only the once-over check type needs the sign analysis below; every other type
            // passes.
            if (_excessCheckType != ExcessCheckType.OverOneTimeCheck)
            {
                return true;
            }
            // The amount already written is taken from the write-back row's source entry whose id
            // matches this source row, ignoring case; it is 0 when there is no match.
            var WBSourceRow = WriteBackRow.SRs.FirstOrDefault(item => StringUtils.EqualsIgnoreCase(item.SId.CId, SourceRow.SId.CId));
            decimal wtval = 0;
            if (WBSourceRow != null)
            {
                wtval = WBSourceRow.Val;
            }

            decimal curval = SourceRow.Val;
            decimal srcCommitValue = Convert.ToDecimal(BOSDynamicRow.GetFieldValue(SourceCommitField.Key));
            decimal diffValue = srcCommitValue - wtval;

            if (Rule.WriteBackType == WriteBackType.Normal)
            {
                // Normal type, all positive: for example, commit 100, written 30 and current 30
                // give diff 70. The formula then sees the commit key replaced by (key - 30).
                if (diffValue > 0 && wtval > 0 && curval > 0)
                {

                    string exceedFormula = ReplaceCommitFieldKey(Rule.ExcessCheckFormula, wtval);
                    _realExpression = new BOSExpression(exceedFormula, ExpressionKind.Formula);
                    return true;
                }
                // This mirrors the positive case when every amount is negative.
                if (diffValue < 0 && wtval < 0 && curval < 0)
                {
                    string exceedFormula = ReplaceCommitFieldKey(Rule.ExcessCheckFormula, wtval);
                    _realExpression = new BOSExpression(exceedFormula, ExpressionKind.Formula);
                    return true;
                }

            }
            else if (Rule.WriteBackType == WriteBackType.Verse)
            {
                diffValue = srcCommitValue + wtval;
                // Verse type only requires the written and current amounts to have the same sign,
                // and the key becomes (key + written).
                if (wtval > 0 && curval > 0)
                {

                    string exceedFormula = ReplaceCommitFieldKey(Rule.ExcessCheckFormula, wtval);
                    _realExpression = new BOSExpression(exceedFormula, ExpressionKind.Formula);
                    return true;
                }
                if (wtval < 0 && curval < 0)
                {
                    string exceedFormula = ReplaceCommitFieldKey(Rule.ExcessCheckFormula, wtval);
                    _realExpression = new BOSExpression(exceedFormula, ExpressionKind.Formula);
                    return true;
                }
            }

            // Mixed signs or zero amounts end here; for example, Normal with written 30 and
            // current -10 returns false. CanWriteBack then skips the row unless a plug-in sets
            // MustCheck.
            return false;
        }

        /// <summary>
        /// 替换反写提交满足值，只替换参与反写检查的
        /// </summary>
        /// <param name="oldFormula"></param>
        /// <param name="amount">已经反写多少</param>
        /// <returns></returns>
        private string ReplaceCommitFieldKey(string oldFormula, decimal amount)
        {
            string result = oldFormula;
            string oldParam = Rule.SourceCommitFieldKey;
            // For key F and amount 30 this gives "(F - 30)"; for Verse it gives "(F + 30)".
            string replaceParam = string.Format("({0} - {1})", Rule.SourceCommitFieldKey, amount);
            if (Rule.WriteBackType == WriteBackType.Verse)
            {
                replaceParam = string.Format("({0} + {1})", Rule.SourceCommitFieldKey, amount);
            }
            // The formula is rewritten only if the commit key is one of its variables, compared
            // case-insensitively; otherwise it is returned unchanged.
            var formulaArr = CalcExprParser.GetExprVariables(result, BFUtils.GetExprssionTip(Rule));
            foreach (var variableName in formulaArr)
            {
                if (!string.IsNullOrWhiteSpace(variableName))
                {
                    if (StringUtils.EqualsIgnoreCase(variableName, oldParam))
                    {
                        // Every whole occurrence of the key, in any case, is replaced at once;
                        // longer names that contain it are left alone.
                        string pattern = @"(?<![\w.])" + Regex.Escape(oldParam) + @"(?![\w.])";
                        result = Regex.Replace(result, pattern, m => replaceParam, RegexOptions.IgnoreCase);
                        break;
                    }
                }
            }
            return result;
        }

        #region 超额提示信息增强
        private string BuildRowIndexTip()
        {
            // A position tip is built only for entry rows of the target bill. A missing entity, a
            // head or sub-head entity, or a target row without a parent yields an empty tip, and
            // the warning then starts with the message alone.
            var entryEntity = EngineContext.TargetBusinessInfo.GetEntity(EngineContext.TargetLinkEntity.ParentEntityKey);
            if (entryEntity == null)
            {
                return string.Empty;
            }
            if (entryEntity is HeadEntity || entryEntity is SubHeadEntity)
            {
                return string.Empty;
            }

            var dest = WriteBackRow.TargetDataEntity;
            if (dest == null)
            {
                return string.Empty;
            }
            if (dest.Parent == null)
            {
                return string.Empty;
            }

            int iIndex = 1;
            // The sequence field is used when the entity has one; otherwise the row's 1-based
            // index in its parent collection is used, so the third row gives 3.
            if (entryEntity.SeqDynamicProperty != null)
            {
                iIndex = Convert.ToInt32(entryEntity.SeqDynamicProperty.GetValue(dest));
            }
            else
            {
                DynamicObject parent = dest.Parent as DynamicObject;
                DynamicObjectCollection collection = entryEntity.DynamicProperty.GetValue(parent) as DynamicObjectCollection;
                if (collection != null)
                {
                    iIndex = collection.IndexOf(dest) + 1;
                } 
            }

            string sBillNo = GetBillNoTip(dest);
            // The tip joins the target bill tip, the entry name, the row number, the source form,
            // the source bill number tip and the commit field name.
            string sTip = string.Format(ResManager.LoadKDString("{0}{1}第{2}行，反写{3}{4}{5}：", "002002030031791", SubSystemType.BOS), sBillNo, entryEntity.Name.ToString(), iIndex, SourceBusinessInfo.GetForm().ToString(), GetSourceBillNoTip(), SourceCommitField.Name.ToString());
            return sTip;
        }

        private string GetBillNoTip(DynamicObject activeRow)
        {
            var bill = activeRow;
            if (bill == null)
            {
                return string.Empty;
            }
            // Walks up the parent chain to the root object, the target bill header, where the bill
            // number is stored.
            while (bill.Parent != null)
            {
                bill = bill.Parent as DynamicObject;
            }
            Field billNo = EngineContext.TargetBusinessInfo.GetBillNoField();
            if (billNo == null)
            {
                return string.Empty;
            }
            // An empty tip is returned when the bill has no bill number property or the number is
            // blank.
            if (bill.DynamicObjectType.Properties.ContainsKey(billNo.DynamicProperty.Name))
            {
                string fizzVal = billNo.DynamicProperty.GetValue<string>(bill);
                if (string.IsNullOrWhiteSpace(fizzVal))
                {
                    return string.Empty;
                }
                string sTipInfo = string.Format(ResManager.LoadKDString("{0}{1}，", "002002030007693", SubSystemType.BOS), EngineContext.TargetBusinessInfo.GetForm().Name.ToString(), fizzVal);
                return sTipInfo;
            }
            return string.Empty;
        }
        #endregion

        private void BuildGetCheckTypeFunc()
        {
            // Without a select expression, the type is fixed. A Choose type then falls back to
            // ExcessSelectTrue, or to AllowExceed if that is also Choose.
            if (this.Rule.ExcessSelectExpression == null)
            {
                if (this.Rule.ExcessCheckType != ExcessCheckType.Choose)
                {
                    this.GetCurrRowExcessCheckType = () => this.Rule.ExcessCheckType;
                }
                else
                {
                    if (Rule.ExcessSelectTrue == ExcessCheckType.Choose)
                    {
                        this.GetCurrRowExcessCheckType = () => ExcessCheckType.AllowExceed;
                    }
                    else
                    {
                        this.GetCurrRowExcessCheckType = () => Rule.ExcessSelectTrue;
                    }
                }
            }
            else
            {
                if (this.Rule.ExcessCheckType != ExcessCheckType.Choose)
                {
                    this.GetCurrRowExcessCheckType = () => this.Rule.ExcessCheckType;
                }
                else
                {
                    // With a select expression and a Choose type, the delegate evaluates the
                    // expression on each active row and picks the True or False type. Choose is
                    // mapped to AllowExceed, so the delegate never returns Choose.
                    this.GetCurrRowExcessCheckType = () =>
                    {
                        if (_verifyParameter == null)
                        {
                            _verifyParameter = new VerifyExpressionParameter(
                                EngineContext.Context,
                                SubSrcBusinessInfo,
                                SourceEntity.Key,
                                _realExpression,
                                EngineContext.FunctionLib
                                );
                        }
                        // The shared parameter object is reused here, which is why DoTask sets
                        // Condition again before its own evaluation.
                        _verifyParameter.Condition = Rule.ExcessSelectExpression;
                        _verifyParameter.ActiveRow = _entityDataEntity;
                        _verifyParameter.ErrorTip = BFUtils.GetExprssionTip(Rule);
                        bool result = ConditionParser.VerifyExpression(_verifyParameter);
                        ExcessCheckType checkResult = ExcessCheckType.AllowExceed;
                        if (result)
                        {
                            checkResult = Rule.ExcessSelectTrue;
                        }
                        else
                        {
                            checkResult = Rule.ExcessSelectFalse;
                        }
                        if (checkResult == ExcessCheckType.Choose)
                        {
                            checkResult = ExcessCheckType.AllowExceed;
                        }
                        return checkResult;
                    };
                }
            }
        }

        /// <summary>
        /// Null until BuildGetCheckTypeFunc runs; CanWriteBack calls it for every row.
        /// </summary>
        private Func<ExcessCheckType> GetCurrRowExcessCheckType { get; set; }

        /// <summary>
        /// Returns the source bill number wrapped as 【number】，, or an empty string when the form,
        /// the bill or its number field is missing. A blank number is returned without wrapping.
        /// </summary>
        private string GetSourceBillNoTip()
        {
            string sNoTip = string.Empty;
            if (this.SourceBusinessInfo == null || this._billDataEntity == null)
            {
                return sNoTip;
            }
            Field billNo = SourceBusinessInfo.GetBillNoField();
            if (billNo == null || !_billDataEntity.DynamicObjectType.Properties.ContainsKey(billNo.DynamicProperty.Name))
            {
                return sNoTip;
            }
            sNoTip = billNo.DynamicProperty.GetValue<string>(_billDataEntity);
            if (!string.IsNullOrWhiteSpace(sNoTip))
            {
                sNoTip = string.Format("【{0}】，", sNoTip);
            }
            return sNoTip;
        }
    }

    /// <summary>
    /// The gate always refuses, so the parent's CanWriteBack is never invoked: the per-row type
    /// selection, the before-check plug-in event and the formula preparation do not run through
    /// this class.
    /// </summary>
    class ExcessCheckBeforeWriteLogic : ExcessCheckLogic
    {
        protected override bool CanWriteBack
        {
            get
            {
                return false;
            }
        }

    }
}
