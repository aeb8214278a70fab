/*
 * Splits documents by reusing the shared DisaMergeService flow, supplying the split conversion
 * rules of the quantity field and a stricter validation result.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 拆单服务
    /// </summary>
    [HotUpdate]
    public class Disassembly : DisaMergeService
    {
        public Disassembly(Context ctx) : base(ctx)
        {
        }

		protected override List<FormBusinessService> GetFormBusinessServiceByDisaField(DisassemblyQtyField DisassemblyField)
        {
            return DisassemblyField.DisassemblyConvertRulesActions;
        }

        /// <summary>
        /// Passes when base validation leaves no errors. If errors remain, it passes only when
        /// ignore-warning is set and every error is a warning. Two warnings with ignore-warning set
        /// give true; one error plus one warning gives false, or throws with all errors when the
        /// throw option is set.
        /// </summary>
        protected override bool Validate()
        {
            base.Validate();
            if (this.OperationResult.ValidationErrors.Count > 0)
            {
                if (OperateOptionUtils.GetIgnoreWarning(this.Option))
                {
                    if (this.OperationResult.ValidationErrors.Count(p => p.Level != ErrorLevel.Warning) > 0) //还是有错误
                    {
                        //设置了抛出校验信息时，抛出校验异常
                        if (OperateOptionUtils.GetIsThrowValidationInfo(this.Option))
                        {
                            throw new ValidationException(ResManager.LoadKDString("校验出多个错误", "002002030002110",SubSystemType.BD), this.OperationResult.ValidationErrors.ToArray());
                        }
                        return false;
                    }
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}
