/*
 * Chooses the main business organization id for the target bill. In a multi-org context, a nonzero
 * MainOrgID wins, then the "TargetOrgId" option variable, then the current organization. Otherwise
 * the current organization is used directly, and a missing current organization yields 0 on every
 * branch.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Orm;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush
{
    /// <summary>
	/// 获取转换的目标单据主业务组织内码
	/// </summary>
	public sealed class GetPushMainOrgIDAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 转换的上下文
        /// </summary>
        [InputProperty]
        public Kingdee.BOS.Context Context
        {
            get;
            set;
        }

        /// <summary>
        /// 指定的主业务组织内码
        /// </summary>
        [InputProperty]
        public long MainOrgID
        {
            get;
            set;
        }

        /// <summary>
        /// 选项参数
        /// </summary>
        [InputProperty]
        public OperateOption Option
        {
            get;
            set;
        }

        /// <summary>
        /// 用户选择的行
        /// </summary>
        [InputProperty]
        public IEnumerable<ListSelectedRow> SelectedRows
        {
            get;
            set;
        }

        /// <summary>
        /// 目标业务定义
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 目标单据的主业务组织内码
        /// </summary>
        [OutputProperty]
        public long TargetMainOrgID
        {
            get;
            set;
        }

        /// <summary>
        /// 引用获取主业务组织
        /// </summary>
        public override void Do()
        {
            // Only multi-org contexts consult the explicit id and the option variable.
            if (this.Context.IsMultiOrg)
            {
                // A zero MainOrgID means no explicit organization was given, so the lookup falls
                // through to the option.
                if (this.MainOrgID != 0L)
                {
                    this.TargetMainOrgID = this.MainOrgID;
                    return;
                }
                long targetOrgId;
                // A missing "TargetOrgId" variable falls back to the current organization, or 0
                // when there is none. A variable that is present is used as is, even when it is 0.
                if (!this.Option.TryGetVariableValue<long>("TargetOrgId", out targetOrgId))
                {
                    this.TargetMainOrgID = ((this.Context.CurrentOrganizationInfo == null) ? 0L : this.Context.CurrentOrganizationInfo.ID);
                    return;
                }
                this.TargetMainOrgID = targetOrgId;
                return;
            }
            else
            {
                // Single-org contexts ignore MainOrgID and the option and always take the current
                // organization, or 0 when none is set.
                this.TargetMainOrgID = ((this.Context.CurrentOrganizationInfo == null) ? 0L : this.Context.CurrentOrganizationInfo.ID);
            }
        }
    }
}
