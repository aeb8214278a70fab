// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BillNodeElement: a flow-chart node standing for a bill form.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    [DataEntityType]
    public class BillNodeElement : NodeElement
    {
        [SimpleProperty]
        public string FormId { get; set; }

        public override string GetKey()
        {
            return this.FormId;
        }
    }
}
