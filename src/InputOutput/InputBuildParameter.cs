/*
 * Bundles what an import/export build needs: the parameter, the context, the selected ids and
 * entity sets grouped by a string key. mainOrgField reads the main organization field from the
 * parameter's Info on every access. BuildRole is created lazily on first access by
 * InputOutputHelper, based on the parameter's build type. At that moment it copies ctx, Ids and
 * Info, so these must be set before BuildRole is first read.
 */
using Kingdee.BOS.App.Core.InputOutput.InputOutputRule;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.InputOutput;
using Kingdee.BOS.Core.Metadata.FieldElement;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.InputOutput
{
    internal class InputBuildParameter
    {
        /// <summary>
        /// 引入输出参数
        /// </summary>
        public InputOutputParameter InputOuputParameter { get; set; }

        /// <summary>
        /// 多个主业务组织
        /// </summary>
        public Dictionary<string, List<ExtendedDataEntity>> extendedDataEntitySet
        {
            get;
            set;
        }

        /// <summary>
        /// 上下文
        /// </summary>
        public Context ctx { get; set; }

        /// <summary>
        /// 主业务组织字段
        /// </summary>
        public OrgField mainOrgField
        {
            get
            {
                // Throws a NullReferenceException if InputOuputParameter or its Info has not been
                // set.
                return this.InputOuputParameter.Info.MainOrgField;
            }
        }

        private AbstractBuildRole _buildRole;

        /// <summary>
        /// 引入引出规则
        /// </summary>
        public AbstractBuildRole BuildRole
        {
            get
            {
                // The role is built once. Later changes to ctx, Ids or InputOuputParameter are not
                // passed on to the existing role.
                if (_buildRole == null)
                {
                    _buildRole = InitBuildRole();
                }
                return _buildRole;
            }
        }



        /// <summary>
        /// 选中的行
        /// </summary>
        public string[] Ids { get; set; }

        private AbstractBuildRole InitBuildRole()
        {
            var role = InputOutputHelper.GetBuildRole(InputOuputParameter.BuildType);
            role.ctx = this.ctx;
            role.Ids = Ids;
            role.Info = InputOuputParameter.Info;
            // SetContext is called only after ctx, Ids and Info have been assigned to the role.
            role.SetContext();
            return role;
        }
    }
}
