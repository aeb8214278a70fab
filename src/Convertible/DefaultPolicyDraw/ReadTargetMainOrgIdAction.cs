/*
 * Works out the target bill's main organization id into TargetMainOrgID. Forms with element type
 * 400 give 0. Others give the main organization field's reference id, or the context's current
 * organization when the form has no such field.
 */
using System;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 读取目标单的主业务组织逻辑单元
    /// </summary>
    public class ReadTargetMainOrgIdAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 转单上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }
        /// <summary>
        /// 目标单业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 目标单数据
        /// </summary>
        [InputProperty]
        public DynamicObject TargetData { get; set; }

        /// <summary>
        /// [输出]目标单的主业务组织标识
        /// </summary>
        [OutputProperty]
        public long TargetMainOrgID { get; set; }

        /// <summary>
        /// 读取目标单的主业务组织
        /// </summary>
        public override void Do()
        {
            // For element type 400 the result is 0 without reading any field.
            if (TargetBusinessInfo.GetForm().ElementType == 400)
            {
                TargetMainOrgID = 0;
                return;
            }

            // The current organization from the context is only the fallback for a form without a
            // main organization field.
            long orgId = Context.CurrentOrganizationInfo.ID;
            OrgField mainOrgField = TargetBusinessInfo.MainOrgField;
            if (mainOrgField != null)
            {
                // Convert.ToInt64 turns a null reference id into 0, so an unset field yields 0,
                // not the context organization.
                orgId = Convert.ToInt64(mainOrgField.RefIDDynamicProperty.GetValue(this.TargetData));
            }

            // 目标单的主业务组织ID
            TargetMainOrgID = orgId;
        }
    }
}
