/*
 * Reads the target bill's bill type id into TargetBillTypeId for later convert steps. It takes the
 * first BillTypeField in the target field list and reads that field's reference id from
 * TargetData.
 */
using System.Linq;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    internal sealed class ReadTargetBillTypeIdAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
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
        /// [输出]目标单的单据类型标识
        /// </summary>
        [OutputProperty]
        public string TargetBillTypeId { get; set; }

        /// <summary>
        /// 读取目标单的单据类型标识
        /// </summary>
        public override void Do()
        {
            // Reset first, so the output is empty and not a stale value when there is no bill type
            // field or its id is blank.
            this.TargetBillTypeId = string.Empty;

            // Only the first BillTypeField found is used if several exist.
            BillTypeField billTypeField = TargetBusinessInfo.GetFieldList()
                .FirstOrDefault(item => item is BillTypeField) as BillTypeField;
            if (billTypeField != null)
            {
                string value = billTypeField.RefIDDynamicProperty.GetValue(this.TargetData) as string;
                // A whitespace-only id is treated as no bill type, leaving the output empty.
                if (!string.IsNullOrWhiteSpace(value))//下推时，目标单据类型 不能为空字符串
                {
                    this.TargetBillTypeId = value;
                }
            }
        }
    }
}
