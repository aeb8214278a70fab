// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.NodeElement: a node of a business-flow chart; its key is the form (or flow) it stands for.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    [DataEntityType]
    public class NodeElement : Element
    {
        [SimpleProperty]
        public string NodeId { get; set; }

        public LocaleValue DisplayName { get; set; } = new LocaleValue();

        public virtual string GetKey()
        {
            return this.Key;
        }
    }
}
