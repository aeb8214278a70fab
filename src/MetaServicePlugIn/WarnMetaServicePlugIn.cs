/*
 * After the base form save handling, AfterSave calls AddWarnObjectToList, a private method with no
 * statements, so saving a message warning form behaves as it does in the base class.
 */
using System;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 消息预警服务类
    /// </summary>
    public class WarnMetaServicePlugIn : FormMetaServicePlugIn
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="domainModel">领域模型</param>
        public WarnMetaServicePlugIn(Context ctx, DomainModel domainModel) : base(ctx, domainModel) { }

        /// <summary>
        /// 保存触发
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            base.AfterSave(eventArgs);

            AddWarnObjectToList();
        }

        private void AddWarnObjectToList()
        {
        }
    }
}
