/*
 * Fills in a missing organization on source header rows before conversion. It takes the target
 * form's main organization field, or the create-organization field when the form's element type is
 * 400 and that key is set. It then finds the field map targeting that field and resolves the
 * mapped source key through DicFieldAlias. Finally it overwrites each SourceData row whose value
 * there converts to 0 with TargetMainOrgID. The rows are edited in place, and SourceData is also
 * exposed as output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 调整组织逻辑单元
    /// 将源单中映射到目标单主业务组织字段、且值为0的组织改为目标单的主业务组织
    /// </summary>
    public sealed class SetTargetOrgAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 转换上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }
        /// <summary>
        /// 源单的业务对象的元数据信息,不可修改。
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }
        /// <summary>
        /// 目标单业务数据模型
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }
        /// <summary>
        /// 目标单的主业务组织ID
        /// </summary>
        [InputProperty]
        public long TargetMainOrgID { get; set; }

        /// 下推源别名集合
        [InputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }

        /// <summary>
        /// 源单的表头业务数据
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public DynamicObjectCollection SourceData { get; set; }

        /// <summary>
        /// 根据转换目标单的主业务组织更改源单中组织为0的数据
        /// </summary>
        public override void Do()
        {
            OrgField mainOrgField = this.TargetBusinessInfo.MainOrgField;
            //表单指定了创建组织字段时，以创建组织字段作为主组织字段
            if (TargetBusinessInfo.GetForm().ElementType == 400 && !string.IsNullOrWhiteSpace(TargetBusinessInfo.GetForm().CreateOrgFieldKey))
            {
                // The as-cast gives null when that field is not an OrgField, which the check below
                // turns into an early exit.
                mainOrgField = TargetBusinessInfo.GetField(TargetBusinessInfo.GetForm().CreateOrgFieldKey) as OrgField;
            }

            if (mainOrgField == null) return;

            //取当前转换目标单的转换映射规则文件中目标字段为该单据的所属组织的转换字段
            FieldMapElement fieldMap = this.Configuration.FieldMaps
                .Where(t => StringUtils.EqualsIgnoreCase(t.TargetFieldKey, mainOrgField.Key))
                .FirstOrDefault();

            //未映射该组织字段或源字段为空，则不处理
            if (fieldMap == null || string.IsNullOrWhiteSpace(fieldMap.SourceFieldKey))
            {
                // Past this point DicFieldAlias must hold the mapped source key, because the
                // Dictionary indexer throws KeyNotFoundException for an absent key.
                return;
            }

            // 源单的表头字段标识
            string sourceFieldKey = this.DicFieldAlias[fieldMap.SourceFieldKey];

            //源单字段别名为空则不处理
            if (string.IsNullOrWhiteSpace(sourceFieldKey)) return;

            // Convert.ToInt64 maps a null value to 0, so empty rows are replaced too: with
            // TargetMainOrgID 100, rows holding 0 or null become 100, and a row holding 7 is kept.
            foreach (var dataRow in this.SourceData.Where(t => Convert.ToInt64(t[sourceFieldKey]) == 0))
            {
                dataRow[sourceFieldKey] = this.TargetMainOrgID;
            }

        }
    }
}
