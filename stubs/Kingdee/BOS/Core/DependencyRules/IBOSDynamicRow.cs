// Stand-in for the platform's Kingdee.BOS.Core.DependencyRules.IBOSDynamicRow: the row an expression is evaluated on, and its entity.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DependencyRules
{
    public interface IBOSDynamicRow
    {
        IBOSDynamicTable ActiveTable { get; }

        DynamicObject ActiveObject { get; }
    }
}
