/*
 * Pipeline step whose Do does nothing, so Result passes through unchanged as both input and
 * output; the source and target business info inputs are declared but not read.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 获取查询结果
    /// </summary>
    public sealed class GetResultAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }
        #region 输入/输出

        /// <summary>
        /// Result
        /// </summary>
        [InputProperty, OutputProperty]
        public IEnumerable<object> Result { get; set; }
        #endregion

        #region Do

        /// <summary>
        /// Do
        /// </summary>
        public override void Do()
        { }
        #endregion
    }
}
