/*
 * Flags operation validators whose condition expressions call an aggregate function over fields
 * from more than one entity while the validator's entity key is blank. Check visits each bill,
 * basic-data or model type 500 form and walks every validation of every form operation. For
 * blank-key condition validations it uses InvalidExp as a regex pre-filter, then resolves the
 * expression's field keys to their entities. The first field found on a different entity from the
 * first resolvable field triggers one error result for that validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Defect
{
    /// <summary>
    /// 检查跨实体表达式未设置父单据体的Key
    /// </summary>
    public class ExpressionParentEntityKeyBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        ///   构造方法
        /// </summary>
        public ExpressionParentEntityKeyBosCheck()
        {
            this.CheckItem = new BosCheckInfo()
            {
                Name = "跨实体表达式未设置父单据体的Key检测",
                Desc = "表达式存在子单据体与对应父单据体进行运算比较，检查是否有设置父单据体的Key"
            };
        }

        /// <summary>
        ///   检测方法
        /// </summary>
        public override void Check()
        {
            base.Check();
            foreach (FormMetadata metadata in base.CheckedObjects)
            {
                if (base.IsCancellationRequested())
                {
                    return;
                }
                // Forms of other model types are skipped entirely.
                if (metadata.ModelTypeId == ModelType.ModelType_Bill || metadata.ModelTypeId == ModelType.ModelType_BasicData || metadata.ModelTypeId == 500)
                {
                    string checkObj = metadata.BusinessInfo.GetForm().Id;
                    List<FormOperation> formOperations = metadata.BusinessInfo.GetForm().FormOperations;
                    if (!ListUtils.IsEmpty(formOperations))
                    {
                        foreach (FormOperation operation in formOperations)
                        {
                            foreach (AbstractValidation validation in operation.Validations)
                            {
                                // Validators that already name an entity key are not examined.
                                if (validation.EntityKey.IsNullOrEmptyOrWhiteSpace())
                                {
                                    // Only condition validations can pass this test, and only when
                                    // InvalidExp finds an aggregate call in their expression.
                                    if (validation is ConditionValidation conditionValidation && InvalidExp(conditionValidation.Express))
                                    {
                                        // 取字段
                                        // 例如：FParentID<>fk_FParentId.FID
                                        List<string> expFieldKeys = ConditionParser.GetExpFieldKeys(conditionValidation.Express).Select(p => p.Split('.')[0]).ToList();
                                        string entityKey = string.Empty;
                                        // The first resolvable field fixes entityKey, and keys
                                        // that resolve to no field are skipped, so fewer than two
                                        // resolvable fields never produce a report. For "sum(FQty)
                                        // > FTotal" with FQty on entry A and FTotal on entry B,
                                        // entityKey becomes A and FTotal triggers the error.
                                        foreach (var item in expFieldKeys)
                                        {
                                            Field field = metadata.BusinessInfo.GetField(item);
                                            if (field != null)
                                            {
                                                if (entityKey.IsNullOrEmptyOrWhiteSpace())
                                                {
                                                    entityKey = field.EntityKey;
                                                    continue;
                                                }
                                                else if (entityKey != field.EntityKey)
                                                {
                                                    BosCheckResult result = new BosCheckResult
                                                    {
                                                        CheckObject = checkObj,
                                                        CheckSubItemName = ResManager.LoadKDString("检查跨实体表达式是否设置父单据体Key", "0151515155404000023019", SubSystemType.BASE),
                                                        CheckResultType = BosCheckInfo.BosCheckResultType.Error,
                                                        CheckResult = string.Format(ResManager.LoadKDString("校验器【{0}】的表达式：{1} 存在子单据体与对应父单据体进行运算比较，未设置父单据体的Key。", "0151515155404000023020", SubSystemType.BASE), validation.Description, validation.Express)
                                                    };
                                                    this.AddCheckResult(result);
                                                    // Breaking after the first mismatch limits each
                                                    // validator to a single result.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the expression contains sum, avg, min, max or count, in any letter
        /// case, followed by a parenthesised list of word characters and commas; blank input
        /// returns false. "SUM(FQty)&gt;0" and "count()" match, while "FQty&gt;0" does not. The
        /// pattern is unanchored, so it also matches inside longer names such as "mysum(FQty)".
        /// </summary>
        private bool InvalidExp(string express)
        {
            if (express.IsNullOrEmptyOrWhiteSpace())
            {
                return false;
            }
            string regex = @"(sum|avg|min|max|count)\s*\(\s*(\w*,?)*\s*\)";
            bool match = Regex.IsMatch(express, regex, RegexOptions.IgnoreCase);
            return match;
        }
    }
}
