// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.DataObjPageItem: a page item printing a data object given in memory; RebuildPk renumbers its keys first.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NotePrint
{
    public class DataObjPageItem : PageItem
    {
        public DynamicObject DataObj { get; set; }

        public bool RebuildPk { get; set; }
    }
}
