// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.ObjectFuncInterfaceItem: one function interface a form implements.
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class ObjectFuncInterfaceItem
    {
        public string EntryId { get; set; }

        public long FuncId { get; set; }

        public FuncInterface RefFuncInterface { get; set; }
    }
}
