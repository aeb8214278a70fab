/*
 * Conversion policy for LinkEntityPolicyElement configurations. Its creating, before-draw and
 * drawing overrides only call the base implementations, so it behaves like ConvertPolicy with this
 * configuration type.
 */
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 单据体关联单据体的转换策略
    /// </summary>
    public class LinkEntityPolicy : ConvertPolicy<LinkEntityPolicyElement>
    {
        /// <summary>
        /// The configuration goes straight to the base policy, which the hooks below use through
        /// base.
        /// </summary>
        public LinkEntityPolicy(LinkEntityPolicyElement configuration)
            : base(configuration)
        {
        }
        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
        }
        protected override void OnBeforeDraw(LogicalUnitCollection units)
        {
            base.OnBeforeDraw(units);
        }
        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);
        }
    }
}
