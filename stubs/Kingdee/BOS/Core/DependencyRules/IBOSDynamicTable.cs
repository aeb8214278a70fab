// Stand-in for the platform's Kingdee.BOS.Core.DependencyRules.IBOSDynamicTable: the rows of one entity, as expressions see them.
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Core.DependencyRules
{
    public interface IBOSDynamicTable
    {
        Entity Entity { get; }
    }
}
