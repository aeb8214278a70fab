/*
 * Scans form metadata for divisions that no check against 0 guards, and reports each one as an
 * error result. Check walks every bill, basic-data or model-type-500 form in CheckedObjects and
 * visits each place an expression can sit: operation validations and server services, entity
 * service rules and their true/false services, field update actions, and button click actions on
 * main, list and entry-entity menus. Each precondition is tested alone, and each service parameter
 * is tested together with the precondition that governs it, through InvalidExp. InvalidExp finds
 * the first divisor and looks for a comparison of it with 0 in either string. If one form throws,
 * the error is logged and the scan continues with the next form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    public class ExpressionDivideByZeroBosCheck : AbstractMetadataBosCheck
    {
        public ExpressionDivideByZeroBosCheck()
            : base()
        {
            // CheckItem holds this check's name and description; unlike the result texts below,
            // these are plain literals and are not loaded through ResManager.
            this.CheckItem = new BosCheckInfo
            {
                Name = "表达式除零检测",
                Desc = "检查元数据中的表达式是否存在除零的风险"
            };
        }

        public override void Check()
        {
            base.Check();
            // CheckedObjects must hold only FormMetadata, because the foreach casts each element,
            // and a failed cast would happen outside the per-form try/catch.
            foreach (FormMetadata item in this.CheckedObjects)
            {
                // Cancellation is polled once per form; returning here ends the whole check, and
                // results already added for earlier forms remain.
                if (this.IsCancellationRequested())
                    return;
                // Forms of any other model type are skipped without a result.
                if (item.ModelTypeId == ModelType.ModelType_Bill || item.ModelTypeId == ModelType.ModelType_BasicData || item.ModelTypeId == 500)
                {
                    // The try covers one form, so an exception partway through keeps the results
                    // already added for this form, goes to the catch below, and lets the loop move
                    // on.
                    try
                    {
                        // The form Id becomes CheckObject on every result for this form, so all of
                        // a form's findings share it.
                        string formNumber = item.BusinessInfo.GetForm().Id;
                        List<FormOperation> operations = item.BusinessInfo.GetForm().FormOperations;
                        // A form whose operation list ListUtils.IsEmpty reports as empty goes
                        // straight to the entity rules.
                        if (!ListUtils.IsEmpty(operations))
                        {
                            foreach (var op in operations)
                            {
                                // For validation rules only PreCondition is tested, and there is
                                // no second string to search for a guard.
                                foreach (var validation in op.Validations)
                                {
                                    if (InvalidExp(validation.PreCondition))
                                    {
                                        BosCheckResult bcr = new BosCheckResult
                                        {
                                            CheckObject = formNumber,
                                            CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                        };
                                        // Every finding in this check has Error level; only the
                                        // message template and its arguments change between
                                        // branches.
                                        bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                        bcr.CheckResult = string.Format(ResManager.LoadKDString("操作【{0}】的校验规则【{1}】的前置条件【{2}】存在除零风险，请核查后修复。", "00215132030032452", SubSystemType.CORE), GetFormOperationDisplayName(op), validation.Description, validation.PreCondition);
                                        this.AddCheckResult(bcr);
                                    }
                                }

                                // AppBusinessService is null-checked before its loop, while
                                // Validations above is iterated directly.
                                if (op.AppBusinessService != null)
                                {
                                    foreach (var service in op.AppBusinessService)
                                    {
                                        if (InvalidExp(service.PreCondition))
                                        {
                                            BosCheckResult bcr = new BosCheckResult
                                            {
                                                CheckObject = formNumber,
                                                CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                            };
                                            bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                            bcr.CheckResult = string.Format(ResManager.LoadKDString("操作【{0}】的服务端服务【{1}】的前置条件【{2}】存在除零风险，请核查后修复。", "00215132030032453", SubSystemType.CORE), GetFormOperationDisplayName(op), GetFormBusinessServiceDisplayName(service), service.PreCondition);
                                            this.AddCheckResult(bcr);
                                        }

                                        // Parameters holds the service's calculation expression,
                                        // and PreCondition is passed as the second guard source,
                                        // so a divisor compared with 0 there clears the parameter.
                                        // One service can therefore add two results: one for its
                                        // precondition and one for its parameters.
                                        if (InvalidExp(service.Parameters, service.PreCondition))
                                        {
                                            BosCheckResult bcr = new BosCheckResult
                                            {
                                                CheckObject = formNumber,
                                                CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                            };
                                            bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                            bcr.CheckResult = string.Format(ResManager.LoadKDString("操作【{0}】的服务端服务【{1}】的计算表达式【{2}】的前置条件【{3}】存在除零风险，请核查后修复。", "00215132030032454", SubSystemType.CORE), GetFormOperationDisplayName(op), GetFormBusinessServiceDisplayName(service), service.Parameters, service.PreCondition);
                                            this.AddCheckResult(bcr);
                                        }
                                    }
                                }
                            }
                        }
                        #region 普通实体规则
                        // Entity service rules come from each entity in Entrys; an entity whose
                        // rule list is empty adds nothing.
                        foreach (var entity in item.BusinessInfo.Entrys)
                        {
                            if (!ListUtils.IsEmpty(entity.EntityServiceRules))
                            {
                                foreach (var rule in entity.EntityServiceRules)
                                {
                                    if (InvalidExp(rule.PreCondition))
                                    {
                                        BosCheckResult bcr = new BosCheckResult
                                        {
                                            CheckObject = formNumber,
                                            CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                        };
                                        bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                        bcr.CheckResult = string.Format(ResManager.LoadKDString("实体【{0}】的实体服务规则【{1}】的前置条件【{2}】存在除零风险，请核查后修复。",
                                          "00215132030032455", SubSystemType.CORE), this.GetEntityDisplayName(entity), rule.Description, rule.PreCondition
                                          );
                                        this.AddCheckResult(bcr);
                                    }

                                    // For the true-branch services, the guard source is
                                    // rule.PreCondition, and the service's own PreCondition is not
                                    // tested here.
                                    if (rule.WhenTrueBusinessServices != null && rule.WhenTrueBusinessServices.Count > 0)
                                    {
                                        foreach (FormBusinessService service in rule.WhenTrueBusinessServices)
                                        {
                                            if (InvalidExp(service.Parameters, rule.PreCondition))
                                            {
                                                BosCheckResult bcr = new BosCheckResult
                                                {
                                                    CheckObject = formNumber,
                                                    CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                };
                                                bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                bcr.CheckResult = string.Format(ResManager.LoadKDString("实体【{0}】的实体服务规则【{1}】的True计算表达式【{2}】的前置条件【{3}】存在除零风险，请核查后修复。",
                                                    "00215132030032456", SubSystemType.CORE), this.GetEntityDisplayName(entity), rule.Description, service.Parameters, rule.PreCondition
                                                    );
                                                this.AddCheckResult(bcr);
                                            }
                                        }
                                    }

                                    // This mirrors the true branch; only the message key and text,
                                    // which name the False expression, differ.
                                    if (rule.WhenFalseBusinessServices != null && rule.WhenFalseBusinessServices.Count > 0)
                                    {
                                        foreach (FormBusinessService service in rule.WhenFalseBusinessServices)
                                        {
                                            if (InvalidExp(service.Parameters, rule.PreCondition))
                                            {
                                                BosCheckResult bcr = new BosCheckResult
                                                {
                                                    CheckObject = formNumber,
                                                    CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                };
                                                bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                bcr.CheckResult = string.Format(ResManager.LoadKDString("实体【{0}】的实体服务规则【{1}】的False计算表达式【{2}】的前置条件【{3}】存在除零风险，请核查后修复。",
                                                    "00215132030032457", SubSystemType.CORE), this.GetEntityDisplayName(entity), rule.Description, service.Parameters, rule.PreCondition
                                                    );
                                                this.AddCheckResult(bcr);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion 普通实体规则

                        #region 字段值更新服务
                        // Fields come from GetFieldList. Their update actions follow the same
                        // pattern as operation services, testing the precondition alone and then
                        // the parameters with the precondition as guard, and the message uses the
                        // action's Description as its name.
                        foreach (var field in item.BusinessInfo.GetFieldList())
                        {
                            if (!ListUtils.IsEmpty(field.UpdateActions))
                            {
                                foreach (var service in field.UpdateActions)
                                {
                                    if (InvalidExp(service.PreCondition))
                                    {
                                        BosCheckResult bcr = new BosCheckResult
                                        {
                                            CheckObject = formNumber,
                                            CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                        };
                                        bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                        bcr.CheckResult = string.Format(ResManager.LoadKDString("字段【{0}】的值更新事件绑定的服务【{1}】的前置条件【{2}】存在除零风险，请核查后修复。", 
                                            "00215132030032458", SubSystemType.CORE), this.GetFieldDisplayName(field), service.Description, service.PreCondition
                                            );
                                        this.AddCheckResult(bcr);
                                    }

                                    if (InvalidExp(service.Parameters, service.PreCondition))
                                    {
                                        BosCheckResult bcr = new BosCheckResult
                                        {
                                            CheckObject = formNumber,
                                            CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                        };
                                        bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                        bcr.CheckResult = string.Format(ResManager.LoadKDString("字段【{0}】的值更新事件绑定的服务【{1}】的计算表达式【{2}】的前置条件【{3}】存在除零风险，请核查后修复。", 
                                          "00215132030032459", SubSystemType.CORE), this.GetFieldDisplayName(field), service.Description, service.Parameters, service.PreCondition
                                          );
                                        this.AddCheckResult(bcr);
                                    }
                                }
                            }
                        }
                        #endregion 字段值更新服务

                        #region 菜单
                        // Menus are scanned once per layout in LayoutInfos, and GetFormAppearance
                        // is called again for each access instead of being kept in a local.
                        foreach (var info in item.LayoutInfos)
                        {
                            if (info.GetFormAppearance().Menu != null && !ListUtils.IsEmpty(info.GetFormAppearance().Menu.BarItems))
                            {
                                foreach (BarItem myBar in info.GetFormAppearance().Menu.BarItems)
                                {
                                    if (!ListUtils.IsEmpty(myBar.ClickActions))
                                    {
                                        foreach (var service in myBar.ClickActions)
                                        {
                                            if (InvalidExp(service.PreCondition))
                                            {
                                                BosCheckResult bcr = new BosCheckResult
                                                {
                                                    CheckObject = formNumber,
                                                    CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                };
                                                bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                bcr.CheckResult = string.Format(ResManager.LoadKDString("主菜单的按钮【{0}】的点击事件绑定的服务【{1}】的前置条件【{2}】存在除零风险，请核查后修复。",
                                                    "00215132030032460", SubSystemType.CORE), this.GetAppearanceDisplayName(myBar), service.Description, service.PreCondition
                                                    );
                                                this.AddCheckResult(bcr);
                                            }

                                            if (InvalidExp(service.Parameters, service.PreCondition))
                                            {
                                                BosCheckResult bcr = new BosCheckResult
                                                {
                                                    CheckObject = formNumber,
                                                    CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                };
                                                bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                bcr.CheckResult = string.Format(ResManager.LoadKDString("主菜单的按钮【{0}】的点击事件绑定的服务【{1}】的计算表达式【{2}】的前置条件【{3}】存在除零风险，请核查后修复。", 
                                                    "00215132030032461", SubSystemType.CORE), this.GetAppearanceDisplayName(myBar), service.Description, service.Parameters, service.PreCondition
                                                    );
                                                this.AddCheckResult(bcr);
                                            }
                                        }
                                    }
                                }
                            }

                            // List-menu buttons are handled like main-menu buttons; only the
                            // message keys differ.
                            if (info.GetFormAppearance().ListMenu != null && !ListUtils.IsEmpty(info.GetFormAppearance().ListMenu.BarItems))
                            {
                                foreach (BarItem myBar in info.GetFormAppearance().ListMenu.BarItems)
                                {
                                    if (!ListUtils.IsEmpty(myBar.ClickActions))
                                    {
                                        foreach (var service in myBar.ClickActions)
                                        {
                                            if (InvalidExp(service.PreCondition))
                                            {
                                                BosCheckResult bcr = new BosCheckResult
                                                {
                                                    CheckObject = formNumber,
                                                    CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                };
                                                bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                bcr.CheckResult = string.Format(ResManager.LoadKDString("列表菜单的按钮【{0}】的点击事件绑定的服务【{1}】的前置条件【{2}】存在除零风险，请核查后修复。",
                                                    "00215132030032462", SubSystemType.CORE), this.GetAppearanceDisplayName(myBar), service.Description, service.PreCondition
                                                    );
                                                this.AddCheckResult(bcr);
                                            }
                                            if (InvalidExp(service.Parameters, service.PreCondition))
                                            {
                                                BosCheckResult bcr = new BosCheckResult
                                                {
                                                    CheckObject = formNumber,
                                                    CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                };
                                                bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                bcr.CheckResult = string.Format(ResManager.LoadKDString("列表菜单的按钮【{0}】的点击事件绑定的服务【{1}】的计算表达式【{2}】的前置条件【{3}】存在除零风险，请核查后修复。", 
                                                    "00215132030032463", SubSystemType.CORE), this.GetAppearanceDisplayName(myBar), service.Description, service.Parameters, service.PreCondition
                                                    );
                                                this.AddCheckResult(bcr);
                                            }
                                        }
                                    }
                                }
                            }

                            // The entry-entity appearances come from item.GetLayoutInfo() rather
                            // than from the loop's info, so this block runs once for each layout
                            // in LayoutInfos over the same entry entities.
                            var collectionEntityAppearances = item.GetLayoutInfo().GetEntityAppearances().OfType<EntryEntityAppearance>();
                            foreach (EntryEntityAppearance entryEntity in collectionEntityAppearances)
                            {
                                if (entryEntity.Menu != null && !ListUtils.IsEmpty(entryEntity.Menu.BarItems))
                                {
                                    foreach (BarItem myBar in entryEntity.Menu.BarItems)
                                    {
                                        if (!ListUtils.IsEmpty(myBar.ClickActions))
                                        {
                                            foreach (var service in myBar.ClickActions)
                                            {
                                                if (InvalidExp(service.PreCondition))
                                                {
                                                    BosCheckResult bcr = new BosCheckResult
                                                    {
                                                        CheckObject = formNumber,
                                                        CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                    };
                                                    bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                    // The entity name is taken from the appearance's
                                                    // Entity, so these messages have one more
                                                    // placeholder than the form-level menu messages.
                                                    bcr.CheckResult = string.Format(ResManager.LoadKDString("单据体【{0}】的菜单的按钮【{1}】的点击事件绑定的服务【{2}】的前置条件【{3}】存在除零风险，请核查后修复。",
                                                       "00215132030032464", SubSystemType.CORE), this.GetEntityDisplayName(entryEntity.Entity), this.GetAppearanceDisplayName(myBar), service.Description, service.PreCondition
                                                       );
                                                    this.AddCheckResult(bcr);
                                                }

                                                if (InvalidExp(service.Parameters, service.PreCondition))
                                                {
                                                    BosCheckResult bcr = new BosCheckResult
                                                    {
                                                        CheckObject = formNumber,
                                                        CheckSubItemName = ResManager.LoadKDString("检查表达式是否存在除零风险(运行时反复发生除零异常会导致IIS奔溃)", "00215132030032606", SubSystemType.CORE)
                                                    };
                                                    bcr.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                                    bcr.CheckResult = string.Format(ResManager.LoadKDString("单据体【{0}】的菜单的按钮【{1}】的点击事件绑定的服务【{2}】的计算表达式【{3}】的前置条件【{4}】存在除零风险，请核查后修复。", 
                                                        "00215132030032465", SubSystemType.CORE), this.GetEntityDisplayName(entryEntity.Entity), this.GetAppearanceDisplayName(myBar), service.Description, service.Parameters, service.PreCondition
                                                        );
                                                    this.AddCheckResult(bcr);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion 菜单
                    }
                    catch (Exception ex)
                    {
                        // The exception goes to AddLog, not to AddCheckResult, so the failure
                        // appears in the log rather than as a check result.
                        this.AddLog(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when exp divides by something that no comparison with 0 guards, and false
        /// otherwise. For example, take exp "FAmount/FQty" with preExp "FQty&gt;0". There is no
        /// parenthesis after the slash, so the fallback pattern yields the divisor FQty. The guard
        /// pattern finds nothing in exp but matches "FQty&gt;0" in preExp, so ret is true and false
        /// is returned. With preExp empty, the same exp returns true.
        /// </summary>
        private bool InvalidExp(string exp, string preExp = "")
        {
            // A null or blank expression holds no division and is never reported.
            if(string.IsNullOrWhiteSpace(exp))
            {
                return false;
            }

            //先找/xxx
            var patternStr = @"/[\s]*[\(][\s]*([\w*\s]+)[^\w]*";
            // The first pattern targets a parenthesised divisor: in "FQty / (FPrice * FRate)"
            // group 1 captures "FPrice * FRate", which is made only of word characters, asterisks
            // and spaces. Regex.Match returns the first match only, so later divisions in the same
            // expression are not examined.
            var m = System.Text.RegularExpressions.Regex.Match(exp, patternStr);
            if(!m.Success || m.Groups.Count < 1)
            {
                // 再找 /[asw_xxx]
                patternStr = @"/[\s]*([\w]+)[^\w]*";
                // This fallback handles a bare divisor: in "FAmount / FQty" group 1 is "FQty". The
                // capture stops at the first non-word character, and a decimal point is not a word
                // character, so "/0.5" captures just "0".
                m = System.Text.RegularExpressions.Regex.Match(exp, patternStr);

                if (!m.Success || m.Groups.Count < 1)
                {
                    // If no slash is followed by a word or a parenthesis, there is no division to
                    // report.
                    return false;
                }
            }

            var divider = m.Groups[1].Value;
            // A capture of only spaces, which "/( )" produces through the first pattern, counts as
            // no divisor.
            if(ObjectUtils.IsNullOrEmptyOrWhiteSpace(divider))
            {
                return false;
            }

            // Trimming matters because the divisor text goes into the guard pattern as it is;
            // surrounding spaces would otherwise have to appear in the comparison too.
            divider = divider.Trim();

            decimal wrongParamValue = System.Decimal.Zero;

            // A numeric literal other than zero, such as "/ 100", cannot divide by zero, so it
            // returns false at once. A literal zero, or any text that does not parse as a number,
            // goes on to the guard search.
            if(decimal.TryParse(divider, out wrongParamValue))
            {
                if (wrongParamValue != System.Decimal.Zero)
                {
                    return false;
                }
            }

            // A bare asterisk would act as a regex quantifier, so each one becomes \s*[*]+\s*. A
            // divisor "FPrice*FRate" then becomes the pattern FPrice\s*[*]+\s*FRate, which also
            // matches "FPrice * FRate" in a guard. Any spaces left inside the divisor stay
            // literal.
            divider = divider.Replace("*","\\s*[*]+\\s*");

            // The guard pattern allows optional opening parentheses or spaces before the divisor,
            // and closing ones after it, then one or more comparison characters, then 0. For FQty
            // it matches "(FQty) > 0" and "FQty<>0". The brackets form a character set, not a list
            // of alternatives, so any run of >, <, !, = or | counts as the comparison.
            var filterPattern = string.Format("[(\\s]*{0}[\\s)]*\\s*[>|<|!=|<>]+\\s*0",divider);
            // IgnoreCase lets a guard written as "fqty > 0" clear a divisor written FQty.
            var ret = System.Text.RegularExpressions.Regex.IsMatch(exp, filterPattern, RegexOptions.IgnoreCase);

            // preExp is searched only when exp has no guard of its own and preExp is non-blank;
            // the default "" skips this step.
            if(!ret && !string.IsNullOrWhiteSpace(preExp))
            {
                ret = System.Text.RegularExpressions.Regex.IsMatch(preExp, filterPattern, RegexOptions.IgnoreCase);
            }

            // The result is inverted: a guard found anywhere means false, and no guard means the
            // division is reported.
            return !ret;
        }
    }
}
