// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.ObjectFuncInterfaceItem: one function interface a form implements.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    [DataEntityType(Alias = "T_META_OBJECTFUNCINTERFACEENTRY")]
    public class ObjectFuncInterfaceItem
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FENTRYID")]
        public string EntryId { get; set; }

        [SimpleProperty(Alias = "FFUNCID")]
        public long FuncId { get; set; }

        public FuncInterface RefFuncInterface { get; set; }
    }
}
