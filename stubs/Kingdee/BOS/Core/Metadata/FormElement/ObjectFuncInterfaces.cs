// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.ObjectFuncInterfaces: the function interfaces a form implements (T_META_ObjectFuncInterface).
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class ObjectFuncInterfaces
    {
        // The form's id.
        public string Id { get; set; }

        public List<ObjectFuncInterfaceItem> Items { get; set; } = new List<ObjectFuncInterfaceItem>();

        public bool Exists(FuncInterface funcInterface)
        {
            return funcInterface != null && this.Items.Any(i => i.FuncId == funcInterface.Id);
        }

        public void AddItem(FuncInterface funcInterface)
        {
            this.Items.Add(new ObjectFuncInterfaceItem { FuncId = funcInterface.Id, RefFuncInterface = funcInterface });
        }
    }
}
