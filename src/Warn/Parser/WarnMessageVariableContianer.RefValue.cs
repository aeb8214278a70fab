using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public partial class WarnMessageVariableContianer
    {
        /// <summary>
        /// The shown value of a base-data variable in a data-source row.
        /// </summary>
        public string GetRefValue(DynamicObject data, WarnMessageVeriable veriable, BusinessInfo info)
        {
            return WarnMessageVeriableHelper.GetVeriableRefValue(null, data, veriable, info);
        }
    }
}
