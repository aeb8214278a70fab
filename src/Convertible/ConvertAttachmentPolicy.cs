/*
 * A conversion policy for attachments that wraps a ConvertAttachmentPolicyElement and adds an
 * AttachmentDefaultAction logical unit in both the creating phase and the drawing phase. In each
 * phase the base class adds its units first, so the attachment action follows them in the
 * collection.
 */
using Kingdee.BOS.App.Core.Convertible.AttachmentPolicy;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 表示转换附件策略的类
    /// </summary>	
    public class ConvertAttachmentPolicy : ConvertPolicy<ConvertAttachmentPolicyElement>
    {
        /// <summary>
        /// 使用转换附件配置模型初始化类的实例
        /// </summary>
        /// <param name="config">转换附件配置模型</param>
        public ConvertAttachmentPolicy(ConvertAttachmentPolicyElement config) : base(config)
        {
        }

        /// <summary>
        /// 在申明阶段运行的逻辑操作
        /// </summary>
        /// <param name="units">逻辑操作集合</param>
        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
            // A fresh unit is requested for each phase, so attachment resolution runs in both the
            // creating and the drawing phase.
            units.Add(base.CreateLogicalUnit<AttachmentDefaultAction>());
        }

        /// <summary>
        /// 在绘制阶段运行的逻辑操作
        /// </summary>
        /// <param name="units">逻辑操作集合</param>
        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);
            units.Add(base.CreateLogicalUnit<AttachmentDefaultAction>());
        }
    }
}
